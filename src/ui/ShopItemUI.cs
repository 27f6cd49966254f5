/*
 * Shop entry that shows one ShopItemConfig's price and keeps its buy button enabled only while the
 * wallet holds enough of the item's currency. Pressing the button raises ItemBuyed with the
 * config. For idle-credit-hour items it also shows the boosted credit value, refreshed on Show and
 * whenever the sector or boosts change. Show and Hide pair the event subscriptions, and OnDestroy
 * removes them as well.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ShopItemUI : IShopItemUI
	{
		public ShopItemConfig Config;
		public LocalizableText ItemAmount;
		public TutorialAwareButton BuyButton;
		public Image CurrencyIcon;
		public Text CurrencyAmount;
		public Text IdleCreditsAmount; 
		public Highlight Highlight;
		
		public override event Action<ShopItemConfig> ItemBuyed;
		
		CanvasGroup buttonCanvas;
		
		void Awake()
		{
			// Cached in Awake because updateButton reads it every frame; a button without a
			// CanvasGroup is allowed.
			buttonCanvas=BuyButton.GetComponent<CanvasGroup>();
		}
		
		void Start()
		{
			if(ItemAmount != null)
			{
				ItemAmount.SetText(Config.ItemAmount);
			}
			
			CurrencyAmount.text = Config.CurrencyAmount.ToString();
            
			updateButton();
            
			BuyButton.Clicked += onBuyButton;
			
			if(IdleCreditsAmount!=null)
			{
				if(Config.ItemType==ShopItemConfig.ShopItemType.IdleCreditHour)
				{
					IdleCreditsAmount.gameObject.SetActive(true);
					updateCreditText();
				}
				else
				{
					IdleCreditsAmount.gameObject.SetActive(false);
				}
			}
		}
        
		void OnDestroy()
		{
			GameProgressManager.Instance.SectorChanged -= onSectorChanged;
			BoostManager.Instance.BoostsUpdated -= onBoostsChanged;
		}
        
		public override void Show()
		{
			GameProgressManager.Instance.SectorChanged+= onSectorChanged;
			BoostManager.Instance.BoostsUpdated+= onBoostsChanged;
			updateCreditText();
		}

		public override void Hide()
		{
			GameProgressManager.Instance.SectorChanged-= onSectorChanged;
			BoostManager.Instance.BoostsUpdated-= onBoostsChanged;
		}
		
		void onBoostsChanged()
		{
			updateCreditText();
		}
		
		void updateCreditText()
		{
			if(Config.ItemType==ShopItemConfig.ShopItemType.IdleCreditHour)
			{
				// ItemAmount counts hours here: an amount of 2 becomes 7200 seconds before the
				// idle-credit calculation, and the result is then multiplied by the credits boost.
				double credits = GameUtil.CalculateIdleCredits(Config.ItemAmount * 60 * 60);
				credits *= BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, false);
				IdleCreditsAmount.text=GameUtil.DoubleToFormatedString(credits,false);
			}
		}
		
		void onSectorChanged()
		{
			updateCreditText();
		}
        
		void onBuyButton(TutorialAwareButton _button)
		{
			// With no subscriber the click does nothing, and the highlight stays off.
			if(ItemBuyed!=null)
			{
				ItemBuyed(Config);
			
				if(Highlight!=null)
				{
					Highlight.SetHighlight(true);
				}
			}
		}

		void updateButton()
		{
			// Update calls this every frame, so the button follows wallet changes without needing
			// an event.
			if(WalletManager.Instance.GetCurrency(Config.Currency)>=Config.CurrencyAmount)
			{
				BuyButton.Button.interactable=true;
				
				if(buttonCanvas!=null)
				{
					buttonCanvas.alpha=1;
				}
			}
			else
			{
				BuyButton.Button.interactable=false;
				if(buttonCanvas!=null)
				{
					buttonCanvas.alpha=1;
				}
			}
		}

		void Update()
		{
			updateButton();
		}
	}
}
