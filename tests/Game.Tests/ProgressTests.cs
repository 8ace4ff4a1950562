/*
 * Checks how stars and level progress are earned, saved to Settings.json and read back, using full
 * runs of short levels. Two helpers handle the runs: one sends the winning keys with a fixed wait
 * after each, and one returns through LEVEL COMPLETE to the main menu. Several tests write saved
 * pack progress directly through the save controller before playing. That lets a run start with a
 * level already done, or with a pack one level short of finished. Pack-complete events are counted
 * by a callback registered on the event manager.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Stars, pars, unlocks and their save in Settings.json; the Settings screen.</summary>
    public class ProgressTests
    {
        private static int Stars { get { return SaveController.Instance.GetInt(SaveController.Keys.TotalStars); } }

        /// <summary>
        /// Presses each key with a 0.3-second wait and asserts the level is over after the last
        /// key. A key list that does not finish the level fails here.
        /// </summary>
        private static void Complete(params string[] keys)
        {
            foreach (string key in keys)
            {
                Play.Run("press " + key, "wait 0.3");
            }
            Assert.True(LevelController.Instance.GameIsOver);
        }

        /// <summary>
        /// Waits for the completion screen, confirms it with space, then waits for the main menu.
        /// </summary>
        private static void BackToTheMenus()
        {
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            Play.Until(() => Play.Screen().Contains("Menu MainMenu"));
        }

        [Fact]
        public void StarsAreAwardedOnceAndProgressIsReadBackOnTheNextStart()
        {
            Play.Level("Starter1");
            Complete("right", "right", "right");
            int loops = LevelController.Instance.NumSequencerLoops;
            // The player earns one completion star and one move star, plus a loop star when the
            // run took 1 or 2 sequencer loops. So 3 loops gives 2 stars, and 2 loops gives 3.
            int expected = 2 + (loops > 0 && loops <= 2 ? 1 : 0);
            Assert.Equal(expected, Stars);
            LevelData next = Resources.Load<LevelData>("Levels/Starter2");
            Assert.True(next.IsUnlocked);
            // Completing Starter1 unlocks Starter2 and marks it as a new unlock.
            Assert.True(next.IsNewUnlock);
            BackToTheMenus();

            // Starts again with the saves kept, so the stars and the completed state must come
            // from saved progress.
            Play.Start(GameStateManager.GameState.InGame, "Starter1", clearSaves: false);
            Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
            Assert.Equal(expected, Stars);
            Assert.True(LevelController.Instance.LevelData.IsComplete);
            Assert.True(LevelController.Instance.LevelData.IsUnderParMoves());
            Assert.True(Resources.Load<LevelData>("Levels/Starter2").IsUnlocked);
            Complete("right", "right", "right");
            // Replaying adds only the loop star, and only when it was missed the first time and is
            // earned now; stars already won are not paid again.
            Assert.Equal(expected + (loops > 0 && loops <= 2 ? 0 : LevelController.Instance.LevelData.IsUnderParSequencerLoops() ? 1 : 0), Stars);
        }

        [Fact]
        public void OverParGivesOnlyTheCompletionStar()
        {
            Play.Level("Starter1");
            // Five moves, two more than the three needed, so the move star is lost.
            Complete("right", "left", "right", "right", "right");
            Assert.Equal(5, LevelController.Instance.NumMoves);
            // The pack's totals count each star type separately: 1 for completion, 0 for moves.
            Assert.Equal(0, LevelController.Instance.LevelData.Pack.TotalStarsMoves);
            Assert.Equal(1, LevelController.Instance.LevelData.Pack.TotalStarsCompletion);
            Assert.False(LevelController.Instance.LevelData.IsUnderParMoves());
        }

        [Fact]
        public void ResetProgressClearsItAllAfterYes()
        {
            Play.ToMainMenu();
            // Sets the balance to 4 stars and unlocks Starter2 so the reset has something to
            // clear.
            SaveController.Instance.SetStars(4, false);
            Resources.Load<LevelData>("Levels/Starter2").Unlock();
            Play.Open("Settings", "Settings");
            Play.Run("click Reset", "wait 1");
            Assert.Contains("Popup: \"Reset all progress?\" [Yes] [No]", Play.Screen());
            // Answering No keeps everything.
            Play.Run("click No", "wait 1");
            Assert.Equal(4, Stars);
            Play.Run("click Reset", "wait 1", "click Yes");
            // Answering Yes resets progress and restarts from the splash.
            Play.Until(() => LevelController.Instance.HasGameStarted && LevelController.Instance.LevelData.IsSplash);
            Assert.Equal(0, Stars);
            Assert.False(Resources.Load<LevelData>("Levels/Starter2").IsUnlocked);
            // The saved file must no longer mention Starter2.
            Assert.DoesNotContain("Starter2", File.ReadAllText(Path.Combine(Play.SaveFolder, "Settings.json")));
        }

        [Fact]
        public void APopupOpenedAgainWhileTheLastClosesStaysOpenAndBlurred()
        {
            Play.ToMainMenu();
            Play.Open("Settings", "Settings");
            var postFx = Camera.main.GetComponent<PostFx>();
            // Reopened by key before the close fade ends, and by click before the unblur ends.
            foreach (var (wait, reopen) in new[] { ("wait 0.1", "press enter"), ("wait 0.3", "click Reset") })
            {
                Play.Run("click Reset", "wait 1", "click No", wait, reopen, "wait 1");
                Assert.Contains("Popup: \"Reset all progress?\" [Yes] [No]", Play.Screen());
                Assert.True(Popup.Visible);
                // The private blur flag on the camera's PostFx is read by reflection and must
                // still be on.
                Assert.True((bool)typeof(PostFx).GetField("m_blurEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(postFx));
                // Cancel answers the popup and leaves the screen where it is.
                Play.Run("press esc", "wait 1");
                Assert.DoesNotContain("Popup:", Play.Screen());
                Assert.Contains("Menu Settings:", Play.Screen());
            }
        }

        [Fact]
        public void ABarUnderParShrinksAtTheEndAndTheNextLevelStartsWithItFull()
        {
            // A single push fills the target, finishing under par.
            Play.Level(Play.UserLevel("Short", "PCT.."));
            ProgressBar moves = HudManager.Instance.GetComponentsInChildren<ProgressBar>().First(b => b.ProgressType == ProgressBar.ProgressTypeEnum.Moves);
            GameObject fill = moves.transform.Find("Container/Fill").gameObject;
            Play.Run("press right");
            // Game over must arrive within one second.
            Play.Until(() => LevelController.Instance.GameIsOver, 1f);
            Play.Run("wait 0.1");
            // 0.1 seconds after game over the moves bar's fill is still showing; 0.3 seconds later
            // it is hidden.
            Assert.True(fill.activeSelf);
            Play.Run("wait 0.3");
            Assert.False(fill.activeSelf);

            // Starter1 done under par moves but over par loops: the loops bar alone flies to the
            // stars before its countdown ends, and the next level's loops bar still starts full.
            Play.ToMainMenu();
            LevelData starter1 = Resources.Load<LevelData>("Levels/Starter1");
            // Writes saved progress for Starter1, completed once with 3 moves and 5 loops, then
            // saves the pack.
            LevelPack.Level saved = starter1.Pack.Levels.First(l => l.LevelData == starter1);
            saved.CompleteCount = 1;
            saved.NumMoves = 3;
            saved.NumLoops = 5;
            SaveController.Instance.SavePackData(starter1.Pack);
            Play.Open("Levels", "Levels");
            Play.Run("wait 2", "click Level(1,1)");
            Play.Until(() => LevelController.Instance.LevelData == starter1 && LevelController.Instance.NumSequencerLoops == 1);
            // The completion and move stars were already earned, so those bars are hidden. After 1
            // of the 2 par loops, the loops bar shows 50%.
            Assert.Contains("HUD: Completion hidden, Moves hidden, Loops 50%", Play.Screen());
            Complete("right", "right", "right");
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            Play.Until(() => Play.Screen().Contains("Menu Levels:") && !MenuManager.Instance.IsAnimating);
            Play.Run("wait 2", "click Level(2,1)");
            Play.Until(() => LevelController.Instance.LevelData.name == "Starter2" && LevelController.Instance.HasGameStarted);
            // Starter2's bars all start full.
            Assert.Contains("HUD: Completion 100%, Moves 100%, Loops 100%", Play.Screen());
        }

        [Fact]
        public void TheEffectsLevelIsSavedAndTurnsTheBloomOff()
        {
            Play.ToMainMenu();
            Play.Open("Settings", "Settings");
            Play.Run("click Low", "wait 0.5");
            Assert.Equal(1, SaveController.Instance.CurrentFxLevel);
            // Settings.json stores the effects level as a named string value. Carriage returns are
            // stripped so the match holds with either line ending.
            Assert.Contains("\"Name\": \"CurrentFxLevel\",\n            \"Value\": \"1\"", File.ReadAllText(Path.Combine(Play.SaveFolder, "Settings.json")).Replace("\r", ""));
            var postFx = Camera.main.GetComponent<PostFx>();
            // Choosing Low turns the private bloom flag off and shows Low as the checked option.
            Assert.False((bool)typeof(PostFx).GetField("m_bloomEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(postFx));
            Assert.Contains("[x Low] [  Medium] [  High]", Play.Screen());
        }

        [Fact]
        public void FinishingTheLastLevelOfAPackGivesTheBonusOnce()
        {
            Play.ToMainMenu();
            // Starter25 is the pack's last level, on tile (5, 5).
            LevelData last = Resources.Load<LevelData>("Levels/Starter25");
            // Every level is unlocked and every level but the last is marked completed once, then
            // the pack is saved. Finishing the last level then completes the pack.
            foreach (LevelPack.Level level in last.Pack.Levels)
            {
                level.SetFlag(LevelPack.Level.Flags.Unlocked);
                level.CompleteCount = level.LevelData == last ? 0 : 1;
            }
            SaveController.Instance.SavePackData(last.Pack);
            int packCompletes = 0;
            // Counts pack-complete events across both runs.
            EventManager.Instance.RegisterEventCallback(EventManager.Event.PackComplete, _ => packCompletes++);
            foreach (int run in new[] { 1, 2 })
            {
                Play.Open("Levels", "Levels");
                Play.Run("wait 2", "click Level(5,5)");
                Play.Until(() => LevelController.Instance.LevelData == last && LevelController.Instance.HasGameStarted);
                Complete("up", "left", "left", "down", "left", "up");
                // Takes the balance right after the winning move, before the bonus arrives on the
                // way back.
                int stars = Stars;
                Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
                Play.Run("press space");
                Play.Until(() => Play.Screen().Contains("[Level(5,5) \"5 5\" done") && !MenuManager.Instance.IsAnimating, what: "back on Levels");
                Play.Run("wait 5");
                // The pack completes once: the first run adds the 5-star bonus and the second adds
                // nothing.
                Assert.Equal(1, packCompletes);
                Assert.Equal(run == 1 ? stars + 5 : stars, Stars);
                Play.Run("click Back");
                Play.Until(() => Play.Screen().Contains("Menu MainMenu") && !MenuManager.Instance.IsAnimating);
            }
        }

        /// <summary>Buys the Advanced pack (three levels on the 25 tiles) with all but its last level
        /// done, then plays that level from the Levels screen, or from a new start and then chooses
        /// the pack in its panel.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FinishingAPackWithFewerLevelsThanTilesGivesTheBonus(bool fromLevels)
        {
            // Six stars buy Advanced at its cost of 6.
            Play.ToMainMenu(stars: 6);
            Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacksNext", "wait 1", "click LevelPacks/Pack/Advanced", "wait 3");
            // Extended is the pack's last level, on tile (3, 1).
            LevelData last = Resources.Load<LevelData>("Levels/Extended");
            foreach (LevelPack.Level level in last.Pack.Levels)
            {
                level.SetFlag(LevelPack.Level.Flags.Unlocked);
                level.CompleteCount = level.LevelData == last ? 0 : 1;
            }
            SaveController.Instance.SavePackData(last.Pack);
            if (fromLevels)
            {
                Play.Open("Levels", "Levels");
                Play.Run("wait 2", "click Level(3,1)");
            }
            else
            {
                // A fresh start straight into Extended, keeping the saves just written.
                Play.Start(GameStateManager.GameState.InGame, "Extended", clearSaves: false);
            }
            Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted && LevelController.Instance.LevelData.name == "Extended");
            int packCompletes = 0;
            // Registered once the level has started; counts pack completions during this run.
            EventManager.Instance.RegisterEventCallback(EventManager.Event.PackComplete, _ => packCompletes++);
            // Four rights drag the extended target into place, then the moves round it fill it.
            Complete("right", "right", "right", "right", "down", "down", "down", "left", "left", "left", "up", "up");
            int stars = Stars;
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            if (fromLevels)
            {
                Play.Until(() => Play.Screen().Contains("[Level(3,1) \"3 1\" done") && !MenuManager.Instance.IsAnimating);
            }
            else
            {
                // The pack panel reloads the pack-select grid.
                Play.Until(() => Play.Screen().Contains("Menu MainMenu") && !MenuManager.Instance.IsAnimating);
                Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacksNext", "wait 1", "click LevelPacks/Pack/Advanced");
            }
            // Gives the bonus time to be paid after the Levels screen or the pack panel shows.
            Play.Run("wait 8");
            Assert.Equal(1, packCompletes);
            // Expects the 5-star bonus on top of the balance taken right after the last move.
            Assert.Equal(stars + 5, Stars);
        }
    }
}
