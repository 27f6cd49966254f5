/*
 * Scene singleton that opens the three shop screens and the purchase confirmation overlays, and
 * wires each one's end callback to pop it again. Opening a shop records a context in
 * ShopStatistics and fades the game time factor to zero. Closing it closes that context; only when
 * the last nested context closes does it report the shop visit and, if anything was bought,
 * request a priority save and push. Time fades back to normal only once the menu screen stack is
 * empty, so a shop opened over another menu screen leaves the game paused. Confirm overlays pop
 * themselves and then pass the player's yes or no to the caller.
 */
using System;
using aldetor.statistics;
using aldetor.tracking;
using aldetor.util;
using UnityEngine;

namespace aldetor.ui
{
	public class ShopHelper : MonoBehaviour
	{
		public enum ShopType
		{
			Booster,
			Premium,
			DarkMatter
		}
		
		public IScreen BoosterShop;
		public IScreen PremiumShop;
		public IScreen DarkMatterShop;
		
		public IScreen PremiumPurchaseFX;
		
		public IScreen NotEnoughCrystals;
		public IScreen NoMorePurchases;
		public IScreen CrystalConfirm;
		public IScreen DarkMatterConfirm;
		
		/// <summary>
		/// The first instance to wake wins and later duplicates destroy their own GameObject, so
		/// Instance is null before any Awake and after the owner is destroyed.
		/// </summary>
		static ShopHelper instance;
		public static ShopHelper Instance => instance;

		void Awake()
		{
			if (instance != null && instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
		}
		
		void OnDestroy()
		{
			// Only the registered instance clears the static, so destroying a rejected duplicate
			// leaves the live one in place.
			if (instance != null && instance.GetInstanceID() == GetInstanceID())
			{
				instance = null;
			}
		}
		
		/// <summary>
		/// Each enum value maps to one open method; a value outside the three opens nothing.
		/// </summary>
		public void OpenShop(ShopType _type, string _context)
		{
			if (_type == ShopType.Booster)
			{
				openBoosterShop(_context);
			}
			
			if (_type == ShopType.Premium)
			{
				openPremiumShop(_context);
			}
			
			if (_type == ShopType.DarkMatter)
			{
				openDarkMatterShop(_context);
			}
		}
		
		void openBoosterShop(string _context)
		{
			// OpenContext here and CloseContext in the end callback must pair up. For example,
			// opening the premium shop from the not-enough-crystals overlay while the booster shop
			// is open raises ContextCount to 2, and tracking runs only when it drops back to 0.
			ShopStatistics.Instance.OpenContext(_context);
			bool track = (TimeManager.Instance.TimeFactor < 0.5f);
			BoosterShopScreen.Config config = new BoosterShopScreen.Config();
			config.EndedCallback = () =>
				{
					ShopStatistics.Instance.CloseContext();
					if(ShopStatistics.Instance.ContextCount==0)
					{
						TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext,ShopStatistics.Instance.Purchases.Count>0,ShopStatistics.Instance.WasPremiumPurchase,ShopStatistics.Instance.Purchases);
						if(ShopStatistics.Instance.Purchases.Count>0)
						{
							savegame.SaveGameManager.Instance.NotifyPrioritySave();
							microfire.MicroFireSavegameService.Instance.NotifyPriotiyPush();
						}
					}
                    
					// The pop comes before the ScreenCount check, so the count describes the stack
					// after this shop is gone.
					ScreenController.MenuInstance.PopScreen();
                    
                    if(ScreenController.MenuInstance.ScreenCount==0)
                    {
						TimeManager.Instance.FadeTimeFactor(1.0f,0.3f,SplineEasing.CubicOut);
					}
				};
            
			ScreenController.MenuInstance.PushScreen(BoosterShop,config);
			
			// The fade to a paused time factor starts after the push and lasts 0.3 seconds,
			// matching the fade back in the end callback.
			TimeManager.Instance.FadeTimeFactor(0.0f,0.3f,SplineEasing.CubicOut);
		}
		
		void openPremiumShop(string _context)
		{
			ShopStatistics.Instance.OpenContext(_context);
			bool track=(TimeManager.Instance.TimeFactor<0.5f);
			PremiumShopScreen.Config config=new PremiumShopScreen.Config();
			// Same close sequence as the booster shop, so nested premium and booster visits share
			// one statistics context count.
			config.EndedCallback=() =>
				{
					ShopStatistics.Instance.CloseContext();
					
					if(ShopStatistics.Instance.ContextCount==0)
					{
						TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext,ShopStatistics.Instance.Purchases.Count>0,ShopStatistics.Instance.WasPremiumPurchase,ShopStatistics.Instance.Purchases);
						if(ShopStatistics.Instance.Purchases.Count>0)
						{
							savegame.SaveGameManager.Instance.NotifyPrioritySave();
							microfire.MicroFireSavegameService.Instance.NotifyPriotiyPush();
						}
					}
                    
					ScreenController.MenuInstance.PopScreen();
                    
					if(ScreenController.MenuInstance.ScreenCount==0)
                    {
						TimeManager.Instance.FadeTimeFactor(1.0f,0.3f,SplineEasing.CubicOut);
                    }
				};
				
			ScreenController.MenuInstance.PushScreen(PremiumShop,config);
			
			TimeManager.Instance.FadeTimeFactor(0.0f,0.3f,SplineEasing.CubicOut);
		}
		
