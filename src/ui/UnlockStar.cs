using UnityEngine;
using aldetor.util;

namespace aldetor.ui
{
	/// <summary>
	/// One tier star: filled when unlocked; Pulse briefly scales it up and back.
	/// </summary>
	public class UnlockStar : MonoBehaviour
	{
		public GameObject FilledStar;

		private ValueEasing pulseEasing;

		public void SetState(bool _unlocked)
		{
			FilledStar.SetActive(_unlocked);
		}

		public void Pulse()
		{
			pulseEasing = new ValueEasing(1.5f, 1f, 0.3f, SplineEasing.Linear);
		}

		private void Update()
		{
			if (pulseEasing != null)
			{
				pulseEasing.Increase(Time.deltaTime);
				transform.localScale = Vector3.one * pulseEasing.Current;
				if (pulseEasing.EndReached)
				{
					pulseEasing = null;
				}
			}
		}
	}
}
