/*
 * Drives the game through the Play helper to check the rules beneath moves: chords and pivots that
 * are blocked, pausing, grid conversions and damaged save files. Most cases load a level, run a
 * script of key presses and waits, then check cells, the player's cell and the on-screen text. The
 * save case writes Settings.json itself and starts without clearing saves, so the game reads that
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules under the jobs: blocked chords and pivots, pausing, the grid's cells, and
    /// broken save files.</summary>
    public class RuleTests
    {
        [Fact]
        public void AChordMovesOnlyWhenEveryCrateInItCan()
        {
            // Each string is one grid row, read from the top; the 'P' in row 0, column 1 matches
            // the player cell (1,0) checked below.
            Play.Level(Play.UserLevel("BlockedChord",
                ".Pc...",
                "..cC..",
                "......"));
            // The wait lets a move finish before the state is read.
            Play.Run("press right", "wait 0.3");
            Assert.NotNull(Play.At<CrateLevelObject>(2, 0));
            Assert.NotNull(Play.At<CrateLevelObject>(2, 1));
            Assert.Equal(new Vector2I(1, 0), Play.PlayerCell);
            // The counter stays at 0 of 10, so a refused push is not counted as a move.
            Assert.Contains("moves 0/10", Play.Screen());
        }

        [Fact]
        public void APivotDoesNotTurnWhenItsSwingIsBlocked()
        {
            Play.Level(Play.UserLevel("BlockedPivot",
                ".....",
                ".PbC.",
                "..O..",
                "....."));
            // The player stays at (1,1) and the counter stays at zero, so a blocked swing leaves
            // the whole move undone.
            Play.Run("press right", "wait 0.5");
            Assert.NotNull(Play.At<BeatLevelObject>(2, 1));
            Assert.Equal(new Vector2I(1, 1), Play.PlayerCell);
            Assert.Contains("moves 0/10", Play.Screen());
        }

        [Fact]
        public void PauseIsRefusedOnTheSplashAndBeforeTheGameStarts()
        {
            Play.Start();
            // Starting with no arguments starts on the splash; 'm' is the pause key in these
            // scripts.
            Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
            Play.Run("press m", "wait 1");
            Assert.False(LevelController.Instance.Paused);
            Play.Start(GameStateManager.GameState.InGame, "Starter1");
            // A countdown on screen means the level is loaded but play has not begun.
            Play.Until(() => HudManager.Instance != null && Play.Screen().Contains("countdown"));
            Play.Run("press m", "wait 0.5");
            Assert.False(LevelController.Instance.Paused);
        }

        [Fact]
        public void GridCellsAndWorldPositionsConvertBothWays()
        {
            // ToWorld keeps x, negates y and uses the given z: (3,2) gives (3,-2,-1); FromWorld
            // ignores z.
            Assert.Equal(new Vector3(3f, -2f, -1f), new Vector2I(3, 2).ToWorld(-1f));
            Assert.Equal(new Vector2I(3, 2), Vector2I.FromWorld(new Vector3(3f, -2f, 5f)));
            // -0.707 becomes -1 and the negated 0.707 becomes 1, which matches rounding to
            // nearest, not truncation.
            Assert.Equal(new Vector2I(-1, 1), Vector2I.FromWorld(new Vector3(-0.707f, -0.707f, 0f)));
            // up is (0,-1), so it lowers y: (4,2) becomes (4,1).
            Assert.Equal(new Vector2I(4, 1), new Vector2I(4, 2) + Vector2I.up);
            Assert.Equal(-1, Vector2I.left.Dot(Vector2I.right));
        }

        [Fact]
        public void AnUnreadableSettingsFileStartsWithEmptyProgressAndIsWrittenAnew()
        {
            var errors = new List<string>();
            // Collects only Error and Exception messages so that the load failures can be counted
            // afterwards.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) { errors.Add(message); } };
            Application.logMessageReceived += log;
            try
            {
                // The second is read as an empty list, as the engine's JsonUtility reads it.
                foreach (string settings in new[] { "{ not json", "{\"m_flags\": null}" })
                {
                    Directory.CreateDirectory(Play.SaveFolder);
                    File.WriteAllText(Path.Combine(Play.SaveFolder, "Settings.json"), settings);
                    // clearSaves: false keeps the file just written so that the game reads it.
                    Play.Start(GameStateManager.GameState.InGame, "Starter1", clearSaves: false);
                    Play.Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
                    Assert.Equal(0, SaveController.Instance.GetInt(SaveController.Keys.TotalStars));
                    // Saving stars writes the settings again, replacing the bad content.
                    SaveController.Instance.SetStars(2, false);
                    Assert.Contains("TotalStars", File.ReadAllText(Path.Combine(Play.SaveFolder, "Settings.json")));
                }
            }
            finally
            {
                // Unsubscribes even when an assert fails, so the handler does not collect logs
                // from other tests.
                Application.logMessageReceived -= log;
            }
            // Exactly one load failure is logged across both inputs; only the malformed text
            // fails, while the null list loads as empty.
            Assert.Equal(1, errors.Count(e => e.StartsWith("[ERROR] Failed to load '")));
            Assert.DoesNotContain(errors, e => e.Contains("at Flags."));
        }

        [Fact]
        public void AMissingLevelFileLoadsAsNothing()
        {
            // A path with no file gives null instead of throwing.
            Assert.Null(LevelData.Load(Path.Combine(Play.Root, "nowhere.level")));
        }
    }
}
