/*
 * Settings screen that shows the version and user handle and binds toggles and sliders to
 * SettingsManager and AudioManager. It also selects background music and offers Facebook, support
 * mail and hangar actions. Init reads stored settings into each control before attaching its
 * listener. onObjectReleased removes every listener and the back handler, so a pooled instance can
 * be initialised again cleanly. Debug buttons grant currencies only when ClientInfoManager reports
 * debug UI enabled. The delete account button pushes a confirmation screen through the
 * ScreenController kept from Init. Closing, by click catcher, back button or the Facebook like
 * button, runs the Config's callback once.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.microfire;
using aldetor.config;
using aldetor.items;
using aldetor.statistics;
using aldetor.util;

namespace aldetor.ui
{
	public class OptionsScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			public System.Action	CloseCallback;
		}

		public Button			ClickCatcher;
		public Toggle 			DisableDamageNumbersToggle;
		public Toggle			DisableNotifications;
		public Toggle			PreventSleepMode;
		public Button			DeleteAccountButton;

		public Button			NotifyButton;
		
		public Button			CheatCrystalButton;
		public Button			CheatCreditsButton;
		public Button			CheatDarkMatterButton;
		
		public Slider			MusicSlider;
		public Slider			SfxSlider;
		public MusicTrackSelection	MusicTracks;

		public IScreen			ConfirmDeleteAccountScreen;

		public Button			HangarButton;

		[Header("Facebook")]
		public Button			FacebookButton;
		public Button			FacebookLikeButton;
		public GameObject		FBLikeUsText;
		public GameObject		FBVistUsText;

		[Header("Support")]
		public Text				VersionText;
		public Text				UserIdText;
		public Button			SupportButton;
		
		private Config			config;

		/// <summary>
		/// Kept from Init so the delete-account flow can push and pop its confirmation screen.
		/// </summary>
		private ScreenController screenController;

		private void Awake()
		{
			// Hidden on creation; the cheat handlers additionally check ShowDebugUI before
			// granting anything.
			NotifyButton.gameObject.SetActive( false );
			CheatCrystalButton.gameObject.SetActive( false );
			CheatCreditsButton.gameObject.SetActive( false );
			CheatDarkMatterButton.gameObject.SetActive( false );
			DeleteAccountButton.gameObject.SetActive( false );
		}

		#region IPoolingAware implementation
		public void onObjectReleased( GameObject _releasedObject )
		{
			FacebookButton.onClick.RemoveAllListeners();
			FacebookLikeButton.onClick.RemoveAllListeners();
			SupportButton.onClick.RemoveAllListeners();
			ClickCatcher.onClick.RemoveAllListeners();
			DeleteAccountButton.onClick.RemoveAllListeners();
			NotifyButton.onClick.RemoveAllListeners();
			CheatCrystalButton.onClick.RemoveAllListeners();
			CheatCreditsButton.onClick.RemoveAllListeners();
			CheatDarkMatterButton.onClick.RemoveAllListeners();
			DisableDamageNumbersToggle.onValueChanged.RemoveAllListeners();
			DisableNotifications.onValueChanged.RemoveAllListeners();
			PreventSleepMode.onValueChanged.RemoveAllListeners();
			MusicSlider.onValueChanged.RemoveAllListeners();
			SfxSlider.onValueChanged.RemoveAllListeners();
			HangarButton.onClick.RemoveAllListeners();
			
			// MusicChanged is a C# event rather than a UnityEvent, so it needs its own unsubscribe
			// beside the RemoveAllListeners calls.
			MusicTracks.MusicChanged -= onMusicSelectionChanged;
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}
		
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
		}

		public void Reset()
		{
			// Clears the last owner's config; until Init supplies a new one, closing does nothing.
			config = null;
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
		}
		#endregion

		private void onBackButton()
		{
			onCloseButton();
		}
		
		public override void Init( ScreenController _screenController, object _data )
		{
			// Formatted as "v", the application version, "-" and the build hash.
			VersionText.text = "v" + Application.version + "-" + ClientInfoManager.Instance.BuildHash;
			string userIdString = "User: ";
			UserIdText.text = userIdString + MicroFireUserService.Instance.UserHandle;
			
			config = _data as Config;
			screenController = _screenController;

			ClickCatcher.onClick.AddListener( onCloseButton );
			DeleteAccountButton.onClick.AddListener( onDeleteAccountButton );
			NotifyButton.onClick.AddListener( onNotifyButton );
			CheatCrystalButton.onClick.AddListener( onCheatCrystalButton );
			CheatCreditsButton.onClick.AddListener( onCheatCreditsButton );
			CheatDarkMatterButton.onClick.AddListener( onCheatDarkMatterButton );

			// Each control's value is set before its listener is added, so this initial assignment
			// does not run the handler and write the same setting back.
			DisableDamageNumbersToggle.isOn = SettingsManager.DisableDamageNumbers;
			DisableDamageNumbersToggle.onValueChanged.AddListener( onDisableDamageNumbersChanged );
			
			PreventSleepMode.isOn = SettingsManager.PreventSleepMode;
			PreventSleepMode.onValueChanged.AddListener( onPreventSleepModeChanged );

			// The notification toggle is used only on Android; on other platforms it is hidden and
			// gets no listener.
			if( Application.platform == RuntimePlatform.Android )
			{
				DisableNotifications.isOn = SettingsManager.DisabledNotifications;
				DisableNotifications.onValueChanged.AddListener( onDisabledNotificationsChanged );
			}
			else
			{
				DisableNotifications.gameObject.SetActive( false );
			}

			MusicSlider.value = SettingsManager.Instance.MusicVolume;
			MusicSlider.onValueChanged.AddListener( onMusicSliderchanged );
			SfxSlider.value = SettingsManager.Instance.SFXVolume;
			SfxSlider.onValueChanged.AddListener( onSFXSliderChanged );
			MusicTracks.SetCurrentTrack( SettingsManager.Instance.CurrentBackgroundMusicId );
			MusicTracks.MusicChanged += onMusicSelectionChanged;
			
			FacebookButton.onClick.AddListener( onFbButton );
			FacebookLikeButton.onClick.AddListener( onFacebookLikeButton );
			// The two Facebook texts are mutually exclusive: with the FB_LIKED tutorial key
			// present the visit text shows, otherwise the like text.
			FBLikeUsText.SetActive( !TutorialManager.Instance.ExistsTutorialKey( "FB_LIKED" ) );
			FBVistUsText.SetActive( TutorialManager.Instance.ExistsTutorialKey("FB_LIKED") );
			SupportButton.onClick.AddListener( onSupportButton );
			
			HangarButton.onClick.AddListener( onHangarButton );
		}

		private void onHangarButton()
		{
			// Leaves by switching the lifecycle state directly, not through the close callback.
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Hangar);
		}
		
		private void onSupportButton()
		{
            const string supportEmail = "support@game-studio.example";
			string subject = "Idle Space Feedback";

			if( MicroFireUserService.Instance.HasHandle )
			{
				subject += " " + MicroFireUserService.Instance.UserHandle;
			}

			// EscapeURL encodes spaces as '+', which mail clients show literally in a mailto
			// subject, so they become %20. A literal plus is already escaped as %2B and is
			// unaffected.
			string supportSubject = WWW.EscapeURL(subject).Replace("+","%20");
			Application.OpenURL( "mailto:" + supportEmail + "?subject=" + supportSubject );
		}

		private void onFacebookLikeButton()
		{
			FacebookHelper.Instance.OpenFacebokPage( true );
			// Closes the options screen after opening the page.
			onCloseButton();
		}

		private void onFbButton()
		{
			FacebookHelper.Instance.ShowFacebookPopup();
		}

		private void onCheatDarkMatterButton()
		{
			if(ClientInfoManager.Instance.ShowDebugUI)
			{
				WalletManager.Instance.AddDarkMatter( 1000000, true );
			}
		}

		private void onCheatCreditsButton()
		{
			if(ClientInfoManager.Instance.ShowDebugUI)
			{
				// Grants the idle credits of eight hours, 8 * 60 * 60 = 28800 seconds.
				double credits = GameUtil.CalculateIdleCredits( 8 * 60 * 60 );
				WalletManager.Instance.AddCredits( credits, true );
			}
		}

		private void onCheatCrystalButton()
		{
			if(ClientInfoManager.Instance.ShowDebugUI)
			{
				WalletManager.Instance.AddDiamonds( 1000, true );
			}
		}
		
		private void onMusicSelectionChanged( MusicTrackConfig _musicTrackConfig )
		{
			// Plays the chosen track at once and stores it as the current background music.
			AudioManager.Instance.PlayBackgroundMusic( _musicTrackConfig.Id );
			SettingsManager.Instance.SetBackgroundMusic( _musicTrackConfig );
		}

		private void onSFXSliderChanged( float _volume )
		{
			// Sliders apply the volume live to AudioManager and persist it in SettingsManager.
			AudioManager.Instance.SFXVolume = _volume;
			SettingsManager.Instance.SFXVolume = _volume;
		}

		private void onMusicSliderchanged( float _volume )
		{
			AudioManager.Instance.MusicVolume = _volume;
			SettingsManager.Instance.MusicVolume = _volume;
		}

		private void onNotifyButton() 
		{
			// Schedules a single test notification with a fixed title and text.
			NotificationUtil.ScheduleNotification( 5, 0, "Idle Space", "🎁 Ohh, what's that? Check it out!" );
		}

		private void onDisabledNotificationsChanged( bool _val )
		{
			SettingsManager.Instance.SetDisabledNotifications( _val );
		}

		private void onDisableDamageNumbersChanged( bool _val )
		{
			SettingsManager.Instance.SetDisableDamageNumbers( _val );
		}

		private void onPreventSleepModeChanged( bool _val )
		{
			SettingsManager.Instance.SetPreventSleepMode( _val );
			if( _val )
			{
				// NeverSleep keeps the screen on; SystemSetting hands the sleep timeout back to
				// the device's own setting.
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
			else
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		private void onDeleteAccountButton()
		{
			ConfirmDeleteAccountScreen.Config confirmationConfig = new ConfirmDeleteAccountScreen.Config();
			// A confirmed deletion quits the application; cancelling pops the confirmation and
			// returns to this screen.
			confirmationConfig.CloseCallback = (bool _delete) => 
			{
				if( _delete )
				{
					Application.Quit();
				}
				else
				{
					screenController.PopScreen();
				}
			};
			
			// Pushed on top of the controller's screens, so options stays beneath the
			// confirmation.
			screenController.PushScreen( ConfirmDeleteAccountScreen, confirmationConfig );
		}

		private void onCloseButton()
		{
			// sanity check. Prevent multiple close callback invocation
			if( config != null && config.CloseCallback != null )
			{
				// The callback is cleared before it is invoked, so it cannot run twice, even if it
				// triggers another close itself.
				System.Action callback = config.CloseCallback;
				config.CloseCallback = null;
				
				callback();
			}
		}

		public override void Show( bool _firstTime )
		{

		}
		
		public override void FadeIn( System.Action _callback )
		{
			_callback();
		}
		
		public override void FadeOut( System.Action _callback )
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			return new SerializableData( 1 );
		}
		
		public override void Deserialize( SerializableData _data )
		{
		}

	}
}
