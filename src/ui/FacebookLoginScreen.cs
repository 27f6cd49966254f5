/*
 * Shows the player's Facebook connection state and lets them connect, log out or open the page to
 * like. Show draws the view from FacebookManager and tutorial keys and hooks the three buttons.
 * onObjectReleased unhooks the buttons and the user-data event when the pooled object is returned,
 * and Reset re-registers the back button, which acts like the click catcher. The first successful
 * connect sets the FB_CONNECT key and grants a one-time diamond reward. Closing runs the config's
 * EndedCallback at most once per config.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.tracking;

namespace aldetor.ui
{
    public class FacebookLoginScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public Button Button;
        public Button LikeUsButton;

		public GameObject LoginFirst;
        public GameObject Login;
        public GameObject Logout;
		public Image ProfilePicture;
        public GameObject DefaultPicture;
        public GameObject SignedInText;
		public GameObject NotSignedInText;
		public GameObject LikeUsText;
		public GameObject VisitUsText;
		public Text UserName;

        public IScreen FBConflictScreen;

        private bool active;

		public class Config
		{
			public Action EndedCallback;
		}

		private Config config;

        private ScreenController screenController;

		public FacebookLoginScreen
			() {}

		public void onObjectReleased(GameObject _releasedObject)
		{
			// Detaches the handler that updateView adds while a login has no profile data yet, so
			// a released screen is not redrawn when the data arrives later.
			FacebookManager.Instance.UserDataReceived -= onUserData;

            active = false;

			Button.onClick.RemoveAllListeners();
			ClickCatcher.onClick.RemoveAllListeners();
			LikeUsButton.onClick.RemoveAllListeners();
            
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void OnDestroy()
		{
			FacebookManager.Instance.UserDataReceived -= onUserData;
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			active = true;

			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		#region Lifecycle

		private void onBackButton()
		{
			onClickCatcher();
		}

        public override void Init(ScreenController _screenController, object _data)
        {
            screenController = _screenController;

			this.config = _data as Config;

		}
		public override void Show(bool _firstTime)
		{
            updateView();

			Button.onClick.AddListener(onButtonClicked);

			ClickCatcher.onClick.AddListener(onClickCatcher);

			LikeUsButton.onClick.AddListener(onLikeButton);
		}

		private void onLikeButton()
		{
			FacebookHelper.Instance.OpenFacebokPage(true);
		}

		private void updateView()
		{
            bool isLoggedIn = FacebookManager.Instance.IsLoggedIn;
			
            // Exactly one of Login, LoginFirst and Logout is visible. Logged out with FB_CONNECT
            // unset shows LoginFirst, logged out with it set shows Login, and logged in shows
            // Logout.
            Login.SetActive(!isLoggedIn && TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            LoginFirst.SetActive(!isLoggedIn && !TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            Logout.SetActive(isLoggedIn);


            DefaultPicture.SetActive(!isLoggedIn);
            // The picture stays hidden until user data is known; the branch below either turns it
            // on or waits for the data.
            ProfilePicture.gameObject.SetActive(false);
            SignedInText.SetActive(isLoggedIn);

            
            NotSignedInText.SetActive(!isLoggedIn);
            // LikeUsText and VisitUsText are complementary, switched on whether the FB_LIKED key
            // exists.
            LikeUsText.SetActive(!TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));
            VisitUsText.SetActive(TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));

            UserName.gameObject.SetActive(isLoggedIn);

			if (isLoggedIn)
			{
				if (FacebookManager.Instance.UserDataAvailable)
				{
					UserName.text = FacebookManager.Instance.UserName;
					ProfilePicture.sprite = FacebookManager.Instance.UserImage;
					ProfilePicture.gameObject.SetActive(true);
				}
				else
				{
					// Profile data is not fetched yet, so the view is redrawn when FacebookManager
					// raises UserDataReceived.
					FacebookManager.Instance.UserDataReceived += onUserData;
				}
			}
		}

		private void onUserData()
		{
			// Unsubscribes before redrawing so the handler runs once per wait; updateView
			// subscribes again only if the data is still unavailable.
			FacebookManager.Instance.UserDataReceived -= onUserData;

			updateView();
		}

		private void onClickCatcher()
		{
			if (config != null)
			{
				if (config.EndedCallback != null)
				{
					// Clearing the callback before invoking it makes a second click or back press
					// a no-op for this config.
					Action end = config.EndedCallback;
					config.EndedCallback = null;
					end();
				}
			}
		}

		private void onButtonClicked()
		{
            if (!FacebookManager.Instance.IsLoggedIn)
            {
                FacebookHelper.Instance.ConnectWithFacebook(ScreenController.MenuInstance, delegate
                {
                    // Runs after the connect attempt; IsLoggedIn is checked again because the
                    // attempt can end without a login.
                    if (FacebookManager.Instance.IsLoggedIn)
                    {
                        if (!TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"))
                        {
                            // The key is set before the reward is granted, so later successful
                            // connects skip this block and the 25 diamonds are paid only once.
                            TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);

                            PremiumRewardScreen.Config premiumConfig = ShopHelper.Instance.CreateRewardConfig();

                            WalletManager.Instance.AddDiamonds(25f, true);
                            premiumConfig.SetCrystals(25, delegate
                            {
                                // no callback needed
                            });
							
							ShopHelper.Instance.ShowPremiumPurchasedFX(premiumConfig);
                        }

                        updateView();
						
                    }
                    else
                    {
                        // The connect attempt failed, so the screen is popped and the time factor
                        // is restored to 1.
                        ScreenController.MenuInstance.PopScreen();
						TimeManager.Instance.SetTimeFactor(1);
                    }
                });
            }
            else
            {
                // When already logged in, the button acts as logout and the view redraws in the
                // logged-out state.
                FacebookManager.Instance.LogOut();
                updateView();
            }
		}

		public override void FadeIn(Action _callback)
		{
			// There is no animation; the callback is invoked at once so the screen controller
			// continues immediately.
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
		{}

		#endregion
	}
}
