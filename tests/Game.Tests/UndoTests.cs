/*
 * Checks undo through the Play helper: a single press rewinds one move, holding rewinds move after
 * move, and the state that moves changed is put back. It also checks that the HUD undo button is
 * enabled only while there is history to undo, and that the HUD buttons answer pointer input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Holding Undo rewinds the moves one by one; the HUD undo button follows the history.</summary>
    public class UndoTests
    {
        /// <summary>
        /// Reads the raycastTarget of the HUD Text named "Undo" as its enabled state; the true
        /// argument also searches inactive children.
        /// </summary>
        private static bool UndoButtonEnabled
        {
            get { return HudManager.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "Undo").raycastTarget; }
        }

        [Fact]
        public void HoldingUndoRewindsEachMoveWithTheExtendedTarget()
        {
            Play.Level("Extended");
            var target = Play.At<TargetLevelObject>(6, 4);
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right", "wait 0.3");
            // After three moves to the right the target reports an extension of 8 of 9.
            Assert.Contains("extended to x=8 of 9", Play.Screen());
            // A single press undoes only the last move: the player is back at (7,4), the count is
            // 2 and the extension is 7.
            Play.Run("press z", "wait 1");
            Assert.Equal(new Vector2I(7, 4), Play.PlayerCell);
            Assert.Contains("moves 2/12", Play.Screen());
            Assert.Contains("extended to x=7 of 9", Play.Screen());
            // Holding for three seconds rewinds the two remaining moves, and releasing turns
            // reverse play off again.
            Play.Run("hold z", "wait 3", "release z", "wait 0.5");
            Assert.Equal(new Vector2I(5, 4), Play.PlayerCell);
            Assert.Contains("moves 0/12", Play.Screen());
            Assert.Contains("extended to x=6 of 9", Play.Screen());
            Assert.False(Sequencer.Instance.Reverse);
        }

        [Fact]
        public void UndoPutsBackAPushedCrateAndATurnedPivot()
        {
            Play.Level(Play.UserLevel("Turns",
                ".P...",
                ".C.b.",
                "...O.",
                "...a.",
                "....."));
            // Down, right, right: the three moves push the crate and swing the pivot, which the
            // next asserts check.
            Play.Run("press down", "wait 0.4", "press right", "wait 0.4", "press right", "wait 0.5");
            Assert.NotNull(Play.At<CrateLevelObject>(1, 2));
            Assert.NotNull(Play.At<BeatLevelObject>(4, 2));
            Assert.NotNull(Play.At<ArmLevelObject>(2, 2));
            // Four seconds of holding undoes all three moves, which puts the crate, the pivot and
            // the arm back with the player.
            Play.Run("hold z", "wait 4", "release z", "wait 0.5");
            Assert.Equal(new Vector2I(1, 0), Play.PlayerCell);
            Assert.NotNull(Play.At<CrateLevelObject>(1, 1));
            Assert.NotNull(Play.At<BeatLevelObject>(3, 1));
            Assert.NotNull(Play.At<ArmLevelObject>(3, 3));
            Assert.Contains("moves 0/10", Play.Screen());
        }

        [Fact]
        public void UndoWithNothingToUndoIsRefusedAndTheButtonFollowsTheHistory()
        {
            Play.Level("Starter3");
            // A freshly loaded level has no history, so the button starts disabled.
            Assert.False(UndoButtonEnabled);
            Play.Run("press z", "wait 0.5");
            // With nothing to undo, the player stays at (4,6) and reverse play never starts.
            Assert.Equal(new Vector2I(4, 6), Play.PlayerCell);
            Assert.False(Sequencer.Instance.Reverse);
            Play.Run("press down", "wait 0.3");
            Assert.True(UndoButtonEnabled);
            Play.Run("press z", "wait 1");
            Assert.Equal(new Vector2I(4, 6), Play.PlayerCell);
            // Undoing the only move empties the history, so the button turns off again.
            Assert.False(UndoButtonEnabled);
        }

        [Fact]
        public void TheHudButtonsAreShownInALevelAndUndoAndPauseWithThePointer()
        {
            Play.Level("Starter3");
            Play.Run("wait 1");
            Assert.Contains("[Undo] [Restart] [Pause]", Play.Screen());
            // Two moves, right then left, bring the player back to the start; the pointer undo
            // then reverts only the left move, leaving (5,6) and 1 of 6.
            Play.Run("press right", "wait 0.3", "press left", "wait 0.3");
            Play.Run("pointer Undo", "pointer down", "wait 0.2", "pointer up", "wait 1");
            Assert.Equal(new Vector2I(5, 6), Play.PlayerCell);
            Assert.Contains("moves 1/6", Play.Screen());
            Play.Run("click Pause", "wait 1");
            Assert.True(LevelController.Instance.Paused);
        }
    }
}
