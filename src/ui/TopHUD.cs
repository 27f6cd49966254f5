/*
 * Top bar that wires three tutorial-aware buttons: settings opens the main menu's options, and the
 * two shop buttons open the dark matter and booster shops, each with its own tracking context
 * string. Subscriptions made in Start are removed in OnDestroy.
 */
using UnityEngine;

namespace aldetor.ui
{
	public class TopHud : MonoBehaviour
	{
		public TutorialAwareButton SettingsButton;
		public MainMenu MainMenu;
		
		public TutorialAwareButton ShopButton;
		public TutorialAwareButton BoosterShopButton;
		
		void Start()
		{
			SettingsButton.Clicked+= onSettingsButton;
			ShopButton.Clicked+=onShopButton;
			BoosterShopButton.Clicked+=onBoosterShopButton;
		}
		
		void OnDestroy()
		{
			SettingsButton.Clicked-= onSettingsButton;
			ShopButton.Clicked-=onShopButton;
			BoosterShopButton.Clicked-=onBoosterShopButton;
		}
		
		void onShopButton(TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenShop(ShopHelper.ShopType.DarkMatter,"HUD_DDriveButton");
		}
		
		void onBoosterShopButton(TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster,"HUD_BoosterShopButton");
		}
		
		void onSettingsButton(TutorialAwareButton _btn)
		{
			MainMenu.ShowOptionsMenu();
		}
	}
}
