/*
 * Offers an instant boost and lets the player raise its value, either by watching the
 * "instantBoost" ad or by paying 10 diamonds, then reports the outcome on close. Reset clears the
 * per-use flags and hooks the buttons, and Init takes the boost config and draws its text. Update
 * re-evaluates button state every frame, advances the value easing and fires the pending fade
 * callback once the animation stops. The ad and buy paths each set a flag, show the thank-you
 * state and start the easing that scales the displayed amount. The activate button and the back
 * button both close through the config's CloseCallback, passing whether the boost was raised.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using aldetor.tracking;
using aldetor.util;

namespace aldetor.ui
{
	public class InstantBoostPopupScreen : IScreen, IPoolingAware
	{
		public Prefetchable LoadingSpinner;
		public Button ActivateButton;
		public Button DoubleButton;
		public Button BuyButton;
		public Image Icon;
		public Text Title;
		public Text Description;

		public GameObject ViewAd;
		public GameObject UnavailableAd;
		public GameObject ThankYou;
		public GameObject Internet;

		public GameObject Value3;
		public GameObject Duration3;

		// Animation
		[Header("Animations")]
		public AnimationClip FadeInClip;
		public AnimationClip FadeOutClip;
		
		private ValueEasing doubleEasing;

		private Animation animationComp;
        private Action animationEndedCallback;
        private GameObject loadingSpinner;

		public class Config
		{
			public Action<bool> CloseCallback;
            public InstantBoostConfig BoostConfig;
		}
		private Config config;

		/// <summary>
		/// Per-use flags, cleared in Reset. adViewed and adBought decide the value passed to
		/// CloseCallback, and adClicked and adAvailable feed the tracking call.
		/// </summary>
		private bool adViewed;
		private bool adAvailable;
		private bool adClicked;
		private bool adBought;
		
		#region Object Pooling
		
		private void Awake()
		{
			animationComp = GetComponent<Animation>();
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
            if (loadingSpinner != null) {
                // The spinner is a pooled object parented under DoubleButton, so it goes back to
                // the pool instead of staying under a released popup.
                PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
                loadingSpinner = null;
            }

			ActivateButton.onClick.RemoveAllListeners();
			DoubleButton.onClick.RemoveAllListeners();
			BuyButton.onClick.RemoveAllListeners();

			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			adBought = false;
			adViewed = false;
			adAvailable = false;
			adClicked = false;
			config = null;
            doubleEasing = null;
            animationEndedCallback = null;

			ActivateButton.onClick.AddListener(onActivateButton);
			DoubleButton.onClick.AddListener(onDoubleButton);
			BuyButton.onClick.AddListener(onBuyButton);

			ThankYou.SetActive(false);

			Value3.SetActive(false);
			Duration3.SetActive(false);

			updateButtonState();

			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		#endregion

		#region Lifecycle
		private void onBackButton()
		{
			onActivateButton();
		}

		private void updateButtonState()
		{
			// Ad state is re-polled only until the boost is raised; after that, DoubleButton and
			// ViewAd keep what onShowResult or onBuyButton set.
			if (!adViewed && !adBought)
			{
				bool hasAd = Advertisement.IsReady("instantBoost");

				// This latches: once the ad was ready in any frame, adAvailable stays true for
				// tracking even if the ad later becomes unavailable.
				adAvailable |= hasAd;

				DoubleButton.interactable = hasAd;
				ViewAd.SetActive(hasAd);

				// While no ad is ready, a single spinner sits centred on DoubleButton; it is
				// released as soon as an ad is ready.
				if (!hasAd && loadingSpinner == null)
                {
                    loadingSpinner = PooledObjectManager.Instance.GetObject(LoadingSpinner);
                    loadingSpinner.transform.SetParent(DoubleButton.transform, false);
                    loadingSpinner.transform.localPosition = Vector3.zero;
				}

                if (hasAd && loadingSpinner != null) {
                    PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
                    loadingSpinner = null;
                }

				UnavailableAd.SetActive(false);
			}

			// Example: with 12 diamonds and neither flag set, the buy button is enabled; with 9
			// diamonds, or after a view or purchase, it is disabled.
			BuyButton.interactable = WalletManager.Instance.Diamonds >= 10 && !adViewed && !adBought;
		}

		private void Update()
		{
			updateButtonState();

			// doubleEasing advances by frame time and the text is redrawn each frame until it
			// reports EndReached. It is then dropped, so the last value stays shown.
			if (doubleEasing != null)
			{
				doubleEasing.Increase(Time.deltaTime);

				updateText();

				if (doubleEasing.EndReached) {
					doubleEasing = null;
				}
			}

            // Animation completed?
            if (animationEndedCallback != null && !animationComp.isPlaying)
            {
                // The callback is cleared before it is invoked, so a FadeIn or FadeOut callback
                // fires once, on the first frame the Animation component has stopped playing.
                Action callback = animationEndedCallback;
                animationEndedCallback = null;
                callback();
            }
		}
		
		private void onDoubleButton()
		{
			adClicked = true;

			// onShowResult runs when the ad ends, and it switches back out of the advertisement
			// mode entered here.
			ShowOptions sOptions = new ShowOptions();
			sOptions.resultCallback = onShowResult;

			DoubleButton.interactable = false;
			BuyButton.interactable = false;
			
			Lifecycle.Instance.SwitchToAdvertismentMode();
			Advertisement.Show("instantBoost", sOptions);
		}
		
		private void onShowResult(ShowResult _showResult)
		{
			Lifecycle.Instance.SwitchBackFromAdvertismentMode();

            if (loadingSpinner != null) {
                PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
                loadingSpinner = null;
            }

			// Only a finished view raises the boost. A skipped or failed view leaves adViewed
			// false, so the per-frame state update can offer the ad again.
			if (_showResult == ShowResult.Finished)
			{
				adViewed = true;

				ViewAd.SetActive(false);
				UnavailableAd.SetActive(false);
				Internet.SetActive(false);
				ThankYou.SetActive(true);
				
				DoubleButton.interactable = false;
				
				doubleEasing = new ValueEasing(1, 3, 0.5f, SplineEasing.Linear);
			}
		}

		private void onBuyButton()
		{
			// UseDiamonds decides affordability; when it returns false, nothing changes and the
			// popup stays as it was.
			if (WalletManager.Instance.UseDiamonds(10))
			{
				adBought = true;

				DoubleButton.interactable = false;
				BuyButton.interactable = false;

				ViewAd.SetActive(false);
				UnavailableAd.SetActive(false);
				Internet.SetActive(false);
				ThankYou.SetActive(true);
				
				doubleEasing = new ValueEasing(1, 3, 0.5f, SplineEasing.Linear);
			}
		}

		private void onActivateButton()
		{
			if (this.config != null)
			{
				if (config.CloseCallback != null)
				{
					// Tracking receives whether the ad button was never pressed, whether an ad was
					// ever ready, and the viewed and bought outcomes.
					TrackingUtility.TrackAdvertismentPopup("instantBoost", !adClicked, adAvailable, adViewed, adBought);

					Action<bool> close = config.CloseCallback;
					config.CloseCallback = null;
					// The callback is cleared first, so repeated activate or back presses close
					// only once. It receives true when the boost was raised by either path.
					close (adViewed || adBought);
				}
			}
		}

		private void updateText()
		{
			if (config != null)
			{
				InstantBoostConfig boostConfig = config.BoostConfig;

				// mult is 1 before any raise and follows doubleEasing.Current while the easing
				// runs.
				float mult = 1;

				if (doubleEasing != null)
				{
					mult = doubleEasing.Current;
				}

				if (boostConfig.Type == InstantBoostType.Credits)
				{
					Title.text = boostConfig.Title.LocalizedText;
					
					// Credits boosts show idle credits derived from Amount and scaled by mult,
					// formatted into the "##1##" placeholder.
					double amount = GameUtil.CalculateIdleCredits(boostConfig.Amount) * mult;
					Description.text = boostConfig.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(amount));

					Value3.SetActive(true);
					Duration3.SetActive (false);
				}

				if (boostConfig.Type == InstantBoostType.Diamonds)
				{
					Title.text = boostConfig.Title.LocalizedText;

					Description.text = boostConfig.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(boostConfig.Amount * mult));

					Value3.SetActive(true);
					Duration3.SetActive (false);
				}

				// Timed boosts scale Duration instead of an amount, and they show Duration3 in
				// place of Value3.
				if (boostConfig.Type == InstantBoostType.MGSpeed ||
					boostConfig.Type == InstantBoostType.MissileStorm ||
					boostConfig.Type == InstantBoostType.MGDamage ||
					boostConfig.Type == InstantBoostType.MissileDamage)
				{
					Title.text = boostConfig.Title.LocalizedText;
					
					Description.text = boostConfig.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedShortTimeString(boostConfig.Duration * mult));

					Value3.SetActive(false);
					Duration3.SetActive(true);
				}
			}
		}

		public override void Init(ScreenController screenController, object _data)
		{
			config = _data as Config;

			if (config != null)
			{
				// A non-null config is expected to carry a BoostConfig; its image and text are
				// drawn before the popup fades in.
				Icon.sprite = config.BoostConfig.Image;
				updateText();
			}
		}

		public override void Show(bool _firstTime)
		{}

		public override void FadeIn(Action _callback)
		{
			animationComp.Play(FadeInClip.name);
            // Update watches the animation and invokes this callback once it has stopped.
            animationEndedCallback = _callback;
		}

		public override void FadeOut(Action _callback)
		{
			animationComp.Play(FadeOutClip.name);
            animationEndedCallback = _callback;
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}
		public override void Deserialize(SerializableData _data)
		{}

		#endregion
	}
}
