/*
 * Boots the game through the Play helper and checks the menu flow on the text screen. The tests
 * cover the first run's splash, the onboarding level and its save flag, each main-menu screen
 * opening and closing, keyboard selection, quitting, and a level started from the Levels screen
 * returning there with its analytics events logged.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot with the splash and the first-run onboarding, the menus and their navigation.</summary>
    public class MenuTests
    {
        [Fact]
        public void TheFirstRunPlaysTheSplashThenTheOnboardingThenOpensTheMainMenu()
        {
            Play.Start();
            // The splash is a level of its own with no undo button, and the right key leaves it.
            Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
            Assert.True(LevelController.Instance.LevelData.IsSplash);
            Assert.DoesNotContain("[Undo]", Play.Screen());
            Play.Run("press right");
            Play.Until(() => LevelController.Instance.LevelData.name == "Onboarding1" && LevelController.Instance.HasGameStarted);
            Assert.Contains("LevelHints: \"Push the crates onto the targets\"", Play.Screen());
            // Input is off while the second crate is revealed.
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right", "wait 2");
            // After the reveal's wait, these keys finish Onboarding1.
            foreach (string key in new[] { "down", "left", "left", "down", "right", "right" })
            {
                Play.Run("press " + key, "wait 0.3");
            }
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            Play.Until(() => Play.Screen().Contains("Menu MainMenu"));
            // Finishing onboarding stores 1 under the onboarding key and leaves no hint
            // reparenters behind.
            Assert.Equal(1, SaveController.Instance.GetInt(SaveController.Keys.OnboardingComplete));
            Assert.Empty(Object.FindObjectsOfType<HintReparenter>());

            // The next start goes from the splash straight to the main menu.
            Play.Start(GameStateManager.GameState.Boot, null, false);
            Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
            Play.Run("press right");
            var levels = new HashSet<string>();
            // Records every level loaded while waiting for the main menu; only the splash may
            // appear.
            Play.Until(() =>
            {
                levels.Add(LevelController.Instance.LevelData.name);
                return Play.Screen().Contains("Menu MainMenu");
            });
            Assert.Equal(new[] { "Splash" }, levels);
        }

        [Fact]
        public void EachScreenOpensFromTheMainMenuAndCancelComesBack()
        {
            Play.ToMainMenu();
            Assert.Contains("Menu MainMenu: [Levels \"Play\"] [Settings] [LevelEditor \"Level Editor\"] [Workshop] [Quit]", Play.Screen());
            foreach (string screen in new[] { "Levels", "Settings", "LevelEditor", "Workshop" })
            {
                // Each name is both the button clicked and the screen expected.
                Play.Open(screen, screen);
                Play.Run("wait 1", "press esc");
                // Waits up to 5 seconds for the main menu to be back and no longer animating,
                // passing the screen name as the wait's description.
                Play.Until(() => Play.Screen().Contains("Menu MainMenu") && !MenuManager.Instance.IsAnimating, 5f, screen);
                Assert.DoesNotContain("Menu " + screen + ":", Play.Screen());
            }
        }

        [Fact]
        public void TheKeyboardMovesTheSelectionAndSubmitsIt()
        {
            Play.ToMainMenu();
            // Focus starts on the first button. Down moves it to Settings, and up moves it back to
            // Levels before Enter opens that screen.
            Assert.Contains("Selected: Levels", Play.Screen());
            Play.Run("press down", "wait 0.2");
            Assert.Contains("Selected: Settings", Play.Screen());
            Play.Run("press up", "wait 0.2", "press enter");
            Play.Until(() => Play.Screen().Contains("Menu Levels:") && !MenuManager.Instance.IsAnimating);
        }

        [Fact]
        public void QuitLeavesAfterTheMenuOutro()
        {
            Play.ToMainMenu();
            Play.Run("click Quit");
            // The quit request is waited for, up to 5 seconds, rather than expected at once.
            Play.Until(() => Engine.QuitRequested, 5f);
        }

        [Fact]
        public void ALevelPlayedFromTheLevelsScreenReturnsToIt()
        {
            var analytics = new List<string>();
            // Collects every log message, because the analytics events are checked as log lines.
            Application.LogCallback log = (message, stack, type) => analytics.Add(message);
            Application.logMessageReceived += log;
            try
            {
                Play.ToMainMenu();
                Play.Open("Levels", "Levels");
                Play.Until(() => Play.Screen().Contains("[Level(1,1) \"1 1\"]"));
                Play.Run("click Level(1,1)");
                Play.Until(() => LevelController.Instance.LevelData.name == "Starter1" && LevelController.Instance.HasGameStarted);
                // When the level came from the Levels screen, the pause menu labels its exit Level
                // Select. The second m closes the pause before the three winning moves.
                Play.Run("press m", "wait 1");
                Assert.Contains("[Exit \"Level Select\"]", Play.Screen());
                Play.Run("press m", "wait 1", "press right", "wait 0.3", "press right", "wait 0.3", "press right");
                Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
                Play.Run("press space");
                // Back on Levels, the played level is marked done with moves-par, and the next
                // level is listed after it.
                Play.Until(() => Play.Screen().Contains("Menu Levels: [Level(1,1) \"1 1\" done moves-par] [Level(2,1) \"2 1\"]"));
            }
            finally
            {
                // Unhooked in finally so that a failed wait or assertion does not leave the
                // handler collecting later logs.
                Application.logMessageReceived -= log;
            }
            Assert.Contains("[INFO] Analytics event 'levelLoad' {pack=Pack/Starter, name=Starter1}", analytics);
            Assert.Contains(analytics, m => m.StartsWith("[INFO] Analytics event 'levelComplete' {pack=Pack/Starter, name=Starter1, totalStars="));
        }
    }
}
