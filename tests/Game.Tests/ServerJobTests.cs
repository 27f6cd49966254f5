using System;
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
        MicroFireServer.Server server;

        public void Dispose()
        {
            server?.Stop();
        }

        /// <summary>A fresh game and a server stand-in holding the given data file content.</summary>
        void Start(string _data = "{}")
        {
            GameRun.StartFresh();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, _data.Replace('\'', '"'));
            server = GameRun.StartServer(file);
        }

        static bool Until(Func<bool> _done, float _seconds = 30f)
        {
            return GameRun.StepUntil(_done, _seconds, true);
        }

        /// <summary>The live notification icon of the type, or null.</summary>
        static NotificationIconUI Icon(NotificationsPanelUI.NotificationType _type)
        {
            NotificationsPanelUI panel = UnityEngine.Object.FindObjectOfType<NotificationsPanelUI>();
            return panel == null ? null : panel.Content.GetComponentsInChildren<NotificationIconUI>().FirstOrDefault(i => i.Type == _type);
        }

        static void ClickIcon(NotificationsPanelUI.NotificationType _type)
        {
            Assert.True(Until(() => Icon(_type) != null));
            Engine.Step();
            Assert.True(Engine.Click(Icon(_type).Button));
        }

        static T Screen<T>() where T : UnityEngine.Object
        {
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<T>() != null, 5f));
            return UnityEngine.Object.FindObjectOfType<T>();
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
            string[] files = Directory.GetFiles(Application.persistentDataPath, "TRA_*.dat");
            int queued = files.SelectMany(File.ReadLines).Count();
            Assert.True(queued >= 14);
            System.Collections.Generic.List<int> acks = new System.Collections.Generic.List<int> { 0 };
            Assert.True(Until(() =>
            {
                int ack = server.Users.Values.FirstOrDefault()?.AckSeq ?? 0;
                if (ack != acks[acks.Count - 1])
                {
                    acks.Add(ack);
                }
                return ack >= queued;
            }, 60f));
            Assert.Equal(10, acks[1]);
            Assert.All(acks.Skip(1), a => Assert.InRange(a - acks[acks.IndexOf(a) - 1], 1, 10));
            Assert.True(Until(() => files.All(f => !File.Exists(f)), 15f));
        }

        [Fact]
        public void CloudPushSendsSignedBatchOfChangedFilesOnly()
        {
            Start();
            GameRun.Boot();
            Assert.True(Until(() => server.Users.Values.FirstOrDefault()?.Files.Count > 0));
            MicroFireServer.User user = server.Users.Values.Single();
            var first = new System.Collections.Generic.Dictionary<string, System.Text.Json.Nodes.JsonObject>(user.Files);
            // A booster shop purchase saves at once and pushes past the 60 s throttle.
            WalletManager.Instance.AddDiamonds(10);
            Assert.True(Engine.Click(UnityEngine.Object.FindObjectOfType<TopHud>().BoosterShopButton.Button));
            BoosterShopScreen shop = Screen<BoosterShopScreen>();
            Engine.Step(10);
            Assert.True(Engine.Click(shop.GetComponentsInChildren<BoosterShopEntryUI>().First(e => e.ShopItem.ItemType == aldetor.config.ShopItemConfig.ShopItemType.MedKit).Button));
            ConfirmCrystalPurchaseUI confirm = Screen<ConfirmCrystalPurchaseUI>();
            Engine.Step(10);
            Assert.True(Engine.Click(confirm.BuyButton));
            Engine.Step(10);
            Assert.True(Engine.Click(shop.ClickCatcher));
            string wallet = aldetor.savegame.SaveGameManager.Instance.GetFileHash("WalletManager");
            Assert.True(Until(() => user.Files.TryGetValue("WalletManager", out var w) && (string)w["hash"] == wallet, 5f));
            // The files unchanged since the first push were not sent again.
            Assert.All(first.Where(f => f.Key != "WalletManager"), f => Assert.Same(f.Value, user.Files[f.Key]));
        }

        [Fact]
        public void DevMessageShowsAndAppliesItsActionsOnce()
        {
            Start("{'devmsgs':[{'msgId':'m1','message':'Welcome back','actions':[{'type':'GiveDiamonds','payload':'{\\'Amount\\':50}'},{'type':'GiveDarkMatter','payload':'{\\'Amount\\':7}'}]}]}");
            GameRun.Boot();
            double diamonds = WalletManager.Instance.Diamonds, darkMatter = WalletManager.Instance.DarkMatter;
            ClickIcon(NotificationsPanelUI.NotificationType.AdminMessageNotification);
            DevMessageScreen screen = Screen<DevMessageScreen>();
            Assert.Equal("Welcome back", screen.TextField.text);
            Assert.True(Engine.Click(screen.CloseButton));
            Assert.Equal(diamonds + 50, WalletManager.Instance.Diamonds);
            Assert.Equal(darkMatter + 7, WalletManager.Instance.DarkMatter);
            Engine.Step();
            Assert.Null(Icon(NotificationsPanelUI.NotificationType.AdminMessageNotification));
            Assert.True(Until(() => server.Users.Values.Single().Acks.Contains("m1")));
            // The next poll (60 s) no longer brings it.
            Until(() => false, 65f);
            Assert.False(MicroFireDevMsgService.Instance.HasPendingDevMessages);
            Assert.Equal(diamonds + 50, WalletManager.Instance.Diamonds);
        }
    }
}
