/*
 * Keeps the level's notification panel in step with account conflicts, newer cloud saves, pending
 * developer messages, the Facebook prompt and the daily raffle, and opens the matching screen when
 * an entry is clicked. Start adds an entry for each condition that already holds and subscribes to
 * the events that report later ones. OnDestroy removes those same subscriptions.
 * onNotificationClicked routes each notification type to a show or handle method. That method
 * pauses game time with a time factor of zero and pushes a screen with its config; the screen's
 * ended callback pops it, removes the entry and restores the time factor.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.microfire;
using aldetor.ui;
using aldetor.config;
using aldetor.DevMsg;

namespace aldetor
{
    public class LevelNotifications : MonoBehaviour
    {
        /// <summary>
        /// Entries are added to and removed from this panel, and its click event leads to every
        /// screen opened here.
        /// </summary>
        [SerializeField] public NotificationsPanelUI Notifications;
        /// <summary>
        /// Screens pushed by the handlers below. Each is paired with its own Config type, except
        /// OutdatedClientScreen, which is pushed without one.
        /// </summary>
        [SerializeField] public IScreen DevMessageScreen;
        [SerializeField] public IScreen FBConflictScreen;
        [SerializeField] public IScreen NewSavegameScreen;
        [SerializeField] public IScreen FacebookIntroScreen;
        [SerializeField] public IScreen DailyRaffleScreen;
        [SerializeField] public IScreen OutdatedClientScreen;

        private void Start()
        {
            // A condition that was already true before this component started raises no event, so
            // each one is checked once here before subscribing.
            if(MicroFireUserService.Instance.HasConflict)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification);
            }
            MicroFireUserService.Instance.AccountConflict += onAccountConflict;

            // Account conflicts and newer cloud saves share the SyncNotification type;
            // onNotificationClicked decides which screen a click opens.
            if(MicroFireSavegameService.Instance.HasNewerCloudSaveState)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification);
            }
            MicroFireSavegameService.Instance.NewerCloudSaveGameStateDetected += onNewerCloudStateDetected;

            if (MicroFireDevMsgService.Instance.HasPendingDevMessages)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification);
            }
            MicroFireDevMsgService.Instance.DevMsgReceived += onNewDevMessage;

            // The Facebook and raffle entries have no event of their own, so they are checked here
            // and again on every sector change.
            checkFacebookNotification();
            checkDailyRaffleNotification();

            Notifications.NotificationClicked += onNotificationClicked;

            GameProgressManager.Instance.SectorChanged += onSectorChanged;
        }

        void onSectorChanged()
        {
            checkFacebookNotification();
            checkDailyRaffleNotification();
        }

        void checkDailyRaffleNotification()
        {
            // Needs an available reward and a highest sector at or above the configured unlock
            // sector; with an unlock sector of 5, a highest sector of 5 qualifies.
            if(DailyRaffleManager.Instance.IsRewardAvailable && GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.DailyRaffle.UnlockSector)
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.DailyRaffleNotification);
            }
        }

        void checkFacebookNotification()
        {
            // Only for players who are not logged in, whose highest sector is above 7 (8
            // qualifies, 7 does not), and who have not closed the intro, since closing it sets
            // FB_Notify_Seen.
            if (!FacebookManager.Instance.IsLoggedIn && GameProgressManager.Instance.HighestSector > 7 && !TutorialManager.Instance.ExistsTutorialKey("FB_Notify_Seen"))
            {
                Notifications.AddNotification(NotificationsPanelUI.NotificationType.FacebookNotification);
            }
        }

        /// <summary>
        /// Unsubscribes from the same events Start subscribed to, so the singletons' events stop
        /// calling handlers of a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            Notifications.NotificationClicked -= onNotificationClicked;
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;

            MicroFireUserService.Instance.AccountConflict -= onAccountConflict;

            MicroFireSavegameService.Instance.NewerCloudSaveGameStateDetected -= onNewerCloudStateDetected;

            MicroFireDevMsgService.Instance.DevMsgReceived -= onNewDevMessage;
        }

        void onAccountConflict()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification);
        }

        void onNewerCloudStateDetected()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.SyncNotification);
        }

        void onNewDevMessage()
        {
            Notifications.AddNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification);
        }

        void showDevMessages()
        {
            // Shows one message at a time. While messages are still pending, the ended callback
            // calls this method again, so time stays paused and the entry stays until none are
            // left. If no message is returned, nothing is pushed and time is not paused.
            DevMsgGetResultEntry message = MicroFireDevMsgService.Instance.GetNextDevMessage();
            if (message != null)
            {
                TimeManager.Instance.SetTimeFactor(0.0f);

                aldetor.ui.DevMessageScreen.Config config = new aldetor.ui.DevMessageScreen.Config();
                config.Text = message.message;
                config.EndedCallback = () =>
                {
                    ScreenController.MenuInstance.PopScreen();

                    MicroFireDevMsgService.Instance.ProcessDevMsgActions(message);

                    if(MicroFireDevMsgService.Instance.HasPendingDevMessages)
                    {
                        showDevMessages();
                    }
                    else
                    {
                        Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.AdminMessageNotification);
                        TimeManager.Instance.SetTimeFactor(1f);
                    }
                };
                ScreenController.MenuInstance.PushScreen(DevMessageScreen, config);
            }
        }

        /// <summary>
        /// Pauses time and sets the local ascensions and highest sector beside the conflicting
        /// remote user's values, so the player can choose which side to keep.
        /// </summary>
        void handleFacebookConflict()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);

            aldetor.ui.FacebookConflictScreen.Config config = new aldetor.ui.FacebookConflictScreen.Config();
            config.LocalUserDimension = GameProgressManager.Instance.Ascensions;
            config.LocalUserHighestSector = GameProgressManager.Instance.HighestSector;
            MicroFireFacebookService.ConflictingUser remoteData = MicroFireUserService.Instance.ConflictingRemoteUser;
            config.RemoteUserHighestSector = remoteData.HighestSector;
            config.RemoteUserDimension = remoteData.Dimension;
            config.EndedCallback = (FacebookConflictScreen.FacebookConflictResolution _resolution) =>
            {
                ScreenController.MenuInstance.PopScreen();

                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.SyncNotification);
                TimeManager.Instance.SetTimeFactor(1.0f);

                // Logout ends the Facebook session, clears the conflict with a true flag and
                // initializes the user service again.
                if (_resolution == FacebookConflictScreen.FacebookConflictResolution.Logout)
                {
                    FacebookManager.Instance.LogOut();
                    MicroFireUserService.Instance.ClearConflict(true);
                    MicroFireUserService.Instance.Initialize();
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseLocal)
                {
                    // UseLocal covers the disconnect and reconnect with the loading canvas. Every
                    // branch fades the canvas out again, a failed disconnect included.
                    LoadingCanvas.Instance.FadeIn(0.2f);
                    MicroFireFacebookService.Instance.DisconnectFromFacebook((bool _disconnected) =>
                    {
                        if (_disconnected)
                        {
                            MicroFireFacebookService.Instance.ConnectWithFacebook(delegate (bool _connected, MicroFireFacebookService.ConflictingUser _userId)
                            {
                                LoadingCanvas.Instance.FadeOut(0.2f);
                            });
                        }
                        else
                        {
                            LoadingCanvas.Instance.FadeOut(0.2f);
                        }
                    });
                }
                else if (_resolution == FacebookConflictScreen.FacebookConflictResolution.UseCloud)
                {
                    // UseCloud switches the lifecycle to SyncDown only when the server state is
                    // supported. Otherwise it pauses time again and pushes the outdated-client
                    // screen.
                    if (!MicroFireSavegameService.Instance.ServerStateSupported)
                    {
                        TimeManager.Instance.SetTimeFactor(0.0f);
                        ScreenController.MenuInstance.PushScreen(OutdatedClientScreen);
                    }
                    else
                    {
                        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
                    }
                }
            };
            ScreenController.MenuInstance.PushScreen(FBConflictScreen, config);
        }
        void handleSavegameConflict()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);

            aldetor.ui.NewSavegameScreen.Config config = new aldetor.ui.NewSavegameScreen.Config();
            // A missing metadata value is shown as N/A. On close, this handler takes the same
            // supported-or-outdated branch as UseCloud.
            config.CloudDimension = MicroFireSavegameService.Instance.GetServerStateMeta("Dimension") ?? "N/A";
            config.CloudHighestSector = MicroFireSavegameService.Instance.GetServerStateMeta("HighestSector") ?? "N/A";
            config.EndedCallback = () =>
            {
                Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.SyncNotification);

                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.SetTimeFactor(1.0f);

                if (!MicroFireSavegameService.Instance.ServerStateSupported)
                {
                    TimeManager.Instance.SetTimeFactor(0.0f);
                    ScreenController.MenuInstance.PushScreen(OutdatedClientScreen);
                }
                else
                {
                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.SyncDown);
                }
            };
            ScreenController.MenuInstance.PushScreen(NewSavegameScreen, config);
        }

        void showFacebookIntro()
        {
            // The entry is removed as soon as the intro opens. FB_Notify_Seen, set whichever
            // choice is made, keeps checkFacebookNotification from adding it again.
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.FacebookNotification);

            TimeManager.Instance.SetTimeFactor(0.0f);

            aldetor.ui.FacebookIntroScreen.Config config = new aldetor.ui.FacebookIntroScreen.Config();
            config.EndedCallback = (bool _login) =>
            {
                TutorialManager.Instance.SetTutorialKey("FB_Notify_Seen", true);

                if (_login)
                {
                    // The screen is popped only after the connect attempt reports back. The first
                    // successful connect, guarded by the FB_CONNECT key, grants 25 diamonds once
                    // and shows the premium reward effect.
                    FacebookHelper.Instance.ConnectWithFacebook(ScreenController.MenuInstance, () =>
                    {
                        if (FacebookManager.Instance.IsLoggedIn)
                        {
                            if (!TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"))
                            {
                                TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);
                                PremiumRewardScreen.Config conf = ShopHelper.Instance.CreateRewardConfig();
                                WalletManager.Instance.AddDiamonds(25, true);
                                conf.SetCrystals(25, () => { });
                                ShopHelper.Instance.ShowPremiumPurchasedFX(conf);
                            }

                            ScreenController.MenuInstance.PopScreen();
                            TimeManager.Instance.SetTimeFactor(1.0f);
                            FacebookHelper.Instance.ShowFacebookPopup();
                        }
                        else
                        {
                            ScreenController.MenuInstance.PopScreen();
                            TimeManager.Instance.SetTimeFactor(1.0f);
                        }
                    });
                }
                else
                {
                    ScreenController.MenuInstance.PopScreen();
                    TimeManager.Instance.SetTimeFactor(1.0f);
                }
            };
            ScreenController.MenuInstance.PushScreen(FacebookIntroScreen, config);
        }

        void showDailyRaffle()
        {
            TimeManager.Instance.SetTimeFactor(0.0f);

            aldetor.ui.DailyRaffleScreen.Config conf = new aldetor.ui.DailyRaffleScreen.Config();
            conf.EndedCallback = () =>
            {
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.SetTimeFactor(1f);
            };

            ScreenController.MenuInstance.PushScreen(DailyRaffleScreen, conf);
            // The entry is removed right after the screen is pushed. Availability is only checked
            // again on the next sector change.
            Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.DailyRaffleNotification);
        }

        void onNotificationClicked(NotificationsPanelUI.NotificationType _notificationType)
        {
            if(_notificationType == NotificationsPanelUI.NotificationType.AdminMessageNotification)
            {
                showDevMessages();
            }
            else if(_notificationType == NotificationsPanelUI.NotificationType.SyncNotification)
            {
                // A Facebook-type account conflict takes priority, and the savegame screen opens
                // only when there is none. If neither holds, the click does nothing and the entry
                // stays.
                if(MicroFireUserService.Instance.HasConflict && MicroFireUserService.Instance.Conflict == MicroFireUserService.ConflictType.Facebook)
                {
                    handleFacebookConflict();
                }
                else if(MicroFireSavegameService.Instance.HasNewerCloudSaveState)
                {
                    handleSavegameConflict();
                }
            }
            else if(_notificationType == NotificationsPanelUI.NotificationType.FacebookNotification)
            {
                showFacebookIntro();
            }
            else if (_notificationType == NotificationsPanelUI.NotificationType.DailyRaffleNotification)
            {
                showDailyRaffle();
            }
        }
    }
}
