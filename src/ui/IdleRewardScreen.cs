using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.ui {
	[RequireComponent(typeof(Animation))]
	public class IdleRewardScreen : MonoBehaviour {
		
		public enum State {
			FadeIn = 0,
			WaitForUser,
			FadeOut,
			WatchingAd,
			Ended
		};
		
		[Header("Animations")]
		/// <summary>
		/// The start clip.
		/// </summary>
		public AnimationClip 		StartClip;
		
		/// <summary>
		/// The end clip.
		/// </summary>
		public AnimationClip 		EndClip;
		
		
		[Header("Items")]
		/// <summary>
		/// The loading spinner.
		/// </summary>
		public Prefetchable			LoadingSpinner;
		
		/// <summary>
		/// The credits label.
		/// </summary>
		public LocalizableText		CreditsLabel;
		
		/// <summary>
		/// The enemies label.
		/// </summary>
		public LocalizableText		EnemiesLabel;
		
		/// <summary>
		/// The offline time label.
		/// </summary>
		public LocalizableText		OfflineTimeLabel;
		
		/// <summary>
		/// The time progress bar.
		/// </summary>
		public ProgressBar			TimeProgressBar;
		
		/// <summary>
		/// The max time label.
		/// </summary>
		public RectTransform		MaxTimeLabel;
		
		/// <summary>
		/// The take button.
		/// </summary>
		public Button				TakeButton;
		
		/// <summary>
		/// The view ad button.
		/// </summary>
		public Button				ViewAdButton;
		
		public Text					ViewAdText;
		public Text					AdNotAvailableText;
		
		/// <summary>
		/// The thank you text.
		/// </summary>
		public Text					ThankYouText;
		
		
		private Animation 			animationComp;
		
		private State 				state;
		private bool				adClicked;
		private bool				adViewed;
		private bool				adAvailable;

		private DoubleEasing		progressEasing;
		private DoubleEasing		creditsDoublerEasing;
		
		private GameObject			loadingSpinner;
		
		private double				idleMoney;
		private double				idleTime;
		private double				offlineTime;
		private double				idleTimePercentage;
		
		private bool				taken;
		
		
		private void Awake() {
			this.animationComp 	 = GetComponent<Animation>();
			
			GameContext	context  = GameContext.Instance;
			
			this.idleTime		 = context.IdleSuspendtime.GetSecondsTillNow();
			this.offlineTime	 = this.idleTime;

			if (this.idleTime >= 28800d) {
				this.idleTime 		  = 28800d;
			}

			this.idleTimePercentage = (float)(this.idleTime / 28800d);

			double	upgradeMoney 	= this.calculateUpgradeMoney() * Mathf.Clamp01((float)this.idleTimePercentage);
			this.idleMoney			= System.Math.Max(upgradeMoney, GameUtil.CalculateIdleCredits(this.idleTime));
		}
		
		private double calculateUpgradeMoney() {
			double	value = 0;
			
			value += ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun, 2);
			value += ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Missile, 2);
			value += ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Abilities, 2);
			value += ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Hull, 2);

			return value;
		}

		private void Start() {
			this.EnemiesLabel.SetText(GameUtil.DoubleToFormatedString(0));
			
			this.CreditsLabel.SetText(GameUtil.DoubleToFormatedString(0));
			
			this.OfflineTimeLabel.SetText(GameUtil.DoubleToFormatedTimeString(0));
			
			this.TimeProgressBar.SetProgress(0);
			
			this.TakeButton.onClick.AddListener(this.onTakeButton);
			
			this.ViewAdButton.onClick.AddListener(this.onViewAdButton);
			
			this.ThankYouText.gameObject.SetActive(false);

			#if !NO_ADS
			bool adReady = Advertisement.IsReady("idleDoubler");
			this.adAvailable |= adReady;

			this.ViewAdText.gameObject.SetActive(adReady);
			this.AdNotAvailableText.gameObject.SetActive(false);

			this.ViewAdButton.interactable = adReady;
			#else
			this.ViewAdText.gameObject.SetActive(false);
			this.AdNotAvailableText.gameObject.SetActive(false);
			#endif

			this.animationComp.Play(this.StartClip.name);

			this.state = State.FadeIn;

			CanvasFader.Instance.FadeToTransparent(0.5f);

			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		private void OnDestroy() {
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void onViewAdButton() {
			#if !NO_ADS
			if (Advertisement.IsReady("idleDoubler")) {
				this.adAvailable = true;
				this.adClicked = true;
				this.state = State.WatchingAd;
				ShowOptions options = new ShowOptions();
				options.resultCallback = this.AdvertismentResult;
				this.ViewAdButton.interactable = false;
				
				Lifecycle.Instance.SwitchToAdvertismentMode();
				
				Advertisement.Show ("idleDoubler", options);
			}			
			#endif
		}
		
		private void AdvertismentResult (ShowResult _showResult) {
			if (this.loadingSpinner != null) {
				PooledObjectManager.Instance.ReleaseObject(this.loadingSpinner);
				
				this.loadingSpinner = null;
			}
			Lifecycle.Instance.SwitchBackFromAdvertismentMode();

			this.ThankYouText.gameObject.SetActive(true);
			this.ViewAdText.gameObject.SetActive(false);
			this.AdNotAvailableText.gameObject.SetActive(false);

			if (_showResult == ShowResult.Finished) {
				this.adViewed = true;
				
				this.creditsDoublerEasing = new DoubleEasing(this.idleMoney, this.idleMoney * 3, 1, SplineEasing.QuadOut);
			}
		}
		
		private void onBackButton() {
			this.onTakeButton();
		}
		
		private void onTakeButton() {
			if (!this.taken) {
				taken = true;
				
				TrackingUtility.TrackAdvertismentPopup("idleDoubler",
					   !this.adClicked,
					   this.adAvailable,
					   this.adViewed,
					   false);

				if (this.adViewed) {
					WalletManager.Instance.AddCredits(
						this.idleMoney * 3,
						true
					);
				}else {
					WalletManager.Instance.AddCredits(
						this.idleMoney, 
						true
					);
				}
		
				
				GameContext	context = GameContext.Instance;
				context.ClearPendingIdleReward();
				context.UpdateSuspendTime();
				
				this.animationComp.Play(this.EndClip.name);
				
				this.state = State.FadeOut;
			}
		}
		
		private void Update() {
			if (this.progressEasing != null) {
				this.progressEasing.Increase(Time.deltaTime);
				
				this.TimeProgressBar.SetProgress((float)this.idleTimePercentage * (float)this.progressEasing.Current);
				
				this.CreditsLabel.SetText(GameUtil.DoubleToFormatedString(this.idleMoney * this.progressEasing.Current));
				
				this.OfflineTimeLabel.SetText(GameUtil.DoubleToFormatedTimeString(this.offlineTime * this.progressEasing.Current));
				
				if (this.progressEasing.EndReached) {
					this.progressEasing = null;
				}
			}
			
			if (this.creditsDoublerEasing != null) {
				this.creditsDoublerEasing.Increase(Time.deltaTime);
				
				this.CreditsLabel.SetText(GameUtil.DoubleToFormatedString(this.creditsDoublerEasing.Current));
				
				if (this.creditsDoublerEasing.EndReached) {
					this.creditsDoublerEasing = null;
				}
			}
			
			if (this.state == State.FadeIn) {
				if (!this.animationComp.isPlaying) {
					this.state = State.WaitForUser;
					
					this.progressEasing = new DoubleEasing(
						0,
						1,
						1,
						SplineEasing.QuadOut
					);
				}
			}
			
			if (this.state == State.FadeOut) {
				if (!this.animationComp.isPlaying) {
					CanvasFader.Instance.FadeToBlack(0.5f, () => 
					                                 Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level));
					
					this.state = State.Ended;
				}
			}
			
			if (this.state == State.FadeIn ||
				this.state == State.WaitForUser
			) {
				#if !NO_ADS
				bool	adReady = Advertisement.IsReady("idleDoubler");
				this.adAvailable |= adReady;
				
				this.ViewAdText.gameObject.SetActive(adReady);
				
				this.AdNotAvailableText.gameObject.SetActive(false);							
				
				if (!adReady &&
				    this.loadingSpinner == null
				) {
					this.loadingSpinner = PooledObjectManager.Instance.GetObject(this.LoadingSpinner);
					this.loadingSpinner.transform.SetParent(this.ViewAdButton.transform, false);
					this.loadingSpinner.transform.localPosition = Vector3.zero;
				}
				if (adReady && this.loadingSpinner != null) {
					PooledObjectManager.Instance.ReleaseObject(this.loadingSpinner);
					
					this.loadingSpinner = null;
				}
				
				this.ViewAdButton.interactable = adReady;
				#else
				AdvertismentResult(ShowResult.Skipped);
				#endif
			}
		}
	}
}
