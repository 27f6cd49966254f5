/*
 * Runs the app's top-level state machine. switchState accepts a move only if the transition table
 * lists it, then hands off to a per-state handler. The handler sets state directly, queues a
 * coroutine on GlobalTaskQueue, or queues a delayable task that loads a scene. Start triggers the
 * boot coroutine, which loads saves and starts services in stages behind a progress bar, then
 * moves to IdleReward or Level. OnApplicationPause drives Suspended and Resume, the Escape key
 * goes to registered back callbacks or an exit dialog, and ad mode saves and restores the prior
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using aldetor.savegame;
using aldetor.tracking;
using aldetor.ui;
using aldetor.util;
using aldetor.config;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

namespace aldetor
{
	public class Lifecycle : MonoBehaviour
	{
		private static Lifecycle instance;
		/// <summary>
		/// Set in Awake; null until the first Lifecycle has awoken.
		/// </summary>
		public static Lifecycle Instance
		{
			get
			{
				return instance;
			}
		}

		public enum LifecycleState
		{
			None,
			Boot,
			IdleReward,
			Level,
			DimensionJump,
			Suspended,
			Resume,
			Advertisment,
			Shop,
			SyncDown,
			/// <summary>
			/// NewGame appears in no transition list, so switchState rejects it.
			/// </summary>
			NewGame,
			Hangar,
		}

		/// <summary>
		/// Set by the per-state handlers, not by switchState; for queued scene loads it changes
		/// only when the delayed task runs.
		/// </summary>
		LifecycleState state;
		/// <summary>
		/// Saved on pause and used by a short resume to go back where the player was.
		/// </summary>
		LifecycleState stateBeforeSuspend;

		bool inStateTransition;

		public IScreen BetaScreen;
		public IScreen ExitGameScreen;

		DateTime sessionStartTime;
		/// <summary>
		/// Maps each state to the states it may move to; filled by setupAllowedTransitions and
		/// consulted by switchState.
		/// </summary>
		Dictionary<LifecycleState, List<LifecycleState>> allowedTransitions = new Dictionary<LifecycleState, List<LifecycleState>>();

		void setupAllowedTransitions()
		{
			// Clearing first keeps Add from throwing on duplicate keys if this runs again.
			allowedTransitions.Clear();
			allowedTransitions.Add(
				LifecycleState.None,
				new List<LifecycleState> {
					LifecycleState.Boot
				}
			);

			allowedTransitions.Add(
				LifecycleState.Boot,
				new List<LifecycleState> {
					LifecycleState.IdleReward,
					LifecycleState.Level
				}
			);

			allowedTransitions.Add(
				LifecycleState.IdleReward,
				new List<LifecycleState> {
					LifecycleState.Level,
					LifecycleState.Suspended,
					LifecycleState.Advertisment
				}
			);

			allowedTransitions.Add(
				LifecycleState.Level,
				new List<LifecycleState> {
					LifecycleState.Suspended,
					LifecycleState.DimensionJump,
					LifecycleState.Advertisment,
					LifecycleState.Shop,
					LifecycleState.SyncDown,
					LifecycleState.Hangar
				}
			);

			// Suspended leads only to Resume, and only IdleReward, Level and Hangar may enter
			// Suspended; a pause in any other state is rejected, and so is the Resume that follows
			// it.
			allowedTransitions.Add(
				LifecycleState.Suspended,
				new List<LifecycleState> {
					LifecycleState.Resume
				}
			);

			// Resume may only return to the states that can be suspended, matching what
			// stateBeforeSuspend holds after a short absence.
			allowedTransitions.Add(
				LifecycleState.Resume,
				new List<LifecycleState> {
					LifecycleState.IdleReward,
					LifecycleState.Level,
					LifecycleState.Hangar
				}
			);

			allowedTransitions.Add(
				LifecycleState.DimensionJump,
				new List<LifecycleState> {
					LifecycleState.Level
				}
			);

			allowedTransitions.Add(
				LifecycleState.Advertisment,
				new List<LifecycleState> {
					LifecycleState.IdleReward,
					LifecycleState.Level
				}
			);

			allowedTransitions.Add(
				LifecycleState.Shop,
				new List<LifecycleState> {
					LifecycleState.Level
				}
			);

			// SyncDown leads back to Boot, the only way into Boot besides None.
			allowedTransitions.Add(
				LifecycleState.SyncDown,
				new List<LifecycleState> {
					LifecycleState.Boot
				}
			);

			allowedTransitions.Add(
				LifecycleState.Hangar,
				new List<LifecycleState> {
					LifecycleState.Level,
					LifecycleState.Suspended
				}
			);
		}

		/// <summary>
		/// Only logs when the current state has no entry or the target is not listed. Otherwise
		/// exactly one branch matches and calls its handler. The handler, not this method, updates
		/// state, sometimes only once a queued task runs, so a second call made before that is
		/// still checked against the old state.
		/// </summary>
		public void switchState(LifecycleState _newState)
		{
			if (allowedTransitions.ContainsKey(state) && allowedTransitions[state].Contains(_newState))
			{
				Debug.Log("switching state " + state + " -> " + _newState);

				if(_newState == LifecycleState.Boot)
				{
					// Boot spans many frames, so it runs as a coroutine on the global queue; the
					// other handlers are plain calls.
					GlobalTaskQueue.Instance.QueueCoroutine(queueBootTransition());
				}

				if(_newState == LifecycleState.IdleReward)
				{
					queueIdleRewardTransition();
				}

				if(_newState == LifecycleState.Level)
				{
					queueLevelTransition();
				}

				if(_newState == LifecycleState.Suspended)
				{
					queueSuspendedState();
				}

				if(_newState == LifecycleState.Resume)
				{
					queueResumeTransition();
				}


				if(_newState == LifecycleState.DimensionJump)
				{
					queueDimensionState();
				}

				if(_newState == LifecycleState.Advertisment)
				{
					queueAdvertismentTransition();
				}

				if(_newState == LifecycleState.Shop)
				{
					queueShopTransition();
				}

				if(_newState == LifecycleState.SyncDown)
				{
					queueSyncDownTransition();
				}

				if(_newState == LifecycleState.Hangar)
				{
					queueHangarState();
				}
			}
			else
			{
				Debug.Log("Not allowed transition from " + state + " -> " + _newState);
			}
		}

		void trackSessionStart()
		{
			sessionStartTime = DateTime.UtcNow;
			TrackingManager.Instance.TrackEvent("session_start", new SessionStartEvent());
		}

		void trackSessionEnd()
		{
			// Seconds since the last trackSessionStart; a session started 330 s earlier reports a
			// duration of 330.
			double activeSessionTime = DateTime.UtcNow.Subtract(sessionStartTime).TotalSeconds;
			var trackingEvent = new SessionEndEvent();
			trackingEvent.duration = activeSessionTime;
			TrackingManager.Instance.TrackEvent("session_end", trackingEvent);
		}

		void Awake()
		{
			// A second Lifecycle, for example from reloading a scene that holds one, destroys
			// itself so the persistent instance keeps its state.
			if (instance != null && instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
			setupAllowedTransitions();
		}

		void UpdateProgressBar(string _text, float _progress)
		{
			// Looks the bar up on each call because scenes change; with no LoadingBar present the
			// update is dropped.
			LoadingBar foundBar = FindObjectOfType<LoadingBar>();
			if (foundBar != null)
			{
				foundBar.SimProgress(_text, _progress, 1f);
			}
		}

		void Start()
		{
			// state is still None here, the only state other than SyncDown from which Boot is
			// allowed.
			switchState(LifecycleState.Boot);
		}

		bool suspended = false;
		LifecycleState stateBeforeAdvertisment = LifecycleState.None;

		void OnApplicationPause(bool _pause)
		{
			// Ignores repeated callbacks with the same value, so suspend and resume each run once
			// per pause.
			if(suspended == _pause)
			{
				return;
			}
			suspended = _pause;
			if(_pause)
			{
				// Saved before switching because the Suspended handler overwrites state;
				// trackSessionEnd below runs even when the switch is rejected.
				stateBeforeSuspend = state;
				switchState(LifecycleState.Suspended);
				trackSessionEnd();
			}
			else
			{
				switchState(LifecycleState.Resume);
			}
		}

		public void SwitchToAdvertismentMode()
		{
			switchState(LifecycleState.Advertisment);
		}

		public void SwitchBackFromAdvertismentMode()
		{
			// Advertisment only allows IdleReward or Level, so any other saved state is logged and
			// rejected.
			switchState(stateBeforeAdvertisment);
		}
			
		/// <summary>
		/// Used as a stack: only the most recently registered callback handles Escape.
		/// </summary>
		List<System.Action> backButtonCallbacks = new List<System.Action>();

		public void RegisterBackButtonCallback(Action _action)
		{
			backButtonCallbacks.Add(_action);
		}

		public void UnregisterBackButtonCallback(Action _action)
		{
			// Removes the first matching delegate; an action that was never registered is ignored.
			backButtonCallbacks.Remove(_action);
		}

		void Update()
		{
			// Escape is handled only when the tutorial allows the back button. A blocking loading
			// canvas takes priority, then the newest back callback. The exit dialog opens only in
			// Level or DimensionJump when no callbacks are registered.
			if(Input.GetKeyUp(KeyCode.Escape) && TutorialManager.Instance.IsButtonAllowed("BACK_BUTTON"))
			{
				if(LoadingCanvas.Instance.IsBlocking)
				{
					//Skip back button if we're blocking
				}
				else if(backButtonCallbacks.Count > 0)
				{
					var callback = backButtonCallbacks[backButtonCallbacks.Count -1];
					callback.Invoke();
				}
				else if (state == LifecycleState.Level || state == LifecycleState.DimensionJump)
				{
					Debug.Log("No handler");

					// On confirm, the suspend time is recorded and the game saved before quitting;
					// on cancel, the dialog is popped and time resumes at factor 1.
					aldetor.ui.ExitGameScreen.Config exitGameConfig = new aldetor.ui.ExitGameScreen.Config();
					exitGameConfig.EndedCallback = (bool _exit) =>
					{
						if(_exit)
						{
							if(GameContext.Instance != null)
							{
								GameContext.Instance.UpdateSuspendTime();
							}

							SaveGameManager.Instance.OnExit();
							Application.Quit();
						}
						else
						{
							ScreenController.UiFxOverlayInstance.PopScreen();
							TimeManager.Instance.SetTimeFactor(1f);
						}
					};

					// Game time is frozen while the dialog is open.
					TimeManager.Instance.SetTimeFactor(0f);
					ScreenController.UiFxOverlayInstance.PushScreen(ExitGameScreen, exitGameConfig);
				}
			}
		}

		void queueAdvertismentTransition()
		{
			// Records the state that SwitchBackFromAdvertismentMode returns to.
			stateBeforeAdvertisment = state;
			state = LifecycleState.Advertisment;
		}

		void queueShopTransition()
		{
			state = LifecycleState.Shop;
		}
		CheatPreventingTimestamp suspendTime = new CheatPreventingTimestamp();
		void queueSuspendedState()
		{
			GameContext ctx = GameContext.Instance;
			// While an idle reward is pending, the context's suspend time is left as is; the local
			// suspendTime below is refreshed on every suspend and drives the resume check.
			if(!ctx.PendingIdleReward)
			{
				ctx.UpdateSuspendTime();
			}
			suspendTime.UpdateTimeStamp();
			state = LifecycleState.Suspended;

			// Local notifications are scheduled here and cancelled again on resume.
			NotificationHelper.ScheduleLocalNotifications();
		}

		void queueResumeTransition()
		{
			trackSessionStart();
			NotificationUtil.CancelAllNotifications();

			state = LifecycleState.Resume;
			// 2 * 60 + 30 = 150 seconds. After 200 s away, the game fades to black, stores
			// IdleReward as the next state for clearScene and loads it; after 60 s away, it
			// switches back to stateBeforeSuspend.
			if(suspendTime.GetSecondsTillNow() > 2 * 60 + 30)
			{
				CanvasFader.Instance.FadeToBlack(0, null);
				InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_STATE", LifecycleState.IdleReward);
				SceneManager.LoadSceneAsync("clearScene");
			}
			else
			{
				// Allowed from Resume only for IdleReward, Level or Hangar; any other saved state
				// is logged and rejected, leaving state at Resume.
				switchState(stateBeforeSuspend);
			}
		}

		/// <summary>
		/// Runs on GlobalTaskQueue's coroutine worker. state stays None until near the end, then
		/// becomes Boot so the final switch to IdleReward or Level passes the transition table.
		/// </summary>
		public IEnumerator queueBootTransition()
		{
			UpdateProgressBar("Loading Weapons ...", 0.1f);
			yield return SaveGameManager.Instance.LoadAllCo();

			// Applied only after the save load above has completed.
			if(SettingsManager.PreventSleepMode)
			{
				Screen.sleepTimeout = SleepTimeout.NeverSleep;	
			}
			else
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}

			// Ads are initialized only on supported platforms and only once.
			if(Advertisement.isSupported && !Advertisement.isInitialized)
			{
				Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
			}

			Debug.Log("after co");
			FacebookManager fbManager = FacebookManager.Instance;
			fbManager.Initialize();
			Debug.Log("while fb init");
			// Polls once per frame until the Facebook manager reports it is no longer
			// initializing.
			while(fbManager.IsInitializing)
			{
				yield return new WaitForEndOfFrame();
			}

			UpdateProgressBar("Loading Weapons ...", 0.2f);

			Debug.Log("fb initialized!");

			yield return initMusicTask();

			UpdateProgressBar("Loading Weapons ...", 0.3f);
			yield return initDataManagersTask();
			bool waitForPopup = false;

			// The changelog popup shows only when the current app version differs from the install
			// version, a popup is configured, and no tutorial key exists for this version. The key
			// is set when the popup closes, so it appears once per version.
			if(GameContext.Instance.InstallVersion != Application.version)
			{
				if(GlobalConfig.Instance.Changelog.Popup != null)
				{
					string changelogId = "changelog_" + Application.version;

					if(!TutorialManager.Instance.ExistsTutorialKey(changelogId))
					{
						waitForPopup = true;

						ChangelogScreen.Config config = new ChangelogScreen.Config();
						// Clears waitForPopup, which releases the wait loop near the end of boot.
						config.EndedCallback = () =>
							{
								TutorialManager.Instance.SetTutorialKey(changelogId, true);
								ScreenController.MenuInstance.PopScreen();
								waitForPopup = false;
							};
						ScreenController.MenuInstance.PushScreen(GlobalConfig.Instance.Changelog.Popup, config);
					}
				}
			}

			UpdateProgressBar("Loading Ships ...", 0.4f);
			// Each manager's Instance is read in turn with a frame yield between them, spreading
			// the work across frames while the bar moves from 0.4 to 0.8.
			PlayerShipConfigManager playerShipConfigManager = PlayerShipConfigManager.Instance;
			yield return new WaitForEndOfFrame();

			UpdateProgressBar("Loading Ships ...", 0.5f);
			AbilityManager abilityManager = AbilityManager.Instance;

			yield return new WaitForEndOfFrame();

			UpdateProgressBar("Loading Ships ...", 0.6f);
			aldetor.objectives.ObjectivesManager objectivesManager = aldetor.objectives.ObjectivesManager.Instance;

			yield return new WaitForEndOfFrame();

			UpdateProgressBar("Starting Engine ...", 0.7f);
			LevelBackgroundConfigManager levelBackgroundConfigManager = LevelBackgroundConfigManager.Instance;

			yield return new WaitForEndOfFrame();

			UpdateProgressBar("Starting Engine ...", 0.8f);

			yield return initTrackingTask();

			UpdateProgressBar("Starting Engine ...", 0.9f);

			UpdateProgressBar("Starting Engine ...", 1f);

			// Holds back the state change until the changelog popup, if one was pushed, has
			// closed.
			while(waitForPopup)
			{
				yield return new WaitForEndOfFrame();
			}
			inStateTransition = false;
			state = LifecycleState.Boot;

			// Goes to IdleReward when idle money is allowed, otherwise straight to the level.
			if(GameProgressManager.Instance.IdleMoneyAllowed)
			{
				switchState(LifecycleState.IdleReward);
			}
			else
			{
				switchState(LifecycleState.Level);
			}
		}

		IEnumerator initMusicTask()
		{
			yield return new WaitForEndOfFrame();
			var settings = SettingsManager.Instance;
			var audioManager = AudioManager.Instance;
			audioManager.SFXVolume = settings.SFXVolume;
			audioManager.MusicVolume = settings.MusicVolume;
			audioManager.PlayBackgroundMusic(settings.CurrentBackgroundMusicId);
		}

		/// <summary>
		/// Processes pending transactions for wallet, ships and progress in that order, one frame
		/// apart, before promotions start.
		/// </summary>
		IEnumerator initDataManagersTask()
		{
			yield return new WaitForEndOfFrame();
			WalletManager walletManager = WalletManager.Instance;
			walletManager.ProcessAllPendingTransactions();

			yield return new WaitForEndOfFrame();
			ShipManager shipManager = ShipManager.Instance;
			shipManager.ProcessAllPendingTransactions();

			yield return new WaitForEndOfFrame();
			GameProgressManager gameProgressManager = GameProgressManager.Instance;
			gameProgressManager.ProcessAllPendingTransactions();

			yield return new WaitForEndOfFrame();
			PromotionManager promoManager = PromotionManager.Instance;
			promoManager.Initialize();
		}

		IEnumerator initTrackingTask()
		{
			yield return new WaitForEndOfFrame();
			string microFireURL = "https://backend-api.example/test";
			// The test endpoint is kept when the debug UI is shown; otherwise the live endpoint is
			// used.
			if(!ClientInfoManager.Instance.ShowDebugUI)
			{
				microFireURL = "https://backend-api.example/live";
			}
			aldetor.microfire.MicroFireService.Instance.SetURL(microFireURL);
			GameContext gameCtx = GameContext.Instance;
			gameCtx.Initialize();
			// Stored credentials are applied before Initialize; otherwise they arrive later
			// through CredentialsReceived.
			if(gameCtx.HasMicroFireCredentials)
			{
				aldetor.microfire.MicroFireUserService.Instance.SetCredentials(gameCtx.MifroFireUser, gameCtx.MicroFirePassword);
			}
			// Because the handler is attached before Initialize, credentials raised during
			// initialization still reach it.
			aldetor.microfire.MicroFireUserService.Instance.CredentialsReceived += onMicroFireCredentialsReceived;
			aldetor.microfire.MicroFireUserService.Instance.Initialize();

			FacebookManager.Instance.ActivateApp();

			TrackingManager.Instance.SetABGroup(gameCtx.ABGroup);
			TrackingManager.Instance.SetInstallVersion(gameCtx.InstallVersion);

			if(gameCtx.IsBeta)
			{
				TrackingManager.Instance.SetEnvironment("beta");
			}
			else
			{
				TrackingManager.Instance.SetEnvironment("live");
			}

			// Install tracking and the Facebook A/B group report happen only on a new install.
			if(gameCtx.IsNewInstall)
			{
				TrackingUtility.TrackInstall();
				FacebookManager.Instance.TrackABGroup(gameCtx.ABGroup);
			}

			aldetor.microfire.MicroFireTrackingService.Instance.Initialize();
			aldetor.microfire.MicroFireDevMsgService devMsgService = aldetor.microfire.MicroFireDevMsgService.Instance;
			devMsgService.Initialize();
			aldetor.microfire.MicroFireSavegameService saveGameService = aldetor.microfire.MicroFireSavegameService.Instance;
			saveGameService.Initialize();
			aldetor.microfire.MicroFireBroadcastService broadcastService = aldetor.microfire.MicroFireBroadcastService.Instance;
			broadcastService.Initialize();

			// Starts the session clock that trackSessionEnd measures from.
			trackSessionStart();
		}

		private void onMicroFireCredentialsReceived(string _user, string _pass)
		{
			GameContext gameCtx = GameContext.Instance;
			// Stores the received credentials in GameContext and applies them to the user service.
			gameCtx.SetMicroFireCredentials(_user, _pass);
			aldetor.microfire.MicroFireUserService.Instance.SetCredentials(_user, _pass);
		}

		void queueIdleRewardTransition()
		{
			// As a delayable task, marks an idle reward pending. Only if idleReward is not the
			// active scene does it load that scene and process pending transactions. It then sets
			// state and unloads remote asset bundles.
			GlobalTaskQueue.Instance.AddDelayableTask( new DelayableTaskQueue.DelayableTask( () => 
				{
					GameContext.Instance.SetPendingIdleReward();
					if(SceneManager.GetActiveScene().name != "idleReward")
					{
						SceneManager.LoadSceneAsync("idleReward");
						WalletManager.Instance.ProcessAllPendingTransactions();
						ShipManager.Instance.ProcessAllPendingTransactions();
						GameProgressManager.Instance.ProcessAllPendingTransactions();
					}

					state = LifecycleState.IdleReward;
					RemoteAssetManager.Instance.UnloadAllBundles();
					return true;
				}
			));
		}

		void queueSyncDownTransition()
		{
			// Follows the same pattern as queueLevelTransition, for syncDownScene.
			if(SceneManager.GetActiveScene().name != "syncDownScene")
			{
				GlobalTaskQueue.Instance.AddDelayableTask( new DelayableTaskQueue.DelayableTask( () => 
					{
						SceneManager.LoadSceneAsync("syncDownScene");
						state = LifecycleState.SyncDown;
						return true;
					}
				));
			}
			else
			{
				state = LifecycleState.SyncDown;
				CanvasFader.Instance.FadeToTransparent(0.5f, null);
			}
		}

		void queueLevelTransition()
		{
			// Already in main: the state is set at once and the screen fades in over 0.5 s;
			// otherwise both the scene load and the state change wait for the delayable task.
			if(SceneManager.GetActiveScene().name != "main")
			{
				GlobalTaskQueue.Instance.AddDelayableTask( new DelayableTaskQueue.DelayableTask( () => 
					{
						SceneManager.LoadSceneAsync("main");
						state = LifecycleState.Level;
						return true;
					}
				));
			}
			else
			{
				state = LifecycleState.Level;
				CanvasFader.Instance.FadeToTransparent(0.5f, null);
			}
		}

		void queueDimensionState()
		{
			GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(()=>
				{
					// The jumpeffect scene loads from the fade's callback, but state becomes
					// DimensionJump as soon as the task runs.
					CanvasFader.Instance.FadeToBlack(0.5f, () => 
						{
							SceneManager.LoadSceneAsync("jumpeffect");
						}
					);
					state = LifecycleState.DimensionJump;
					return true;
				}
			));
		}

		void queueHangarState()
		{
			// Follows the same sequence as queueDimensionState, with the hangar scene.
			GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(()=>
				{
					CanvasFader.Instance.FadeToBlack(0.5f, () => 
						{
							SceneManager.LoadSceneAsync("hangar");
						}
					);
					state = LifecycleState.Hangar;
					return true;
				}
			));
		}
	}
}
