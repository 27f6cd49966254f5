using aldetor;
using aldetor.statemachine;
using aldetor.ui;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class TutorialTests
    {
        [Fact]
        public void TutorialKeySurvivesRestart()
        {
            GameRun.StartFresh();
            Assert.False(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);

            GameRun.Restart();

            Assert.True(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
        }

        [Fact]
        public void BlockedButtonIsRefusedUntilUnblocked()
        {
            GameRun.StartFresh();
            TutorialAwareButton button = null;
            Engine.RegisterScene("buttons", () =>
            {
                button = new GameObject("Upgrade").AddComponent<TutorialAwareButton>();
                button.TutorialId = "UPGRADE_BUTTON";
            });
            Engine.LoadScene("buttons");
            Engine.Step();
            int clicks = 0;
            button.Clicked += _b => clicks++;

            new BlockButtonsCmd().OnEnter();
            Engine.Click(button.Button);
            Assert.Equal(0, clicks);
            Assert.False(TutorialManager.Instance.IsButtonAllowed("BACK_BUTTON"));

            new UnblockButtonsCmd().OnEnter();
            Engine.Click(button.Button);
            Assert.Equal(1, clicks);
        }
    }
}
