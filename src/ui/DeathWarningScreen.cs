/*
 * Timed dialog that lets the player continue with a med kit, buy one, or give up, and reports true
 * or false through EndedCallback. Reset clears state, disables the buttons, and wires their
 * listeners and the back button. Init stores the Config, shows either the free or the paid
 * continue button depending on the med kit count, and fades the time factor to 0. Update
 * re-enables the buttons and gives up on the player's behalf if no choice has been made within ten
 * seconds.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor;
using aldetor.ui;
using aldetor.util;
using aldetor.config;
using aldetor.tracking;

namespace aldetor.ui
{
	public class DeathWarningScreen : IScreen, IPoolingAware
	{

		[Header("UI")]
		public Button ContinueButton;
		public Button ContinueShop;
		public Button GiveUpButton;

		public LocalizableText MedKitCount;
		public IScreen ShopScreen;
		public ShopItemConfig MedKit;
		public LocalizableText MedKitPrice;
	
	
		private Config config;
		private ScreenController screenController;
		private float elapsedTime;
		/// <summary>
		/// Ensures that the timeout fires give-up at most once.
		/// </summary>
		private bool autoTriggered;
		/// <summary>
		/// Set by any choice; both continue paths return early once it is set, so a med kit is not
		/// spent twice.
		/// </summary>
		private bool choiceMade;

		private void Awake()
		{

		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			ContinueButton.onClick.RemoveAllListeners();
			GiveUpButton.onClick.RemoveAllListeners();
			ContinueShop.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			config = null;
			screenController = null;
			ContinueButton.interactable = false;
			ContinueShop.interactable = false;
			GiveUpButton.interactable = false;

			ContinueButton.onClick.AddListener(onContinueButton);
			GiveUpButton.onClick.AddListener(onGiveUpButton);
			ContinueShop.onClick.AddListener(onContinueWithShop);
			elapsedTime = 0;
			autoTriggered = false;
			choiceMade = false;
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		private void onBackButton()
		{
			onGiveUpButton();
		}

		/// <summary>
		/// The callback is cleared before it is invoked, so only the first choice, including a
		/// timed-out give-up, reaches the caller.
		/// </summary>
		private void callEndedCallback(bool _val)
		{
			if (config != null && config.EndedCallback != null)
			{
				Action<bool> endedCallback = config.EndedCallback;
				config.EndedCallback = null;
				endedCallback(_val);
			}
		}

		private void onContinueWithShop()
		{
			if (choiceMade)
			{
				return;
			}
			// When UseCurrency returns false nothing is granted; the booster shop opens instead
			// and choiceMade stays unset, so the player can try again.
			if (WalletManager.Instance.UseCurrency(MedKit.Currency, MedKit.CurrencyAmount))
			{
				choiceMade = true;
				// The bought kits are added, and one is spent at once to continue.
				WalletManager.Instance.AddMedKit(MedKit.ItemAmount);
				WalletManager.Instance.UseMedKit();
				TrackingUtility.TrackCurrencySpent("Boss_Failed", MedKit.TrackingId, MedKit.Currency.ToString(), MedKit.CurrencyAmount);
				GiveUpButton.interactable = false;
				ContinueButton.interactable = false;
				ContinueShop.interactable = false;
				callEndedCallback(true);
			} else
			{
				ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster,"Boss_Failed");
			}
		}

		public override void Init(ScreenController _screenController, object _data)
		{
			screenController = _screenController;
			config = _data as Config;

			if (config != null)
			{
				int medikits = WalletManager.Instance.MedKits;
				// Only one continue button is shown: with 0 kits the paid ContinueShop button,
				// with 1 or more the free ContinueButton. Both keep their previous state if no
				// Config was given.
				ContinueButton.gameObject.SetActive(medikits > 0);
				ContinueShop.gameObject.SetActive(medikits <= 0);

				MedKitPrice.SetText(GameUtil.DoubleToFormatedString(MedKit.CurrencyAmount));
			}
			MedKitCount.SetText(WalletManager.Instance.MedKits);

			TimeManager.Instance.FadeTimeFactor(0f, 0.3f);
		}

		private void onGiveUpButton()
		{
			choiceMade = true;
			GiveUpButton.interactable = false;
			ContinueButton.interactable = false;
			ContinueShop.interactable = false;
			callEndedCallback(false);
		}

		private void onContinueButton()
		{
			if (choiceMade)
			{
				return;
			}
			choiceMade = true;
			GiveUpButton.interactable = false;
			ContinueButton.interactable = false;
			ContinueShop.interactable = false;
			WalletManager.Instance.UseMedKit();
			callEndedCallback(true);

		}

		public override void Show(bool _firstTime)
		{
		}

		void Update()
		{
			// Runs every frame, which re-enables buttons that were disabled after a choice. Repeat
			// choices are ignored because choiceMade is set.
			GiveUpButton.interactable = true;
			ContinueButton.interactable = true;
			ContinueShop.interactable = true;
			if (!autoTriggered)
			{
				elapsedTime += Time.deltaTime;
				// elapsedTime sums Time.deltaTime, so give-up fires on the first frame after more
				// than 10 seconds have accumulated.
				if (elapsedTime > 10)
				{
					autoTriggered = true;
					onGiveUpButton();
				}
			}
		}

		public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		
		}

		#region Config

		public class Config
		{
			public Action<bool> EndedCallback;
		}

		#endregion
	}
}
