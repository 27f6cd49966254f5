using System;
using System.IO;
using System.Reflection;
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
        /// <summary>
        /// A fresh engine and a fresh save folder.
        /// </summary>
        internal static void StartFresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
            Engine.Reset();
            ForgetSingletons();
        }

        /// <summary>
        /// What a restart does to the game's lazy singletons: they are made again on next use.
        /// </summary>
        internal static void ForgetSingletons()
        {
            foreach (Type type in typeof(TutorialManager).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (field.FieldType == type && !type.IsValueType && !field.IsInitOnly && !type.IsGenericTypeDefinition)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Stores everything as an orderly exit does, then starts again on the same save folder.
        /// </summary>
        internal static void Restart()
        {
            aldetor.savegame.SaveGameManager.Instance.OnExit();
            Engine.Reset();
            ForgetSingletons();
        }

        [Fact]
        public void TutorialKeySurvivesRestart()
        {
            StartFresh();
            Assert.False(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);

            Restart();

            Assert.True(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
        }

        [Fact]
        public void BlockedButtonIsRefusedUntilUnblocked()
        {
            StartFresh();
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
