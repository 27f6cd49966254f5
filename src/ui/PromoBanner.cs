/*
 * Banner that shows a promotion's remaining time. SetPromotionState stores the state, and the
 * countdown label is refreshed on Reset, on each state change and every frame. Until a state is
 * set, the refresh does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui
{
	public class PromoBanner : MonoBehaviour, IPoolingAware, IPromotionBannerUI 
	{
		public Text Timer;

		private PromotionManager.PromotionState promoState;
		private config.PromotionConfig promo;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
		}

		public void Reset ()
		{
			updateTimer ();
		}
		#endregion
		private void updateTimer()
		{
			if (promoState != null)
			{
				// For example, an End two minutes ahead passes 120 seconds to the countdown
				// formatter.
				var diff = promoState.End.Subtract (System.DateTime.UtcNow);
				Timer.text = GameUtil.DoubleToCountdownString (diff.TotalSeconds);
			}
		}
		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
			promoState = _state;
			promo = PromotionManager.Instance.GetById (promoState.PromotionId);
			updateTimer ();
		}
		private void Update()
		{
			updateTimer ();
		}
	}
}
