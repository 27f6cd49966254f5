/*
 * Forwards one speed factor to every InfiniteScrolling in its list, and each one multiplies it
 * into its own scroll speed.
 */
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	[DisallowMultipleComponent]
	public class ScrollingBackground : MonoBehaviour
	{
		public List<InfiniteScrolling> scrollingObjects = new List<InfiniteScrolling>();

		private void Start()
		{
		}

		public void SetSpeed(float _speed)
		{
			foreach (var s in scrollingObjects) {
				s.SetSpeedFactor(_speed);
			}
		}
	}
}
