/**
 * Simple credit text that is added during combat.
 * Class is components that can be reused also.
 */
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(Prefetchable))]
	public class CreditText : MonoBehaviour
	{
		public Text Label;
		public Animation AnimationComp;

		/// <summary>
		/// Returns itself to the pool once its animation ends, so the animation must play on each
		/// reuse.
		/// </summary>
		private void Update()
		{
			if( !AnimationComp.isPlaying )
			{
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		public void SetCredits(double _val)
		{
			// Always shown with a leading plus sign.
			Label.text = "+" + GameUtil.DoubleToFormatedString(_val, false);
		}
	}
}
