/*
 * Builds every scene of the game in code, as named GameObjects with their components and the links
 * between them. RegisterAll gives the engine one builder method per scene name, and each builder
 * creates its objects and sets their fields. A few helpers do the shared steps. Root makes a fresh
 * named object. Pooled makes an object through Engine.Prefab and tags it with a Prefetchable whose
 * Id is the same name. Prefab and Fx build on Pooled, while Child, Highlight and Icon hang further
 * objects under a parent. Inside a builder, an object has to be created before any field that
 * points to it is set.
 */
using aldetor;
using aldetor.items;
using aldetor.ui;
using aldetor.util;
using System.Reflection;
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
        /// <summary>
        /// Program loads this scene name first, and RegisterAll registers the Boot builder under
        /// the same constant, so the two always match.
        /// </summary>
        public const string First = "boot";

        /// <summary>
        /// Each call pairs a scene name with a parameterless builder. These names are the strings
        /// the game switches scenes by; for example, JumpEffect sets its scene switch to "main".
        /// </summary>
        public static void RegisterAll()
        {
            Engine.RegisterScene(First, Boot);
            // clearScene and syncDownScene each hold a single context object, so their builders
            // are inline lambdas.
            Engine.RegisterScene("clearScene", () => Root<ClearSceneContext>("ClearSceneContext"));
            Engine.RegisterScene("idleReward", IdleReward);
            Engine.RegisterScene("main", MainScene);
            Engine.RegisterScene("jumpeffect", JumpEffect);
            Engine.RegisterScene("hangar", Hangar);
            Engine.RegisterScene("syncDownScene", () => Root<SyncDownContext>("SyncDownContext"));
        }

        /// <summary>
        /// Boot creates the lifecycle with its exit and end-of-beta screens, the fader, the loading
        /// canvas and bar, the menu screen controller and an event system.
        /// </summary>
        static void Boot()
        {
            Lifecycle lifecycle = Root<Lifecycle>("Lifecycle");
            lifecycle.ExitGameScreen = Prefab<ExitGameScreen>("ExitGameScreen");
            lifecycle.BetaScreen = Prefab<EndOfBetaScreen>("EndOfBetaScreen");
            Root<CanvasFader>("CanvasFader");
            Root<LoadingCanvas>("LoadingCanvas");
            LoadingBar loadingBar = Root<LoadingBar>("LoadingBar");
            // Fill is an Image added to the loading bar's own object. Its fillAmount starts at 0,
            // so the bar begins empty.
            loadingBar.Fill = loadingBar.gameObject.AddComponent<UnityEngine.UI.Image>();
            loadingBar.Fill.fillAmount = 0f;
            Controller(ScreenController.ScreenType.Menu);
            Root<EventSystem>("EventSystem");
        }

        /// <summary>
        /// Both clips go onto the Animation that GetComponent finds on the screen's object. The
        /// spinner is a separate pooled "LoadingSpinner".
        /// </summary>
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
            // A y of 50 and a 90° turn about x point the camera straight down along negative y.
            Camera camera = Root<Camera>("Main Camera");
            camera.transform.position = new Vector3(0f, 50f, 15f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Root<EventSystem>("EventSystem");

            // The panel gets one icon template per notification type. Icon names each prefab after
            // the enum value plus "Icon"; SyncNotification, for example, gives
            // "SyncNotificationIcon".
            NotificationsPanelUI notifications = Root<NotificationsPanelUI>("NotificationsPanelUI");
            notifications.SyncIcon = Icon(NotificationsPanelUI.NotificationType.SyncNotification);
            notifications.AdminMsgIcon = Icon(NotificationsPanelUI.NotificationType.AdminMessageNotification);
            notifications.FacebookIcon = Icon(NotificationsPanelUI.NotificationType.FacebookNotification);
            notifications.InfoIcon = Icon(NotificationsPanelUI.NotificationType.InfoNotification);
            notifications.DailyRaffleIcon = Icon(NotificationsPanelUI.NotificationType.DailyRaffleNotification);
            GameProgressUI progress = Root<GameProgressUI>("GameProgressUI");

            // The level takes the progress and notification UIs created just above. Its HyperDrive
            // is a second component added to the level's own object.
            LevelContext level = Root<LevelContext>("LevelContext");
            level.ProgresUI = progress;
            level.NotificationUI = notifications;
            level.HyperDrive = level.gameObject.AddComponent<HyperDriveContext>();
            level.HyperDrive.Duration = 10f;
            // The explosion list holds Prefetchables, so the pooled "HyperDriveExplosion" goes in
            // through its Prefetchable rather than its Explosion component.
            level.HyperDrive.Explosions.Add(Prefab<Explosion>("HyperDriveExplosion").GetComponent<Prefetchable>());
            // The popup and its yes and no follow-up screens are linked to each other before the
            // popup is handed to the level.
            RatingPopupScreen rating = Prefab<RatingPopupScreen>("RatingPopupScreen");
            rating.YesScreen = Prefab<RatingYesScreen>("RatingYesScreen");
            rating.NoScreen = Prefab<RatingNoScreen>("RatingNoScreen");
            level.RatingPopup = rating;

            Root<CommandGroupManager>("CommandGroupManager");

            InGameTransitionManager transitions = Root<InGameTransitionManager>("InGameTransitionManager");
            transitions.BossIntroduction = Prefab<IncommingBossScreen>("IncommingBossScreen");
            transitions.BossDefeated = Prefab<BossSucceededScreen>("BossSucceededScreen");
            // These three screens share the DefeatedBossScreen type. They are separate pooled
            // prefabs, each with its own Id.
            transitions.BossDefeated_Credits = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Credits");
            transitions.BossDefeated_Ability = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Ability");
            transitions.BossDefeated_Item = Prefab<DefeatedBossScreen>("DefeatedBossScreen_Item");
            PlayerDiedScreen playerDied = Prefab<PlayerDiedScreen>("PlayerDiedScreen");
            playerDied.StartAnim = Clip(playerDied.GetComponent<Animation>(), "PlayerDied");
            transitions.PlayerDiedFX = playerDied;
            DeathWarningScreen deathWarning = Prefab<DeathWarningScreen>("DeathWarningScreen");
            // The MedKit config is loaded from Resources at "ShopItems/MedKit" through ShopItem.
            deathWarning.MedKit = ShopItem("MedKit");
            transitions.PlayerDied = deathWarning;
            transitions.PlayerRespawn = Prefab<PlayerRespawnScreen>("PlayerRespawnScreen");
            transitions.PremiumPurchase = Prefab<PremiumPurchaseScreen>("PremiumPurchaseScreen");

            // The in-game UI stores its text and health-bar templates as the Prefetchables of
            // pooled prefabs. The chest effect comes straight from Pooled.
            InGameUIController inGameUI = Root<InGameUIController>("InGameUIController");
            inGameUI.CollectChestEffect = Pooled("CollectChestEffect");
            inGameUI.DamageText = Prefab<DamageText>("DamageText").GetComponent<Prefetchable>();
            inGameUI.CriticalDamageText = Prefab<DamageText>("CriticalDamageText").GetComponent<Prefetchable>();
            inGameUI.CreditText = Prefab<CreditText>("CreditText").GetComponent<Prefetchable>();
            inGameUI.SmallHealthBar = Prefab<EnemyHealthUI>("SmallHealthBar").GetComponent<Prefetchable>();
            inGameUI.BigHealthBar = Prefab<EnemyHealthUI>("BigHealthBar").GetComponent<Prefetchable>();

            Root<InstantBoostUI>("InstantBoostUI");
            Root<LevelBackgroundManager>("LevelBackgroundManager");
            // Hyperspace and Speedlines carry the same Hyperspeed component, and only their Type
            // tells them apart.
            Root<Hyperspeed>("Hyperspace").Type = Hyperspeed.HyperSpeedType.HyperSpeed;
            Root<Hyperspeed>("Speedlines").Type = Hyperspeed.HyperSpeedType.SpeedLines;
            Root<CameraShake>("CameraShake");
            Root<TouchController>("TouchController");

            ShopHelper shop = Root<ShopHelper>("ShopHelper");
            shop.BoosterShop = BoosterShop();
            shop.PremiumShop = PremiumShop();
            // The DarkMatterShop child has to be assigned before DarkMatterShopContent runs,
            // because that method reads it back from the screen.
            DarkMatterShopScreen darkMatterShop = Prefab<DarkMatterShopScreen>("DarkMatterShopScreen");
            darkMatterShop.DarkMatterShop = Child<DarkMatterShopUI>(darkMatterShop, "DarkMatterShop");
            darkMatterShop.DarkMatterShop.ConfirmJumpScreen = Prefab<ConfirmDimensionJumpUI>("ConfirmDimensionJumpUI");
            DarkMatterShopContent(darkMatterShop);
            shop.DarkMatterShop = darkMatterShop;
            shop.PremiumPurchaseFX = PremiumReward();
            shop.NotEnoughCrystals = Prefab<NotEnoughCrystalsOverlay>("NotEnoughCrystalsOverlay");
            shop.NoMorePurchases = Prefab<NoMorePurchasesOverlay>("NoMorePurchasesOverlay");
            shop.CrystalConfirm = Prefab<ConfirmCrystalPurchaseUI>("ConfirmCrystalPurchaseUI");
            shop.DarkMatterConfirm = Prefab<ConfirmDarkMatterPurchaseUI>("ConfirmDarkMatterPurchaseUI");

            // One conflict screen is shared by FacebookHelper, the login screen and
            // LevelNotifications. One outdated-client screen is shared by FacebookHelper and
            // LevelNotifications.
            FacebookConflictScreen conflict = Prefab<FacebookConflictScreen>("FacebookConflictScreen");
            OutdatedClientScreen outdated = Prefab<OutdatedClientScreen>("OutdatedClientScreen");
            FacebookHelper facebook = Root<FacebookHelper>("FacebookHelper");
            facebook.FBConflictScreen = conflict;
            FacebookLoginScreen login = Prefab<FacebookLoginScreen>("FacebookLoginScreen");
            login.FBConflictScreen = conflict;
            facebook.FBSettingsScreen = login;
            facebook.OutdatedClientScreen = outdated;

            MainMenu menu = Root<MainMenu>("MainMenu");
            menu.UpgradeButton = Root<TutorialAwareButton>("UpgradeButton");
            menu.UpgradeButton.TutorialId = "UPGRADE_BUTTON";
            // Without _inPrefab, Highlight creates a plain new "Highlight" object under the menu.
            menu.UpgradeNowHighlight = Highlight(menu);
            OptionsScreen options = Prefab<OptionsScreen>("OptionsScreen");
            options.ConfirmDeleteAccountScreen = Prefab<ConfirmDeleteAccountScreen>("ConfirmDeleteAccountScreen");
            // A "MusicTracks" object goes under the options screen. Each MusicTrackConfig found in
            // Resources "Config" then adds a button object named after the track's Id, plus an
            // entry pairing that button with the config. If there are no configs, the list stays
            // empty.
            GameObject tracks = Engine.Prefab("MusicTracks");
            tracks.transform.SetParent(options.transform, false);
            options.MusicTracks = tracks.AddComponent<MusicTrackSelection>();
            foreach (aldetor.config.MusicTrackConfig track in Resources.LoadAll<aldetor.config.MusicTrackConfig>("Config"))
            {
                GameObject button = Engine.Prefab(track.Id);
                button.transform.SetParent(tracks.transform, false);
                options.MusicTracks.Config.Add(new MusicTrackSelection.TrackEntry { Button = button.AddComponent<UnityEngine.UI.Button>(), Music = track });
            }
            menu.OptionsMenu = options;
            InstantBoostPopupScreen boostPopup = Prefab<InstantBoostPopupScreen>("InstantBoostPopupScreen");
            boostPopup.LoadingSpinner = Pooled("LoadingSpinner");
            // This popup gets a new Animation added here, and both fade clips are stored on it.
            Animation boostAnimation = boostPopup.gameObject.AddComponent<Animation>();
            boostPopup.FadeInClip = Clip(boostAnimation, "InstantBoostPopup.FadeIn");
            boostPopup.FadeOutClip = Clip(boostAnimation, "InstantBoostPopup.FadeOut");
            menu.InstantBoostPopup = boostPopup;
            UpgradeMenuScreen upgradeMenu = Prefab<UpgradeMenuScreen>("UpgradeMenuScreen");
            // The upgrade entry is a pooled template whose highlight child comes from
            // Engine.Prefab("Highlight"). The menu keeps only the template's Prefetchable.
            UpgradePropertyEntryUI upgradeEntry = Prefab<UpgradePropertyEntryUI>("UpgradePropertyEntry");
            upgradeEntry.Highlight = Highlight(upgradeEntry, true);
            upgradeMenu.UpgradePropertyEntry = upgradeEntry.GetComponent<Prefetchable>();
            menu.UpgradeMenu = upgradeMenu;
            AbilityMenuScreen abilityMenu = Prefab<AbilityMenuScreen>("AbilityMenuScreen");
            // The slot count is the length SlotButtons already has. Each object "Slot0", "Slot1"
            // and so on gets a Button and an Image, stored at the same index in SlotButtons and
            // SlotImages.
            for (int i = 0; i < abilityMenu.SlotButtons.Length; i++)
            {
                GameObject slot = Engine.Prefab("Slot" + i);
                slot.transform.SetParent(abilityMenu.transform, false);
                abilityMenu.SlotButtons[i] = slot.AddComponent<UnityEngine.UI.Button>();
                abilityMenu.SlotImages[i] = slot.AddComponent<UnityEngine.UI.Image>();
            }
            AbilityButton abilityEntry = Prefab<AbilityButton>("AbilityMenuEntry");
            abilityEntry.Highlight = Highlight(abilityEntry, true);
            abilityMenu.AbilityEntry = abilityEntry.GetComponent<Prefetchable>();
            menu.AbilityMenu = abilityMenu;
            menu.ObjectivesButton = Root<TutorialAwareButton>("ObjectivesButton");
            // This screen is loaded from Resources at "Prefabs/ObjectiveMenuScreen" rather than
            // built here. Resources.Load gives null if no such asset exists.
            menu.ObjectiveMenu = Resources.Load<ObjectiveMenuScreen>("Prefabs/ObjectiveMenuScreen");
            Root<TopHud>("TopHud").MainMenu = menu;
            HyperDriveButton hyperDrive = Root<HyperDriveButton>("HyperDriveButton");
            hyperDrive.MainMenu = menu;
            hyperDrive.Highlight = Highlight(hyperDrive);
            // The TutorialAwareButton is fetched with GetComponent, not added, so the line relies
            // on one already sitting on the button's object.
            hyperDrive.GetComponent<TutorialAwareButton>().TutorialId = "MISSILE_STORM_BUTTON";
            // Three objects, "AbilityButton0" to "AbilityButton2", each get their own highlight
            // and together become AbilityUI's Buttons array.
            AbilityButton[] abilityButtons = new AbilityButton[3];
            for (int i = 0; i < abilityButtons.Length; i++)
            {
                abilityButtons[i] = Root<AbilityButton>("AbilityButton" + i);
                abilityButtons[i].Highlight = Highlight(abilityButtons[i]);
            }
            Root<AbilityUI>("AbilityUI").Buttons = abilityButtons;
            // Each counter pairs a wallet currency with a shop type and keeps the main menu.
            Credits("CreditsUI", WalletManager.Currency.Credits, ShopHelper.ShopType.Booster, menu);
            // The diamonds counter stays hidden until the start tutorial shows it.
            CreditsUI diamonds = Credits("DiamondsUI", WalletManager.Currency.Diamonds, ShopHelper.ShopType.Premium, menu);
            // The diamonds counter gets its own TutorialAwareButton. Its activation list holds a
            // single tutorial condition keyed ENABLED_CRYSTAL_UI.
            diamonds.Button = diamonds.gameObject.AddComponent<TutorialAwareButton>();
            diamonds.Button.TutorialId = "CRYSTAL_UI";
            diamonds.Button.Activation = new aldetor.conditions.GameConditionList();
            diamonds.Button.Activation.Conditions.Add(new aldetor.conditions.TutorialCondition { Key = "ENABLED_CRYSTAL_UI" });
            Credits("DarkMatterUI", WalletManager.Currency.DarkMatter, ShopHelper.ShopType.DarkMatter, menu);
            // Each item counter is set to one item type on its own root.
            Root<ItemCountUI>("MedKitCountUI").Item = ItemType.MedKit;
            Root<ItemCountUI>("MissileStormCountUI").Item = ItemType.MissileStorm;
            Root<PromoNotificationsUI>("PromoNotificationsUI");
            Root<CountDownEnemies>("CountDownEnemies");

            // LevelNotifications reuses the notification panel and the shared conflict and
            // outdated-client screens created earlier in this method.
            LevelNotifications levelNotifications = Root<LevelNotifications>("LevelNotifications");
            levelNotifications.Notifications = notifications;
            levelNotifications.DevMessageScreen = Prefab<DevMessageScreen>("DevMessageScreen");
            levelNotifications.FBConflictScreen = conflict;
            levelNotifications.NewSavegameScreen = Prefab<NewSavegameScreen>("NewSavegameScreen");
            levelNotifications.FacebookIntroScreen = Prefab<FacebookIntroScreen>("FacebookIntroScreen");
            // The raffle keeps one entry template per reward kind, each stored as the Prefetchable
            // of a pooled prefab.
            DailyRaffleScreen raffle = Prefab<DailyRaffleScreen>("DailyRaffleScreen");
            raffle.Credits = Prefab<DailyRaffleEntryUI>("RaffleCredits").GetComponent<Prefetchable>();
            raffle.Diamonds = Prefab<DailyRaffleEntryUI>("RaffleDiamonds").GetComponent<Prefetchable>();
            raffle.RepairKit = Prefab<DailyRaffleEntryUI>("RaffleRepairKit").GetComponent<Prefetchable>();
            raffle.HyperDrive = Prefab<DailyRaffleEntryUI>("RaffleHyperDrive").GetComponent<Prefetchable>();
            levelNotifications.DailyRaffleScreen = raffle;
            levelNotifications.OutdatedClientScreen = outdated;
            Root<BroadcastMessageManager>("BroadcastMessageManager").Notifications = notifications;

            // Controller names each root after its type, for example "TutorialScreens". This scene
            // makes four controllers, while Boot makes only the Menu one and JumpEffect only
            // UI_FX.
            Controller(ScreenController.ScreenType.Tutorial);
            Controller(ScreenController.ScreenType.UI_FX);
            Controller(ScreenController.ScreenType.Menu);
            Controller(ScreenController.ScreenType.UI_FX_Overlay);
        }

        static void JumpEffect()
        {
            // Three is stored in the switch's Duration and "main" as its target scene. The reward
            // screen holds four looping effects built by Fx.
            TimedSceneSwitch sceneSwitch = Root<TimedSceneSwitch>("TimedSceneSwitch");
            DimensionRewardScreen reward = Prefab<DimensionRewardScreen>("DimensionRewardScreen");
            reward.BossDefeated = Fx<BossDefeatedFX>("DimensionJumpFX");
            reward.RewardDarkMatter = Fx<BossRewardDarkMatterFX>("DimensionRewardDarkMatter");
            reward.RewardMissileStorm = Fx<BossRewardMissileStormFX>("DimensionRewardMissileStorm");
            reward.RewardCredits = Fx<BossRewardCreditsFX>("DimensionRewardCredits");
            sceneSwitch.RewardScreen = reward;
            sceneSwitch.Duration = 3f;
            sceneSwitch.Scene = "main";
            Controller(ScreenController.ScreenType.UI_FX);
        }

        static void Hangar()
        {
            // The same ship object is given to both the hangar menu and the touch handler.
            HangarShip ship = Root<HangarShip>("HangarShip");
            HangarMenu menu = Root<HangarMenu>("HangarMenu");
            menu.Ship = ship;
            ShipPartEntryUI partEntry = Prefab<ShipPartEntryUI>("ShipPartEntry");
            // The loop length is the length the Modifiers array already has. Each slot gets a
            // child named "Modifier0", "Modifier1" and so on under the part entry.
            for (int i = 0; i < partEntry.Modifiers.Length; i++)
            {
                partEntry.Modifiers[i] = Child<ShipPartEntryModifierUI>(partEntry, "Modifier" + i);
            }
            menu.ShipPartEntry = partEntry.GetComponent<Prefetchable>();
            menu.ShipColorEntry = Prefab<ShipColorEntryUI>("ShipColorEntry").GetComponent<Prefetchable>();
            Root<HangarTouch>("HangarTouch").Ship = ship;
            Root<HangarShipRenderHelper>("HangarShipRenderHelper");
            Root<EventSystem>("EventSystem");
        }

        /// <summary>
        /// Root makes a plain new GameObject, with no pool Id and no Prefetchable, unlike the
        /// objects from Prefab and Pooled.
        /// </summary>
        static T Root<T>(string _name) where T : Component
        {
            return new GameObject(_name).AddComponent<T>();
        }

        /// <summary>
        /// The booster shop with its tiles in Content: items sold for a currency and the free gift.
        /// </summary>
        static BoosterShopScreen BoosterShop()
        {
            BoosterShopScreen screen = Prefab<BoosterShopScreen>("BoosterShopScreen");
            screen.Content = Child<RectTransform>(screen, "Content");
            // Each item becomes a BoosterShopEntryUI child of Content named after it, holding the
            // config of the same name from "ShopItems/".
            foreach (string item in new[] { "MedKit", "MissileStorm", "IdleCreditHour" })
            {
                Child<BoosterShopEntryUI>(screen.Content, item).ShopItem = ShopItem(item);
            }
            // The free gift is also a child of Content, with its own config and its own pooled
            // loading spinner.
            FreeGiftShopItemUI gift = Child<FreeGiftShopItemUI>(screen.Content, "FreeGift");
            gift.ShopItem = ShopItem("FreeGift");
            gift.LoadingSpinner = Pooled("LoadingSpinner");
            return screen;
        }

        /// <summary>
        /// The reward overlay: an intro effect, then one effect per kind of reward.
        /// </summary>
        static PremiumRewardScreen PremiumReward()
        {
            // All ten effects come from Fx, so each effect's clip fields are filled and only its
            // Prefetchable is stored.
            PremiumRewardScreen screen = Prefab<PremiumRewardScreen>("PremiumRewardScreen");
            screen.PurchaseSucceeded = Fx<PurchaseSucceededFX>("PurchaseSucceededFX");
            screen.DailyRaffle = Fx<PurchaseSucceededFX>("DailyRaffleIntroFX");
            screen.BossDefeated = Fx<PurchaseSucceededFX>("BossDefeatedIntroFX");
            screen.Crystals = Fx<BossRewardCrystalsFX>("RewardCrystals");
            screen.Credits = Fx<BossRewardCreditsFX>("RewardCredits");
            screen.DarkMatter = Fx<BossRewardDarkMatterFX>("RewardDarkMatter");
            screen.MissileStorm = Fx<BossRewardMissileStormFX>("RewardMissileStorm");
            screen.RepairKit = Fx<BossRewardMedKitFX>("RewardRepairKit");
            screen.Ability = Fx<BossRewardUnlockAbilityFX>("RewardAbility");
            screen.ShipPart = Fx<BossRewardShipPartFX>("RewardShipPart");
            return screen;
        }

        /// <summary>
        /// The premium shop lists one entry per store product.
        /// </summary>
        static PremiumShopScreen PremiumShop()
        {
            PremiumShopScreen screen = Prefab<PremiumShopScreen>("PremiumShopScreen");
            screen.PurchaseFailed = Prefab<PurchaseFailedScreen>("PurchaseFailedScreen");
            screen.Content = Child<Transform>(screen, "Content");
            // Entries are created and added to screen.entries in the order shown. Each config
            // comes from "Config/PremiumShop/" plus the item name, for example
            // "Config/PremiumShop/Crystals550".
            foreach (string item in new[] { "Crystals100", "Crystals550", "Crystals1200" })
            {
                PremiumShopEntryUI entry = Child<PremiumShopEntryUI>(screen.Content, item);
                entry.PremiumShopItem = Resources.Load<aldetor.config.PremiumShopItemConfig>("Config/PremiumShop/" + item);
                entry.LoadingSpinner = Pooled("LoadingSpinner");
                screen.entries.Add(entry);
            }
            return screen;
        }

        /// <summary>
        /// The dark-matter shop's six boost slots, their entry prefab, the boost info screen and the
        /// daily dark-matter offer.
        /// </summary>
        static void DarkMatterShopContent(DarkMatterShopScreen _screen)
        {
            DarkMatterShopUI ui = _screen.DarkMatterShop;
            // The array is replaced with six new slots, filled with children "Slot0" to "Slot5"
            // under the shop UI.
            ui.Slots = new Transform[6];
            for (int i = 0; i < ui.Slots.Length; i++)
            {
                ui.Slots[i] = Child<Transform>(ui, "Slot" + i);
            }
            // This template is made through Engine.Prefab without a Prefetchable. EntryUI keeps
            // its GameObject rather than a component.
            DarkMatterShopEntryUI entry = Engine.Prefab("DarkMatterShopEntry").AddComponent<DarkMatterShopEntryUI>();
            entry.FadeInAnim = Clip(entry.GetComponent<Animation>(), "DarkMatterShopEntryIn");
            entry.FadeOutanim = Clip(entry.GetComponent<Animation>(), "DarkMatterShopEntryOut");
            ui.EntryUI = entry.gameObject;
            ui.BoosterInfoScreen = Prefab<BoosterInfoScreen>("BoosterInfoScreen");
            // The offer is a child of the outer screen, not of the shop UI.
            DarkMatterOfferUI offer = Child<DarkMatterOfferUI>(_screen, "DarkMatterOffer");
            offer.AmountFactor = 1;
            offer.Cost = 10;
            offer.MaxBuyPerDay = 1;
        }

        /// <summary>
        /// The path is "ShopItems/" plus the name. Resources.Load returns null when no such asset
        /// exists.
        /// </summary>
        static aldetor.config.ShopItemConfig ShopItem(string _name)
        {
            return Resources.Load<aldetor.config.ShopItemConfig>("ShopItems/" + _name);
        }

        /// <summary>
        /// A child object of a prefab carrying one component.
        /// </summary>
        static T Child<T>(Component _parent, string _name) where T : Component
        {
            // Passing false to SetParent keeps the child's local position, rotation and scale as
            // they were.
            GameObject go = Engine.Prefab(_name);
            go.transform.SetParent(_parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A clip held by the animation (a blank clip plays for 0 s).
        /// </summary>
        static AnimationClip Clip(Animation _animation, string _name)
        {
            // The clip is empty and is registered in the Animation under its own name, so it can
            // be looked up there by that name.
            AnimationClip clip = new AnimationClip();
            clip.name = _name;
            _animation.AddClip(clip, _name);
            return clip;
        }

        /// <summary>
        /// A highlight on its own child (it hides its object while off), drawn where it sits.
        /// </summary>
        static PulsingHighlight Highlight(Component _owner, bool _inPrefab = false)
        {
            // Both branches name the object "Highlight". The pulse is drawn on the owner's
            // transform, not on the child.
            GameObject go = _inPrefab ? Engine.Prefab("Highlight") : new GameObject("Highlight");
            go.transform.SetParent(_owner.transform, false);
            PulsingHighlight highlight = go.AddComponent<PulsingHighlight>();
            highlight.HighlightLayer = _owner.transform;
            return highlight;
        }

        /// <summary>
        /// A notification icon template (a prefab) that reports its type when clicked.
        /// </summary>
        static NotificationIconUI Icon(NotificationsPanelUI.NotificationType _type)
        {
            // The enum value's name plus "Icon" gives the prefab name.
            NotificationIconUI icon = Engine.Prefab(_type + "Icon").AddComponent<NotificationIconUI>();
            icon.Type = _type;
            return icon;
        }

        static void Controller(ScreenController.ScreenType _type)
        {
            // The root's name is the enum name plus "Screens", for example "UI_FXScreens".
            Root<ScreenController>(_type + "Screens").Type = _type;
        }

        static CreditsUI Credits(string _name, WalletManager.Currency _currency, ShopHelper.ShopType _shop, MainMenu _menu)
        {
            CreditsUI credits = Root<CreditsUI>(_name);
            credits.Currency = _currency;
            credits.ShopType = _shop;
            credits.MainMenu = _menu;
            return credits;
        }

        /// <summary>
        /// A pooled prefab (its own pool Id) carrying one component of the game.
        /// </summary>
        static T Prefab<T>(string _id) where T : Component
        {
            // The object's name and its pool Id are both _id. Repeated calls with one _id, such as
            // "LoadingSpinner" here, make separate objects that share an Id.
            return Pooled(_id).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// A pooled looping effect whose fade-in, loop and fade-out clips its Animation holds.
        /// </summary>
        static Prefetchable Fx<T>(string _id) where T : LoopingFX
        {
            T fx = Prefab<T>(_id);
            // Every public field of T whose type is AnimationClip gets a blank clip named after
            // the effect Id and the field. For example, Fx on "RewardCredits" with a field F adds
            // "RewardCredits.F" to the effect's Animation.
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (field.FieldType == typeof(AnimationClip))
                {
                    field.SetValue(fx, Clip(fx.GetComponent<Animation>(), _id + "." + field.Name));
                }
            }
            // Callers get the effect's Prefetchable, not the effect component itself.
            return fx.GetComponent<Prefetchable>();
        }

        static Prefetchable Pooled(string _id)
        {
            // The prefab name doubles as the pool Id.
            Prefetchable prefetchable = Engine.Prefab(_id).AddComponent<Prefetchable>();
            prefetchable.Id = _id;
            return prefetchable;
        }
    }
}
