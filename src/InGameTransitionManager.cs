/*
 * Shows in-game transition screens on ScreenController's stacks and drives the hyperspeed fades.
 * Each Show method fills a screen-specific Config, wraps the caller's callback in an EndedCallback
 * that first pops the screen it pushed, clears the target stack, then pushes the screen assigned
 * in the inspector. Boss-defeated screens go on the overlay stack; the other screens go on the
 * UiFx stack, and the death dialog also goes on the menu stack. Weapons are turned off as the
 * hyperspeed fade-in starts and back on once the fade-out completes.
 */
using System;
using UnityEngine;
using aldetor.ui;

namespace aldetor {
	public class InGameTransitionManager : MonoBehaviour {
		/// <summary>
		/// Stays null until some instance's Awake has run.
		/// </summary>
		static InGameTransitionManager instance;
		public static InGameTransitionManager Instance {
			get { return instance; }
		}

		[Header("Screens")]
		public IScreen BossIntroduction;
		public IScreen BossDefeated;
		public IScreen BossDefeated_Credits;
		public IScreen BossDefeated_Ability;
		public IScreen BossDefeated_Item;
		public IScreen PlayerDiedFX;
		public IScreen PlayerDied;
		public IScreen PlayerRespawn;
		public IScreen IdleReward;
		public IScreen PremiumPurchase;

		void Awake() {
			// A second copy destroys its own GameObject and returns, so the first instance stays
			// registered.
			if(instance != null && instance.GetInstanceID() != GetInstanceID()) {
				Destroy(gameObject);
				return;
			}
			instance = this;
		}

		public void KillAllTransitions() {
			// Only the UiFx stack is cleared here; the overlay and menu stacks are left as they
			// are.
			ScreenController.UiFxInstance.ClearScreens();
			LevelBackgroundManager.Instance.KillTransition();
			Hyperspeed.HyperspaceInstance.KillTransition();
		}

		public void ShowPremiumPurchase(double _amount, Action _callback) {
			var _config = new PremiumPurchaseScreen.Config();
			_config.Amount = _amount;
			_config.EndedCallback = () => {
				// The screen is popped before the caller's callback runs, so a callback that
				// pushes another screen does so after this one is gone.
				ScreenController.UiFxInstance.PopScreen();
				if(_callback != null) {
					_callback();
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(PremiumPurchase, _config);
		}

		public void ShowBossIntroduction(Action _callback) {
			var _config = new IncommingBossScreen.Config();
			_config.EndedCallback = () => {
				ScreenController.UiFxInstance.PopScreen();
				if(_callback != null) {
					_callback(); 
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(BossIntroduction, _config);
		}
		public void ShowBossDefeated(SectorBossConfig.BossReward _reward, Action _rewardTransaction, double _darkMatter, Action _darkMatterTransaction, Action _callback) {
			var _config = new BossSucceededScreen.Config();
			_config.Reward = _reward;
			_config.DarkMatter = _darkMatter;
			// The reward and dark-matter actions are only handed to the screen config; this method
			// never invokes them.
			_config.RewardTransaction = _rewardTransaction;
			_config.DarkMatterTransaction = _darkMatterTransaction;
			_config.EndedCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen();
				
				if(_callback != null) {
					_callback(); 
				}
			};

			ScreenController.UiFxOverlayInstance.ClearScreens();
			ScreenController.UiFxOverlayInstance.PushScreen(BossDefeated, _config);
		}

		public void ShowBossDefeatedWithCreditsReward(SectorBossConfig.BossReward _reward, double _credits, Action _callback) {
			var _config = new DefeatedBossScreen.Config();
			_config.Amount = _credits;
			_config.reward = _reward;
			_config.EndedCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen();

				if(_callback != null) { 
					_callback(); 
				}
			};

			ScreenController.UiFxOverlayInstance.ClearScreens();
			ScreenController.UiFxOverlayInstance.PushScreen(BossDefeated_Credits, _config);
		}

		public void ShowBossDefeatedWithItemReward(SectorBossConfig.BossReward _reward, Action _callback) {
			var _config = new DefeatedBossScreen.Config();
			_config.reward = _reward;
			_config.EndedCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen();

				if(_callback != null) { 
					_callback(); 
				}
			};

			ScreenController.UiFxOverlayInstance.ClearScreens();
			ScreenController.UiFxOverlayInstance.PushScreen(BossDefeated_Item, _config);
		}

		public void ShowBossDefeatedWithAbilityUnlock(SectorBossConfig.BossReward _reward, Action _callback) {
			var _config = new DefeatedBossScreen.Config();
			_config.reward = _reward;
			_config.EndedCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen();

				if(_callback != null) { 
					_callback(); 
				}
			};

			ScreenController.UiFxOverlayInstance.ClearScreens();
			ScreenController.UiFxOverlayInstance.PushScreen(BossDefeated_Ability, _config);
		}

		public void ShowPlayerDied(Action<bool> _callback) {
			var _config = new DeathWarningScreen.Config();
			// The bool the screen reports is passed straight on to the caller. Both stacks are
			// popped because this method pushes one screen on each.
			_config.EndedCallback = (bool _continue) => {
				ScreenController.UiFxInstance.PopScreen();
				ScreenController.MenuInstance.PopScreen();

				if(_callback != null) {
					_callback(_continue);
				}
			};
				
			ScreenController.UiFxInstance.ClearScreens();
			// The FX screen takes no config, so null is passed.
			ScreenController.UiFxInstance.PushScreen(PlayerDiedFX, null);
			ScreenController.MenuInstance.PushScreen(PlayerDied, _config);
		}
		
		public void ShowPlayerRespawn(Action _respawn, Action _callback) {
			var _config = new PlayerRespawnScreen.Config();
			// The respawn action goes to the screen as ShowPlayerCallback; the screen, not this
			// method, decides when it runs.
			_config.ShowPlayerCallback = _respawn;
			_config.EndedCallback = () => {
				ScreenController.UiFxInstance.PopScreen();

				if(_callback != null) {
					_callback(); 
				}
			};

			ScreenController.UiFxInstance.ClearScreens();
			ScreenController.UiFxInstance.PushScreen(PlayerRespawn, _config);
		}

		public void FadeInHyperSpeed(Action _callback) {
			// Weapons are deactivated before the background animation and fade begin; the callback
			// runs only once the fade-in completes.
			ShipManager.Instance.PlayerShip.DeactivatWeapons();
			LevelBackgroundManager.Instance.HyperspeedInAnim();
			Hyperspeed.HyperspaceInstance.FadeIn(() => {
				if(_callback != null) { _callback(); }
			});
		}

		public void FadeOutHyperSpeed(Action _callback) {
			// After Hyperspeed's Wait of 1.0 the outgoing background animation and fade-out start;
			// weapons come back only when the fade-out completes, just before the caller's
			// callback.
			Hyperspeed.HyperspaceInstance.Wait(1.0f, () => {
				LevelBackgroundManager.Instance.HyperspeedOutAnim();
				Hyperspeed.HyperspaceInstance.FadeOut(() => {
					ShipManager.Instance.PlayerShip.ActivateWeapons();
					if(_callback != null) { _callback(); }
				});
			});		
		}
	}
}