		void openDarkMatterShop(string _context)
		{
			ShopStatistics.Instance.OpenContext(_context);
			bool track=(TimeManager.Instance.TimeFactor<0.5f);
			DarkMatterShopScreen.Config config=new DarkMatterShopScreen.Config();
			
			config.EndedCallback=() =>
				{
					ShopStatistics.Instance.CloseContext();
					
					if(ShopStatistics.Instance.ContextCount==0)
					{
						TrackingUtility.TrackShop(ShopStatistics.Instance.OpeningContext,ShopStatistics.Instance.Purchases.Count>0,ShopStatistics.Instance.WasPremiumPurchase,ShopStatistics.Instance.Purchases);
						if(ShopStatistics.Instance.Purchases.Count>0)
						{
							savegame.SaveGameManager.Instance.NotifyPrioritySave();
							microfire.MicroFireSavegameService.Instance.NotifyPriotiyPush();
						}
					}
                    
					ScreenController.MenuInstance.PopScreen();
                    
                    if(ScreenController.MenuInstance.ScreenCount==0)
                    {
						TimeManager.Instance.FadeTimeFactor(1.0f,0.3f,SplineEasing.CubicOut);
					}
				};
				
			ScreenController.MenuInstance.PushScreen(DarkMatterShop,config);
			
			TimeManager.Instance.FadeTimeFactor(0.0f,0.3f,SplineEasing.CubicOut);
		}
		
		public PremiumRewardScreen.Config CreateRewardConfig()
		{
			return new PremiumRewardScreen.Config();
		}
		
		/// <summary>
		/// The FX screen goes on the overlay controller rather than the menu stack, so it changes
		/// neither ScreenCount nor the time factor. Any EndedCallback already on the config is
		/// replaced, and the optional callback runs after the FX screen is popped.
		/// </summary>
		public void ShowPremiumPurchasedFX(PremiumRewardScreen.Config _config, Action _callback=null)
		{
			_config.EndedCallback = () => 
				{
					ScreenController.UiFxOverlayInstance.PopScreen();
				
					if(_callback!=null)
					{
						_callback();
					}
				};
			
			ScreenController.UiFxOverlayInstance.PushScreen(PremiumPurchaseFX,_config); 
		}

		public void ShowNotEnoughCrystalls(double _missing)
		{
			NotEnoughCrystalsOverlay.Config config = new NotEnoughCrystalsOverlay.Config();
			config.NeededCrystals = _missing;
			// The overlay is popped first. Then, if the player chose the shop, the premium shop
			// opens under the context "not_enough_crystalls", nesting inside any shop context that
			// is already open.
			config.EndedCallback = _shop => 
				{
					ScreenController.MenuInstance.PopOverlay();
                
					if(_shop)
					{
						openPremiumShop("not_enough_crystalls");
					}
				};
            
			ScreenController.MenuInstance.PushOverlay(NotEnoughCrystals, config);
		}
        
		public void ShowNoMorePurchases()
		{
			NoMorePurchasesOverlay.Config config = new NoMorePurchasesOverlay.Config();
			config.EndedCallback = _shop => 
				{
					ScreenController.MenuInstance.PopOverlay();
				};
            
			ScreenController.MenuInstance.PushOverlay(NoMorePurchases, config);
		}
        
		/// <summary>
		/// The credits, dark matter and item confirms share the CrystalConfirm overlay and differ
		/// only in their flags, title and image; an amount of 1500 gives a Description of "x"
		/// followed by the formatted 1500.
		/// </summary>
		public void ShowCreditsConfirm(double _amount, double _cost, Action<bool> _callback)
		{
			ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();
			config.Credits = true;
			config.DarkMatter = false;
			config.Description = "x" + GameUtil.DoubleToFormatedString(_amount, false);
			config.Title = "Credits";
			config.Cost = _cost;
			config.EndedCallback = _result => 
				{
					ScreenController.MenuInstance.PopOverlay();
					// The overlay is removed before the caller sees the result, so the callback
					// can push another overlay without it being popped here.
					_callback(_result);
				};
            
			ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
		}

		public void ShowDarkMatterConfirm(double _amount, double _cost, Action<bool> _callback)
		{
			ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();
			config.Credits = false;
			config.DarkMatter = true;
			config.Description = "x" + GameUtil.DoubleToFormatedString(_amount, false);
			config.Title = "Dark Matter";
			config.Cost = _cost;
			config.EndedCallback = _result => 
				{
					ScreenController.MenuInstance.PopOverlay();
					_callback(_result);
				};
            
			ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
		}

		public void ShowItemConfirm(string _name, Sprite _image, double _amount, double _cost, Action<bool> _callback)
		{
			ConfirmCrystalPurchaseUI.Config config = new ConfirmCrystalPurchaseUI.Config();
			config.Image = _image;
			config.Credits = false;
			config.DarkMatter = false;
			config.Description = "x" + GameUtil.DoubleToFormatedString(_amount, false);
			config.Title = _name;
			config.Cost = _cost;
			config.EndedCallback = _result => 
				{
					ScreenController.MenuInstance.PopOverlay();
					_callback(_result);
				};
            
			ScreenController.MenuInstance.PushOverlay(CrystalConfirm, config);
		}
		
        
		/// <summary>
		/// Uses the separate DarkMatterConfirm overlay and takes a ready-made description string
		/// instead of an amount.
		/// </summary>
		public void ShowDMBoostConfirm(string _name, Sprite _image, string _description, double _cost, Action<bool> _callback)
		{
			ConfirmDarkMatterPurchaseUI.Config config = new ConfirmDarkMatterPurchaseUI.Config();
			config.Image = _image;
			config.Description = _description;
			config.Title = _name;
			config.Cost = _cost;
			config.EndedCallback = _result => 
				{
					ScreenController.MenuInstance.PopOverlay();
					_callback(_result);
				};
            
			ScreenController.MenuInstance.PushOverlay(DarkMatterConfirm, config);
		}
	}
}
