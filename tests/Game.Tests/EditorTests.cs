/*
 * Drives the level editor end to end through Play's typed commands. Each test boots to the main
 * menu with a fresh save folder, opens the editor, picks tools by key and clicks or drags grid
 * cells. It then checks the edited level's data, the printed screen or the .level files on disk.
 * Paint turns a cell into pointer fractions of a 16 by 16 grid, and Tool selects a tool and paints
 * cells. Edited and Has read the level held by the open editor screen, so they only work after
 * OpenEditor.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The level editor: tools on the grid with the pointer and their keys, name and pars,
    /// new, clone, delete, save, the level list and test-play.</summary>
    public class EditorTests
    {
        /// <summary>
        /// ToMainMenu deletes and rewrites the save folder, so each test starts with no saved
        /// levels.
        /// </summary>
        private static void OpenEditor()
        {
            Play.ToMainMenu();
            Play.Open("LevelEditor", "LevelEditor");
        }

        /// <summary>Clicks a grid cell (row 0 at the top) with the pointer.</summary>
        private static void Paint(int x, int y)
        {
            // Aims at cell centres, with y flipped because the pointer counts from the bottom:
            // cell (2, 5) gives 2.5/16 = 0.15625 and 1 - 5.5/16 = 0.65625. The invariant culture
            // keeps a '.' decimal point whatever the machine's locale.
            string fx = ((x + 0.5f) / 16f).ToString(CultureInfo.InvariantCulture);
            string fy = (1f - (y + 0.5f) / 16f).ToString(CultureInfo.InvariantCulture);
            Play.Run("pointer LevelEditor " + fx + " " + fy, "pointer down", "pointer up");
        }

        /// <summary>
        /// With no cells it only selects the tool, as the drag steps below need.
        /// </summary>
        private static void Tool(string key, params (int x, int y)[] cells)
        {
            Play.Run("press " + key);
            foreach (var (x, y) in cells)
            {
                Paint(x, y);
            }
        }

        /// <summary>
        /// Throws when no editor screen is open, since FindObjectOfType then gives null.
        /// </summary>
        private static RuntimeLevel Edited { get { return UnityEngine.Object.FindObjectOfType<LevelEditorMenuScreen>().RuntimeLevel; } }

        private static bool Has(int x, int y, LevelObjectData.Type type)
        {
            return Edited.LevelData.HasLevelObject(x, y, type);
        }

        [Fact]
        public void EveryToolPlacesItsObjectAndClearRemovesThem()
        {
            OpenEditor();
            // Enumerable.Range(2, 9) is x = 2 to 10, giving two ground rows at y = 5 and y = 7.
            Tool("Alpha3", Enumerable.Range(2, 9).Select(x => (x, 5)).Concat(Enumerable.Range(2, 9).Select(x => (x, 7))).ToArray());
            Assert.Contains("\"Ground [3]\"", Play.Screen());
            Tool("Alpha4", (2, 5));
            Tool("Alpha8", (4, 5), (4, 7));
            Tool("Alpha5", (6, 5), (6, 7));
            Tool("Alpha9");
            // Drags from cell (4, 5) to (4, 7): 0.28125 * 16 = 4.5, and the y values map to rows
            // 5.5 and 7.5. These are the two crates the asserts below expect to share one chord.
            Play.Run("pointer LevelEditor 0.28125 0.65625", "pointer down", "pointer LevelEditor 0.28125 0.53125", "wait 0.1", "pointer up");
            Tool("Alpha0", (9, 7));
            Tool("Alpha6");
            // Drags along row 7 over cells 6, 7 and 8, which the asserts read as the target at (6,
            // 7) extended to x = 8.
            Play.Run("pointer LevelEditor 0.40625 0.53125", "pointer down", "pointer LevelEditor 0.46875 0.53125", "wait 0.1", "pointer LevelEditor 0.53125 0.53125", "wait 0.1", "pointer up");
            Tool("Q", (8, 5));
            Tool("W", (8, 4));
            Tool("E", (9, 5));
            Assert.True(Has(2, 5, LevelObjectData.Type.Player));
            Assert.True(Has(4, 7, LevelObjectData.Type.Crate));
            Assert.True(Has(6, 5, LevelObjectData.Type.Target));
            Assert.Same(Edited.LevelData.GetChord(4, 5), Edited.LevelData.GetChord(4, 7));
            Assert.NotNull(Edited.LevelData.GetChord(4, 5));
            Assert.True(Has(9, 7, LevelObjectData.Type.BeatTarget));
            var extended = (TargetLevelObjectData)Edited.LevelData.GetLevelObject(6, 7, LevelObjectData.Type.Target);
            Assert.True(extended.IsExtended);
            Assert.Equal(8, extended.ExtendedEndX);
            var pivot = (PivotLevelObjectData)Edited.LevelData.GetLevelObject(8, 5, LevelObjectData.Type.Pivot);
            Assert.Single(pivot.BeatIds);
            Assert.Single(pivot.ArmIds);
            // Looks for the beat in the play-time level first, then among the editor's runtime
            // objects.
            Assert.NotNull(Play.At<BeatLevelObject>(8, 4) ?? Edited.GetObjects(8, 4).OfType<BeatLevelObject>().FirstOrDefault());
            Assert.True(Edited.LevelData.IsDirty);

            // Clearing the pivot also removes its beat, and clearing one of the two chorded crates
            // leaves (4, 5) with no chord.
            Tool("Alpha1", (8, 5), (4, 7));
            Assert.False(Has(8, 5, LevelObjectData.Type.Pivot));
            Assert.False(Has(8, 4, LevelObjectData.Type.Beat));
            Assert.False(Has(4, 7, LevelObjectData.Type.Crate));
            Assert.Null(Edited.LevelData.GetChord(4, 5));
        }

        [Fact]
        public void ANamedLevelWithParsIsSavedListedClonedAndDeleted()
        {
            OpenEditor();
            Play.Run("type LevelName Mine", "type ParMoves 3", "type ParLoops 2");
            Tool("Alpha3", (2, 5), (3, 5), (4, 5), (5, 5));
            Tool("Alpha4", (2, 5));
            Tool("Alpha8", (3, 5));
            Tool("Alpha5", (4, 5));
            // Waits six seconds of game time with no input; afterwards exactly one .level file
            // must be in the save folder.
            Play.Run("wait 6");
            string[] files = Directory.GetFiles(Play.SaveFolder, "*.level");
            LevelData saved = LevelData.Load(Assert.Single(files));
            Assert.Equal("Mine", saved.Name);
            Assert.Equal(3, saved.ParMoves);
            Assert.Equal(2, saved.ParSequencerLoops);
            Assert.True(saved.HasLevelObject(3, 5, LevelObjectData.Type.Crate));
            Assert.Contains("\"Mine\"", Play.Screen());

            Play.Run("click Clone", "wait 0.5");
            Assert.Contains("LevelName=\"Mine 1\"", Play.Screen());
            Assert.Contains("\"Mine\" \"Mine 1\" [New]", Play.Screen());
            Assert.Equal(2, Directory.GetFiles(Play.SaveFolder, "*.level").Length);
            Play.Run("click Delete", "wait 1");
            Assert.Contains("Popup: \"Delete this level?\" [Yes] [No]", Play.Screen());
            Play.Run("click Yes", "wait 1");
            // Confirming the delete brings the folder back to the single file of the original
            // level.
            Assert.Equal(files, Directory.GetFiles(Play.SaveFolder, "*.level"));

            Play.Run("click Mine", "wait 0.5");
            Assert.Contains("LevelName=\"Mine\" ParMoves=\"3\" ParLoops=\"2\"", Play.Screen());
            Play.Run("click New", "wait 0.5");
            Assert.Equal(2, Directory.GetFiles(Play.SaveFolder, "*.level").Length);
            Assert.Contains("LevelName=\"New Level 1\"", Play.Screen());
        }

        [Fact]
        public void PlayTestsTheLevelAndComesBackToTheEditor()
        {
            OpenEditor();
            Play.Run("type LevelName Quick");
            Tool("Alpha3", (2, 5), (3, 5), (4, 5), (5, 5));
            Tool("Alpha4", (2, 5));
            Tool("Alpha8", (3, 5));
            Tool("Alpha5", (4, 5));
            Play.Run("click Play");
            // Waits for the test-play game rather than the editor by checking IsUserLevel.
            Play.Until(() => LevelController.Instance.HasGameStarted && LevelController.Instance.LevelData.IsUserLevel);
            Assert.Contains("Level \"Quick\"", Play.Screen());
            // The player at (2, 5) pushes the crate at (3, 5) onto the target at (4, 5), which
            // ends the game.
            Play.Run("press right", "wait 0.3");
            Assert.True(LevelController.Instance.GameIsOver);
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            Play.Until(() => Play.Screen().Contains("Menu LevelEditor:") && !MenuManager.Instance.IsAnimating);
            Assert.Contains("LevelName=\"Quick\"", Play.Screen());
            // Completing a user level in test-play leaves the saved stars at the 0 that ToMainMenu
            // wrote.
            Assert.Equal(0, SaveController.Instance.GetInt(SaveController.Keys.TotalStars));
        }
    }
}
