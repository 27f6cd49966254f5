/*
 * Drives the game through restarts, clicks, taps and frame steps to check tutorial behaviour. The
 * tests cover a tutorial key that persists across a restart, the start tutorial that reveals the
 * crystal UI and then marks the chest until it is tapped, and commands that block and unblock
 * tutorial-aware buttons.
 */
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

            // The key was set before the restart, so it only passes if the manager keeps it across
            // a restart.
            GameRun.Restart();

            Assert.True(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
        }

        [Fact]
        public void StartTutorialShowsCrystalsThenMarksChestUntilTapped()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // Reads the manager's private uis field by reflection to reach the registered
            // tutorial-aware elements by their TutorialId.
            var uis = (System.Collections.Generic.List<TutorialAwareUI>)typeof(TutorialManager)
                .GetField("uis", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(TutorialManager.Instance);
            CanvasGroup crystals = uis.Find(u => u.TutorialId == "CRYSTAL_UI").GetComponent<CanvasGroup>();
            // The crystal UI starts fully transparent and only becomes visible once the tutorial
            // reaches the upgrade menu.
            Assert.Equal(0f, crystals.alpha);
            Assert.True(Engine.Click(GameRun.Find<TutorialPopup>().ClickButton));
            Engine.Step(2);
            Assert.True(Engine.Click(Object.FindObjectOfType<MainMenu>().UpgradeButton.Button));
            Engine.Step();
            Assert.Equal(1f, crystals.alpha);
            Assert.True(Engine.Click(GameRun.Find<UpgradeMenuScreen>().CloseButton.Button));

            TutorialTargetMarker marker = GameRun.Find<TutorialTargetMarker>(5f);
            Chest chest = InstantBoostManager.Instance.GetByName("Chest(Clone)");
            // The marker must sit exactly at the chest's world position projected to screen space.
            Assert.Equal(Object.FindObjectOfType<Camera>().WorldToScreenPoint(chest.transform.position), marker.transform.position);
            GameRun.Tap(chest.transform.position);
            Assert.NotNull(GameRun.Find<InstantBoostPopupScreen>(2f));
            // Tapping the chest should remove the marker within two seconds, which shows up as the
            // Unity object comparing equal to null.
            Assert.True(GameRun.StepUntil(() => marker == null, 2f));
        }

        [Fact]
        public void BlockedButtonIsRefusedUntilUnblocked()
        {
            GameRun.StartFresh();
            TutorialAwareButton button = null;
            // The button is built inside the scene callback, so it exists only after LoadScene and
            // a Step.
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
            // While buttons are blocked, other tutorial ids such as BACK_BUTTON are refused as
            // well.
            Assert.False(TutorialManager.Instance.IsButtonAllowed("BACK_BUTTON"));

            new UnblockButtonsCmd().OnEnter();
            Engine.Click(button.Button);
            Assert.Equal(1, clicks);
        }
    }
}
