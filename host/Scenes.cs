using aldetor;
using aldetor.items;
using aldetor.ui;
using aldetor.util;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>
    /// The game's scenes as lists of root objects: which components sit on them, and what a blank
    /// placeholder can't fill: fields of an abstract type (screens, highlights), pooled prefabs that
    /// need their own pool Id and component, an animation's clips. The rest is left to the engine.
    /// </summary>
    public static class Scenes
    {
        public const string First = "boot";

        public static void RegisterAll()
        {
            Engine.RegisterScene(First, Boot);
            Engine.RegisterScene("clearScene", () => Root<ClearSceneContext>("ClearSceneContext"));
            Engine.RegisterScene("idleReward", IdleReward);
            Engine.RegisterScene("main", MainScene);
            Engine.RegisterScene("jumpeffect", JumpEffect);
            Engine.RegisterScene("hangar", Hangar);
            Engine.RegisterScene("syncDownScene", () => Root<SyncDownContext>("SyncDownContext"));
        }

        static void Boot()
        {
            Lifecycle lifecycle = Root<Lifecycle>("Lifecycle");
            lifecycle.ExitGameScreen = Prefab<ExitGameScreen>("ExitGameScreen");
            lifecycle.BetaScreen = Prefab<EndOfBetaScreen>("EndOfBetaScreen");
            Root<CanvasFader>("CanvasFader");
            Root<LoadingCanvas>("LoadingCanvas");
            Root<LoadingBar>("LoadingBar");
            Controller(ScreenController.ScreenType.Menu);
            Root<EventSystem>("EventSystem");
        }

        static void IdleReward()
        {
            IdleRewardScreen idleReward = Root<IdleRewardScreen>("IdleRewardScreen");
            idleReward.LoadingSpinner = Pooled("LoadingSpinner");
            idleReward.StartClip = Clip(idleReward.GetComponent<Animation>(), "IdleRewardStart");
            idleReward.EndClip = Clip(idleReward.GetComponent<Animation>(), "IdleRewardEnd");
            Root<EventSystem>("EventSystem");
        }

        static void MainScene()
        {
            Camera camera = Root<Camera>("Main Camera");
            camera.transform.position = new Vector3(0f, 50f, 15f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Root<EventSystem>("EventSystem");

            NotificationsPanelUI notifications = Root<NotificationsPanelUI>("NotificationsPanelUI");
            GameProgressUI progress = Root<GameProgressUI>("GameProgressUI");

            LevelContext level = Root<LevelContext>("LevelContext");
            level.ProgresUI = progress;
            level.NotificationUI = notifications;
            level.HyperDrive = level.gameObject.AddComponent<HyperDriveContext>();
            level.HyperDrive.Duration = 10f;
            RatingPopupScreen rating = Prefab<RatingPopupScreen>("RatingPopupScreen");
            rating.YesScreen = Prefab<RatingYesScreen>("RatingYesScreen");
            rating.NoScreen = Prefab<RatingNoScreen>("RatingNoScreen");
            level.RatingPopup = rating;

            Root<CommandGroupManager>("CommandGroupManager");

            InGameTransitionManager transitions = Root<InGameTransitionManager>("InGameTransitionManager");
            transitions.BossIntroduction = Prefab<IncommingBossScreen>("IncommingBossScreen");
            transitions.BossDefeated = Prefab<BossSucceededScreen>("BossSucceededScreen");
            transitions.BossDefeated_Credits = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Credits");
            transitions.BossDefeated_Ability = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Ability");
            transitions.BossDefeated_Item = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Item");
            transitions.PlayerDiedFX = Prefab<PlayerDiedScreen>("PlayerDiedScreen");
            transitions.PlayerDied = Prefab<DeathWarningScreen>("DeathWarningScreen");
            transitions.PlayerRespawn = Prefab<PlayerRespawnScreen>("PlayerRespawnScreen");
            transitions.PremiumPurchase = Prefab<PremiumPurchaseScreen>("PremiumPurchaseScreen");

            InGameUIController inGameUI = Root<InGameUIController>("InGameUIController");
            inGameUI.CollectChestEffect = Pooled("CollectChestEffect");
            inGameUI.DamageText = Prefab<DamageText>("DamageText").GetComponent<Prefetchable>();
            inGameUI.CriticalDamageText = Prefab<DamageText>("CriticalDamageText").GetComponent<Prefetchable>();
            inGameUI.CreditText = Prefab<CreditText>("CreditText").GetComponent<Prefetchable>();
            inGameUI.SmallHealthBar = Prefab<EnemyHealthUI>("SmallHealthBar").GetComponent<Prefetchable>();
            inGameUI.BigHealthBar = Prefab<EnemyHealthUI>("BigHealthBar").GetComponent<Prefetchable>();

            Root<InstantBoostUI>("InstantBoostUI");
            Root<LevelBackgroundManager>("LevelBackgroundManager");
            Root<Hyperspeed>("Hyperspace").Type = Hyperspeed.HyperSpeedType.HyperSpeed;
            Root<Hyperspeed>("Speedlines").Type = Hyperspeed.HyperSpeedType.SpeedLines;
            Root<CameraShake>("CameraShake");
            Root<TouchController>("TouchController");

            ShopHelper shop = Root<ShopHelper>("ShopHelper");
            shop.BoosterShop = Prefab<BoosterShopScreen>("BoosterShopScreen");
            PremiumShopScreen premiumShop = Prefab<PremiumShopScreen>("PremiumShopScreen");
            premiumShop.PurchaseFailed = Prefab<PurchaseFailedScreen>("PurchaseFailedScreen");
            shop.PremiumShop = premiumShop;
            shop.DarkMatterShop = Prefab<DarkMatterShopScreen>("DarkMatterShopScreen");
            shop.PremiumPurchaseFX = Prefab<PremiumRewardScreen>("PremiumRewardScreen");
            shop.NotEnoughCrystals = Prefab<NotEnoughCrystalsOverlay>("NotEnoughCrystalsOverlay");
            shop.NoMorePurchases = Prefab<NoMorePurchasesOverlay>("NoMorePurchasesOverlay");
            shop.CrystalConfirm = Prefab<ConfirmCrystalPurchaseUI>("ConfirmCrystalPurchaseUI");
            shop.DarkMatterConfirm = Prefab<ConfirmDarkMatterPurchaseUI>("ConfirmDarkMatterPurchaseUI");

            FacebookConflictScreen conflict = Prefab<FacebookConflictScreen>("FacebookConflictScreen");
            OutdatedClientScreen outdated = Prefab<OutdatedClientScreen>("OutdatedClientScreen");
            FacebookHelper facebook = Root<FacebookHelper>("FacebookHelper");
            facebook.FBConflictScreen = conflict;
            FacebookLoginScreen login = Prefab<FacebookLoginScreen>("FacebookLoginScreen");
            login.FBConflictScreen = conflict;
            facebook.FBSettingsScreen = login;
            facebook.OutdatedClientScreen = outdated;

            MainMenu menu = Root<MainMenu>("MainMenu");
            menu.UpgradeNowHighlight = menu.gameObject.AddComponent<PulsingHighlight>();
            OptionsScreen options = Prefab<OptionsScreen>("OptionsScreen");
            options.ConfirmDeleteAccountScreen = Prefab<ConfirmDeleteAccountScreen>("ConfirmDeleteAccountScreen");
            menu.OptionsMenu = options;
            menu.InstantBoostPopup = Prefab<InstantBoostPopupScreen>("InstantBoostPopupScreen");
            menu.UpgradeMenu = Prefab<UpgradeMenuScreen>("UpgradeMenuScreen");
            menu.AbilityMenu = Prefab<AbilityMenuScreen>("AbilityMenuScreen");
            Root<TopHud>("TopHud").MainMenu = menu;
            HyperDriveButton hyperDrive = Root<HyperDriveButton>("HyperDriveButton");
            hyperDrive.MainMenu = menu;
            hyperDrive.Highlight = hyperDrive.gameObject.AddComponent<PulsingHighlight>();
            AbilityButton[] abilityButtons = new AbilityButton[3];
            for (int i = 0; i < abilityButtons.Length; i++)
            {
                abilityButtons[i] = Root<AbilityButton>("AbilityButton" + i);
                abilityButtons[i].Highlight = abilityButtons[i].gameObject.AddComponent<PulsingHighlight>();
            }
            Root<AbilityUI>("AbilityUI").Buttons = abilityButtons;
            Credits("CreditsUI", WalletManager.Currency.Credits, ShopHelper.ShopType.Booster, menu);
            Credits("DiamondsUI", WalletManager.Currency.Diamonds, ShopHelper.ShopType.Premium, menu);
            Credits("DarkMatterUI", WalletManager.Currency.DarkMatter, ShopHelper.ShopType.DarkMatter, menu);
            Root<ItemCountUI>("MedKitCountUI").Item = ItemType.MedKit;
            Root<ItemCountUI>("MissileStormCountUI").Item = ItemType.MissileStorm;
            Root<PromoNotificationsUI>("PromoNotificationsUI");
            Root<CountDownEnemies>("CountDownEnemies");

            LevelNotifications levelNotifications = Root<LevelNotifications>("LevelNotifications");
            levelNotifications.Notifications = notifications;
            levelNotifications.DevMessageScreen = Prefab<DevMessageScreen>("DevMessageScreen");
            levelNotifications.FBConflictScreen = conflict;
            levelNotifications.NewSavegameScreen = Prefab<NewSavegameScreen>("NewSavegameScreen");
            levelNotifications.FacebookIntroScreen = Prefab<FacebookIntroScreen>("FacebookIntroScreen");
            levelNotifications.DailyRaffleScreen = Prefab<DailyRaffleScreen>("DailyRaffleScreen");
            levelNotifications.OutdatedClientScreen = outdated;
            Root<BroadcastMessageManager>("BroadcastMessageManager").Notifications = notifications;

            Controller(ScreenController.ScreenType.Tutorial);
            Controller(ScreenController.ScreenType.UI_FX);
            Controller(ScreenController.ScreenType.Menu);
            Controller(ScreenController.ScreenType.UI_FX_Overlay);
        }

        static void JumpEffect()
        {
            TimedSceneSwitch sceneSwitch = Root<TimedSceneSwitch>("TimedSceneSwitch");
            sceneSwitch.RewardScreen = Prefab<DimensionRewardScreen>("DimensionRewardScreen");
            sceneSwitch.Duration = 3f;
            sceneSwitch.Scene = "main";
            Controller(ScreenController.ScreenType.UI_FX);
        }

        static void Hangar()
        {
            HangarShip ship = Root<HangarShip>("HangarShip");
            HangarMenu menu = Root<HangarMenu>("HangarMenu");
            menu.Ship = ship;
            menu.ShipPartEntry = Prefab<ShipPartEntryUI>("ShipPartEntry").GetComponent<Prefetchable>();
            menu.ShipColorEntry = Prefab<ShipColorEntryUI>("ShipColorEntry").GetComponent<Prefetchable>();
            Root<HangarTouch>("HangarTouch").Ship = ship;
            Root<HangarShipRenderHelper>("HangarShipRenderHelper");
            Root<EventSystem>("EventSystem");
        }

        static T Root<T>(string _name) where T : Component
        {
            return new GameObject(_name).AddComponent<T>();
        }

        /// <summary>
        /// A clip held by the animation (a blank clip plays for 0 s).
        /// </summary>
        static AnimationClip Clip(Animation _animation, string _name)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = _name;
            _animation.AddClip(clip, _name);
            return clip;
        }

        static void Controller(ScreenController.ScreenType _type)
        {
            Root<ScreenController>(_type + "Screens").Type = _type;
        }

        static void Credits(string _name, WalletManager.Currency _currency, ShopHelper.ShopType _shop, MainMenu _menu)
        {
            CreditsUI credits = Root<CreditsUI>(_name);
            credits.Currency = _currency;
            credits.ShopType = _shop;
            credits.MainMenu = _menu;
        }

        /// <summary>
        /// A pooled prefab (its own pool Id) carrying one component of the game.
        /// </summary>
        static T Prefab<T>(string _id) where T : Component
        {
            return Pooled(_id).gameObject.AddComponent<T>();
        }

        static Prefetchable Pooled(string _id)
        {
            Prefetchable prefetchable = Engine.Prefab(_id).AddComponent<Prefetchable>();
            prefetchable.Id = _id;
            return prefetchable;
        }
    }
}
