/*
 * Scene singleton that runs Facebook-related UI flows: a settings popup that pauses time, the
 * login-and-link sequence with conflict handling, and opening the Facebook page with a one-time
 * diamond reward. ConnectWithFacebook chains FacebookManager login, MicroFire linking and, on a
 * conflict, FacebookConflictScreen. Each branch except the outdated-client one ends by calling the
 * given callback. The page opener uses the native app when it can detect it and otherwise opens
 * the web page.
 */
using UnityEngine;
using aldetor;
using aldetor.config;
using aldetor.ui;
using aldetor.util;
using aldetor.tracking;
using aldetor.microfire;
using Facebook.Unity;

namespace aldetor.ui
{
	public class FacebookHelper : MonoBehaviour
	{
		private static FacebookHelper instance;

		public static FacebookHelper Instance
		{
			get
			{
				return instance;
			}
		}

		private void Awake()
		{
			// A second instance destroys its own GameObject so that the first stays in Instance.
			// OnDestroy clears Instance only for the registered object, so a destroyed duplicate
			// cannot null it.
			if (instance != null && instance.GetInstanceID() != this.GetInstanceID())
			{
				GameObject.Destroy(this.gameObject);
			} else
			{
				instance = this;
			}
		}

		private void OnDestroy()
		{
			if (instance != null && instance.GetInstanceID() == this.GetInstanceID())
			{
				instance = null;
			}
		}

		public IScreen FBConflictScreen;
		public IScreen FBSettingsScreen;
		public IScreen OutdatedClientScreen;

		public void ShowFacebookPopup()
		{
			// A time factor below 0.5 counts as already paused, so closing the popup restores full
			// speed only if the game was running when the popup opened.
			bool wasPaused = TimeManager.Instance.TimeFactor < 0.5f;
			FacebookLoginScreen.Config config = new FacebookLoginScreen.Config();
			config.EndedCallback = () =>
			{
				ScreenController.MenuInstance.PopScreen();
				if (!wasPaused)
				{
					TimeManager.Instance.FadeTimeFactor(1f, 0.3f);
				}
			};
			ScreenController.MenuInstance.PushScreen(FBSettingsScreen, config);
			TimeManager.Instance.FadeTimeFactor(0f, 0.3f);
		}

		public void ConnectWithFacebook(ScreenController _screenController, System.Action _callback)
		{
			// The loading overlay stays up through login and linking and is faded out in each
			// result branch before the next step.
			LoadingCanvas.Instance.FadeIn(0.2f, null);
			FacebookManager.Instance.LogIn((bool _result) =>
			{
				if (_result)
				{
					MicroFireFacebookService.Instance.ConnectWithFacebook((bool _success, MicroFireFacebookService.ConflictingUser _conflictingUserId) =>
					{
						LoadingCanvas.Instance.FadeOut(0.2f, null);
						// A failure with no conflicting user is treated like success: the callback
						// runs and no dialog is shown.
						if (!_success && _conflictingUserId != null)
						{
							//show dialog
							FacebookConflictScreen.Config conflictConfig = new FacebookConflictScreen.Config();
							conflictConfig.LocalUserHighestSector = GameProgressManager.Instance.HighestSector;
							conflictConfig.LocalUserDimension = GameProgressManager.Instance.Ascensions;
							conflictConfig.RemoteUserHighestSector = _conflictingUserId.HighestSector;
							conflictConfig.RemoteUserDimension = _conflictingUserId.Dimension;
							conflictConfig.EndedCallback = (FacebookConflictScreen.FacebookConflictResolution _resolution) =>
							{
								_screenController.PopScreen();

								if (_resolution == FacebookConflictScreen.FacebookConflictResolution.Logout)
								{
									//user cancelled - logout
									FacebookManager.Instance.LogOut();
									_callback();
								} else if(_resolution == FacebookConflictScreen.FacebookConflictResolution.UseLocal)
								{
									//overwrite cloud
									LoadingCanvas.Instance.FadeIn(0.2f, null);
									MicroFireFacebookService.Instance.DisconnectFromFacebook((bool _disconnected) =>
									{
										if (_disconnected)
										{
											MicroFireFacebookService.Instance.ConnectWithFacebook((bool _connected, MicroFireFacebookService.ConflictingUser _userId) =>
											{
												LoadingCanvas.Instance.FadeOut(0.2f, null);
												_callback();
											});
										} else
										{
											LoadingCanvas.Instance.FadeOut(0.2f, null);
											_callback();
										}
									});
								} else if(_resolution == FacebookConflictScreen.FacebookConflictResolution.UseCloud)
								{
									//use cloud
									if (!MicroFireSavegameService.Instance.ServerStateSupported)
									{
										ScreenController.MenuInstance.PushScreen(OutdatedClientScreen, null);
										return;
									}
									// The cloud save is taken by moving the lifecycle into
									// SyncDown before control returns to the caller.
									Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
									_callback();
								}
						
							};
							_screenController.PushScreen(FBConflictScreen, conflictConfig);
						} else
						{
							_callback();
						}
					});
				} else
				{
					//user cancelled
					LoadingCanvas.Instance.FadeOut(0.2f, null);
					_callback();
				}
			});
		}

		public void OpenFacebokPage(bool _withReward = true)
		{
			// The FB_LIKED key makes the 25-diamond reward one-time; it is set before the diamonds
			// are added. Opening the page is passed as the reward effect's completion action.
			if (!TutorialManager.Instance.ExistsTutorialKey("FB_LIKED") && _withReward)
			{
				TutorialManager.Instance.SetTutorialKey("FB_LIKED", true);
				WalletManager.Instance.AddDiamonds(25, true);
				PremiumRewardScreen.Config config = ShopHelper.Instance.CreateRewardConfig();
				// The diamonds were already added above, so the reward screen gets a no-op action
				// as its second argument.
				config.SetCrystals(25, ()=>
				{
				});
				ShopHelper.Instance.ShowPremiumPurchasedFX(config, () =>
				{
					openFacebokPage_internal();
				});
			} else
			{
				openFacebokPage_internal();
			}
		}

		public static void OpenFacebookPage()
		{
			openFacebokPage_internal();
		}

		private static void openFacebokPage_internal()
		{
			// isFBAppInstalled can be true only on Android with the app present, so other
			// platforms take the web branch.
			if (isFBAppInstalled())
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					Application.OpenURL("fb://page/000000000000000");
				} else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					Application.OpenURL("fb://profile/000000000000000");
				} else
				{
					Application.OpenURL("https://www.facebook.com/example-studio/");
				}
			} else
			{
				Application.OpenURL("https://www.facebook.com/example-studio/");
			}
		}

		private static bool isFBAppInstalled()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return isAppInnstalled_Android();
			} else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return isAppInstalled_Ios();
			} else
			{
				return false;
			}
		}

		private static bool isAppInstalled_Ios()
		{
			return false;
		}

		private static bool isAppInnstalled_Android()
		{
			// Walks the installed-package list through JNI calls on the current activity's
			// PackageManager and returns true at the first package whose name exactly equals the
			// Facebook app id.
			AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
			AndroidJavaObject array_obj = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);

			int size = array_obj.Call<int>("size");
			for (int i = 0; i < size; i++)
			{
				AndroidJavaObject package = array_obj.Call<AndroidJavaObject>("get", i);
				string packageName = package.Get<string>("packageName");
				if (packageName.CompareTo("com.facebook.katana") == 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
