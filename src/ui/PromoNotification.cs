/*
 * Promotion notification with a countdown and a button. The countdown is refreshed on Reset, on
 * each state change and every frame. The button opens the shop of the promotion's shop type,
 * passing "Notification_" plus the promotion asset's name as the source.
 */
using UnityEngine;
using aldetor.tracking;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui
{
	public class PromoNotification : MonoBehaviour, IPoolingAware, IPromotionBannerUI 
	{
		public Text Timer;
		public Button Button;

		private PromotionManager.PromotionState promoState;
		private config.PromotionConfig promo;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			// Removes the click listener that Reset adds, so reuse does not stack listeners.
			Button.onClick.RemoveAllListeners ();
		}

		public void Reset ()
		{
			updateTimer ();
			Button.onClick.AddListener (onBuyButton);
		}
		#endregion
		private void onBuyButton()
		{
			// While the tutorial disallows this button, clicks are ignored.
			if (TutorialManager.Instance.IsButtonAllowed ("PromoNotification")) 
			{
				// Relies on SetPromotionState having been called, because both promoState and
				// promo are read here.
				ShopHelper.Instance.OpenShop (promoState.ShopType, "Notification_" + promo.name);
			}
		}
		private void updateTimer()
		{
			if (promoState != null)
			{
				// Once End has passed, the difference is negative and is passed on as it is.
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
