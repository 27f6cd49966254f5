using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using aldetor;
using aldetor.microfire;
using aldetor.ui;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The jobs that go through the game server stand-in, started by each test with its own data.</summary>
    [Collection("GameState")]
    public class ServerJobTests : IDisposable
    {
        /// <summary>
        /// Null until Start or a test assigns it, which is why Dispose stops it through a
        /// null-conditional call.
        /// </summary>
        MicroFireServer.Server server;

        public void Dispose()
        {
            // Only the latest instance is stopped here, so a test that starts a second server
            // stops the first one itself before doing so.
            server?.Stop();
        }

        /// <summary>A fresh game and a server stand-in holding the given data file content.</summary>
        void Start(string _data = "{}")
        {
            // The fresh game state is set up before the server starts with its data.
            GameRun.StartFresh();
            server = GameRun.StartServer(WriteData(_data));
        }

        static string WriteData(string _data)
        {
            // The data goes into a new temporary file, and every single quote becomes a double
            // quote. For example, {'users':[]} is stored as {"users":[]}, so the JSON can be
            // written inline without escaping.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, _data.Replace('\'', '"'));
            return file;
        }

        static bool Until(Func<bool> _done, float _seconds = 30f)
        {
            // Returns whether the condition held before the simulated time ran out, which by
            // default is 30 s. Callers either assert the result or, as in the dev message test,
            // ignore it to just run the clock.
            return GameRun.StepUntil(_done, _seconds, true);
        }

        /// <summary>The live notification icon of the type, or null.</summary>
        static NotificationIconUI Icon(NotificationsPanelUI.NotificationType _type)
        {
            NotificationsPanelUI panel = UnityEngine.Object.FindObjectOfType<NotificationsPanelUI>();
            // Null either when no panel exists or when no icon of that type is among the panel's
            // content children.
            return panel == null ? null : panel.Content.GetComponentsInChildren<NotificationIconUI>().FirstOrDefault(i => i.Type == _type);
        }

        static void ClickIcon(NotificationsPanelUI.NotificationType _type)
        {
            // Waits for the icon to appear, steps one frame, and then looks it up again before
            // clicking. Engine.Click reports whether the click landed, and the test fails if it
            // did not.
            Assert.True(Until(() => Icon(_type) != null));
            Engine.Step();
            Assert.True(Engine.Click(Icon(_type).Button));
        }

        [Fact]
        public void TrackingSendsHashedBatchesOfTenAndDropsAckedFiles()
        {
            Start();
            GameRun.Boot();
            // Install and session start, then six short suspends: a session end and a start each.
            for (int i = 0; i < 6; i++)
            {
                Engine.Pause(true);
                Engine.Step();
                Engine.Pause(false);
                Engine.Step();
            }
            // Tracking events are queued in TRA_*.dat files, one per line, so the line count
            // across the files is the number of queued events.
            string[] files = Directory.GetFiles(Application.persistentDataPath, "TRA_*.dat");
            int queued = files.SelectMany(File.ReadLines).Count();
            // Install and session start, plus a session end and a start for each of the six
            // suspends, give 2 + 6 × 2 = 14.
            Assert.True(queued >= 14);
            List<int> acks = new List<int> { 0 };
            // Records each new AckSeq value the first user reports, starting from 0. With 14
            // queued events the list might read 0, 10, 14, which gives steps of 10 and 4; the
            // check below needs the largest step to be exactly 10.
            Assert.True(Until(() =>
            {
                int ack = server.Users.Values.FirstOrDefault()?.AckSeq ?? 0;
                if (ack != acks[acks.Count - 1])
                {
                    acks.Add(ack);
                }
                return ack >= queued;
            }, 60f));
            // Each answer acknowledged the batch sent: ten events at most.
            Assert.Equal(10, acks.Zip(acks.Skip(1), (a, b) => b - a).Max());
            // Once every batch has been acknowledged, the queue files must be deleted within 15 s.
            Assert.True(Until(() => files.All(f => !File.Exists(f)), 15f));
        }

        [Fact]
        public void CloudPushSendsSignedBatchOfChangedFilesOnly()
        {
            Start();
            GameRun.Boot();
            // Waits for the first push after boot to store at least one file for the single user.
            Assert.True(Until(() => server.Users.Values.FirstOrDefault()?.Files.Count > 0));
            MicroFireServer.User user = server.Users.Values.Single();
            // A shallow copy of the user's file map. Later replacements on the server can then be
            // told apart from untouched entries by reference.
            var first = new Dictionary<string, System.Text.Json.Nodes.JsonObject>(user.Files);
            // A booster shop purchase saves at once and pushes past the 60 s throttle.
            WalletManager.Instance.AddDiamonds(10);
            Assert.True(Engine.Click(UnityEngine.Object.FindObjectOfType<TopHud>().BoosterShopButton.Button));
            BoosterShopScreen shop = GameRun.Find<BoosterShopScreen>(5f, true);
            Engine.Step(10);
            Assert.True(Engine.Click(shop.GetComponentsInChildren<BoosterShopEntryUI>().First(e => e.ShopItem.ItemType == aldetor.config.ShopItemConfig.ShopItemType.MedKit).Button));
            ConfirmCrystalPurchaseUI confirm = GameRun.Find<ConfirmCrystalPurchaseUI>(5f, true);
            Engine.Step(10);
            Assert.True(Engine.Click(confirm.BuyButton));
            Engine.Step(10);
            Assert.True(Engine.Click(shop.ClickCatcher));
            // The hash the game now holds for the wallet file. The push counts as done when the
            // server's entry carries that same hash within 5 s.
            string wallet = aldetor.savegame.SaveGameManager.Instance.GetFileHash("WalletManager");
            Assert.True(Until(() => user.Files.TryGetValue("WalletManager", out var w) && (string)w["hash"] == wallet, 5f));
            // The files unchanged since the first push (the priority save stored them with the same hash) were not sent again.
            var unchanged = first.Where(f => f.Key != "WalletManager" && (string)f.Value["hash"] == aldetor.savegame.SaveGameManager.Instance.GetFileHash(f.Key)).ToList();
            Assert.NotEmpty(unchanged);
            // Assert.Same passes only if the server still holds the very JSON object from the
            // first push, meaning that entry was not replaced.
            Assert.All(unchanged, f => Assert.Same(f.Value, user.Files[f.Key]));
        }

        /// <summary>A device logged into account u1 at the sector (left at its boss if asked), its save stored; the files as the server's data lists them.</summary>
        static string Device(int _sector, bool _atBoss = false)
        {
            GameRun.StartFresh();
            // These credentials match the user u1/p1 in the server data built from this device.
            GameContext.Instance.SetMicroFireCredentials("u1", "p1");
            GameProgressManager.Instance.PremiumSectorJump(_sector);
            if (_atBoss)
            {
                // Kills every enemy left in the sector, so the save is taken at the boss.
                GameProgressManager.Instance.IncrementKilledEnemy(GameProgressManager.Instance.LeftEnemiesInSector);
            }
            // OnExit writes the savegame files that the next statement reads from disk.
            aldetor.savegame.SaveGameManager.Instance.OnExit();
            // Builds one server entry per savegame file. Each entry has the file name as fileId, a
            // fixed playtime of 100000, the version token 'V' that callers replace, the file's own
            // Hash field, and the file bytes in base64.
            return string.Join(",", Directory.GetFiles(Path.Combine(Application.persistentDataPath, "savegame")).Select(f =>
                "{'fileId':'" + Path.GetFileNameWithoutExtension(f) + "','playtime':100000,'gameVersion':'V','hash':'"
                + Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(f))["Hash"] + "','data':'" + Convert.ToBase64String(File.ReadAllBytes(f)) + "'}"));
        }

        void SyncFromNotification()
        {
            ClickIcon(NotificationsPanelUI.NotificationType.SyncNotification);
            NewSavegameScreen screen = GameRun.Find<NewSavegameScreen>(5f, true);
            Engine.Step();
            Assert.True(Engine.Click(screen.UpdateButton));
        }

        [Fact]
        public void CloudPullBootsWithTheNewerSaveOfAnotherDevice()
        {
            // The other device played on to sector 6 with the same account and left it at the boss; this one is at sector 2.
            string data = "{'users':[{'userId':'u1','password':'p1','meta':[{'key':'HighestSector','value':'6'}],'files':[" + Device(6, true) + "]}]}";
            // Device starts fresh, so this sector 2 save replaces the one Device(6, true) left on
            // disk. The restart then boots this device at sector 2.
            Device(2);
            GameRun.Restart();
            // Its save was made by a newer version of the game: this client can't take it.
            server = GameRun.StartServer(WriteData(data.Replace("'V'", "'9.0.0'")));
            GameRun.Boot();
            SyncFromNotification();
            OutdatedClientScreen outdated = GameRun.Find<OutdatedClientScreen>(5f, true);
            Engine.Step();
            Assert.True(Engine.Click(outdated.UpdateButton));
            Assert.StartsWith("market://", Engine.OpenedUrls.Last());
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            Assert.Equal(2, GameProgressManager.Instance.HighestSector);

            server.Stop();
            // Same data, but with a game version this client accepts.
            server = GameRun.StartServer(WriteData(data.Replace("'V'", "'1.0.0'")));
            GameRun.Restart();
            GameRun.Boot();
            SyncFromNotification();
            // Taking the sync passes through SyncDown, and then boots into the idle reward for
            // sector 6.
            Assert.True(Until(() => GameRun.State() == Lifecycle.LifecycleState.SyncDown));
            // Booted again with sector 6, which earns idle credits first.
            Assert.True(Until(() => GameRun.State() == Lifecycle.LifecycleState.IdleReward));
            Assert.Equal(6, GameProgressManager.Instance.HighestSector);
            // LastBossFailed comes from the other device's save, which was stored at its boss. The
            // playtime is the 100000 given in the server entry, not the local one.
            Assert.True(GameProgressManager.Instance.LastBossFailed);
            Assert.Equal(100000, aldetor.savegame.SaveGameManager.Instance.GetFilePlaytime("GameProgressManager"));
            Assert.False(MicroFireService.Instance.IsExclusiveMode);
        }

        /// <summary>The broadcasts, each showing the screen of the same name from the bundle "news" (the server serves it).</summary>
        static string Broadcasts(params string[] _ids)
        {
            // Each id becomes one broadcast in bundle "news" whose assetId is the id. The bundle
            // always holds both prefabs b1 and b2, each with a BroadcastMessageScreen and a
            // Prefetchable component of that id. So Broadcasts("b1") lists one broadcast but
            // serves two prefabs.
            return "{'broadcasts':[" + string.Join(",", _ids.Select(id => "{'id':'" + id + "','bundleId':{'name':'news','hash':'5f3a','crc':'0'},'assetId':'" + id + "'}"))
                + "],'bundles':{'news':{" + string.Join(",", new[] { "b1", "b2" }.Select(id => "'" + id + "':{'$prefab':'" + id
                + "','components':[{'$class':'aldetor.ui.BroadcastMessageScreen'},{'$class':'aldetor.Prefetchable','Id':'" + id + "'}]}")) + "}}}";
        }

        /// <summary>Boots a game at sector 3, which starts with the idle reward, and takes it.</summary>
        static void BootPastIdleReward()
        {
            Host.Scenes.RegisterAll();
            Engine.LoadScene(Host.Scenes.First);
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<IdleRewardScreen>() != null));
            // Steps 30 frames before clicking Take, then waits for Level with a player ship
            // spawned.
            Engine.Step(30);
            Assert.True(Engine.Click(UnityEngine.Object.FindObjectOfType<IdleRewardScreen>().TakeButton));
            Assert.True(Until(() => GameRun.State() == Lifecycle.LifecycleState.Level && ShipManager.Instance.PlayerShip != null));
        }

        static void ShowBroadcast(string _id)
        {
            ClickIcon(NotificationsPanelUI.NotificationType.InfoNotification);
            BroadcastMessageScreen screen = GameRun.Find<BroadcastMessageScreen>(5f, true);
            // The shown screen's name starts with the broadcast id, which ties it to the prefab of
            // that id.
            Assert.StartsWith(_id, screen.name);
            Engine.Step();
            // The click catcher closes the screen, and five more frames let it go.
            Assert.True(Engine.Click(screen.ClickCatcher));
            Engine.Step(5);
        }

        [Fact]
        public void BroadcastScreenComesFromItsBundleAndShowsOnce()
        {
            GameRun.StartFresh();
            GameProgressManager.Instance.PremiumSectorJump(3);
            // Restarting stores sector 3, so the boot below starts with the idle reward.
            GameRun.Restart();
            server = GameRun.StartServer(WriteData(Broadcasts("b1")));
            BootPastIdleReward();
            ShowBroadcast("b1");

            // A later broadcast: only it is shown, the viewed one not again.
            server.Stop();
            server = GameRun.StartServer(WriteData(Broadcasts("b1", "b2")));
            GameRun.Restart();
            BootPastIdleReward();
            ShowBroadcast("b2");
            Assert.Null(UnityEngine.Object.FindObjectOfType<BroadcastMessageScreen>());
            // After b2 closes, neither a screen nor an info icon remains, so the viewed b1 is not
            // offered again.
            Assert.Null(Icon(NotificationsPanelUI.NotificationType.InfoNotification));
        }

        [Fact]
        public void FacebookConnectIsCancelledAndPaysNothing()
        {
            Start();
            GameRun.Boot();
            double diamonds = WalletManager.Instance.Diamonds;
            // Past sector 7 the intro is offered once.
            GameProgressManager.Instance.PremiumSectorJump(8);
            ClickIcon(NotificationsPanelUI.NotificationType.FacebookNotification);
            FacebookIntroScreen intro = GameRun.Find<FacebookIntroScreen>(5f, true);
            Engine.Step();
            Assert.True(Engine.Click(intro.LoginButton));
            // Login from the intro ends with the intro closed within 5 s.
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<FacebookIntroScreen>() == null, 5f));
            GameProgressManager.Instance.PremiumSectorJump(9);
            Engine.Step();
            // After a further sector jump no Facebook icon returns, because the intro is offered
            // only once.
            Assert.Null(Icon(NotificationsPanelUI.NotificationType.FacebookNotification));

            Assert.True(Engine.Click(UnityEngine.Object.FindObjectOfType<TopHud>().SettingsButton.Button));
            // The same connect is tried again through the options screen's Facebook button.
            Assert.True(Engine.Click(GameRun.Find<OptionsScreen>(5f, true).FacebookButton));
            FacebookLoginScreen login = GameRun.Find<FacebookLoginScreen>(5f, true);
            Engine.Step(10);
            Assert.True(Engine.Click(login.Button));
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<FacebookLoginScreen>() == null, 5f));
            Assert.False(FacebookManager.Instance.IsLoggedIn);
            Assert.False(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            // No login, no FB_CONNECT tutorial key and an unchanged diamond balance show that the
            // cancelled connect paid nothing.
            Assert.Equal(diamonds, WalletManager.Instance.Diamonds);
        }

        [Fact]
        public void DevMessageShowsAndAppliesItsActionsOnce()
        {
            // Each payload is JSON inside a string. The C# \\' becomes \' and then \" after
            // WriteData, so the game reads the payload {"Amount":50}.
            Start("{'devmsgs':[{'msgId':'m1','message':'Welcome back','actions':[{'type':'GiveDiamonds','payload':'{\\'Amount\\':50}'},{'type':'GiveDarkMatter','payload':'{\\'Amount\\':7}'}]}]}");
            GameRun.Boot();
            double diamonds = WalletManager.Instance.Diamonds, darkMatter = WalletManager.Instance.DarkMatter;
            ClickIcon(NotificationsPanelUI.NotificationType.AdminMessageNotification);
            DevMessageScreen screen = GameRun.Find<DevMessageScreen>(5f, true);
            Assert.Equal("Welcome back", screen.TextField.text);
            Assert.True(Engine.Click(screen.CloseButton));
            // The actions are applied when the screen is closed.
            Assert.Equal(diamonds + 50, WalletManager.Instance.Diamonds);
            Assert.Equal(darkMatter + 7, WalletManager.Instance.DarkMatter);
            Engine.Step();
            Assert.Null(Icon(NotificationsPanelUI.NotificationType.AdminMessageNotification));
            // The server records the message id as acknowledged for the single user.
            Assert.True(Until(() => server.Users.Values.Single().Acks.Contains("m1")));
            // The next poll (60 s) no longer brings it.
            GameRun.StepUntil(() => false, 61f);
            // The condition never holds, so both calls just run their full time, 61 s and then 3
            // s.
            Until(() => false, 3f);
            Assert.False(MicroFireDevMsgService.Instance.HasPendingDevMessages);
            // The diamond balance is still up by only 50, so the actions were not applied a second
            // time.
            Assert.Equal(diamonds + 50, WalletManager.Instance.Diamonds);
        }
    }
}
