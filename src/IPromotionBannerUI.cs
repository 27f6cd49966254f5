/*
 * Contract for a banner UI that is handed the current PromotionManager promotion state.
 */
namespace aldetor
{
	public interface IPromotionBannerUI
	{
		void SetPromotionState( PromotionManager.PromotionState _state );
	}
}
