/*
 * Plays built-in levels and small user levels defined from text rows through the Play helper. It
 * checks cells, objects and flags after the moves. The tests cover booting, which creates the
 * managers listed, plus crate and beat pushes, chorded crates moving together, pivots turning, an
 * extended target being dragged and filled, a stuck crate prompting undo, and completion leading
 * back to the menu.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Playing a level from the start program: start, moves, pushes, pivots, completion.</summary>
    public class PlayTests
    {
        [Fact]
        public void BootMakesItsSystemsAndStartsTheLevel()
        {
            // Play.Level is expected to have booted every system checked below before the level
            // runs.
            Play.Level("Starter1");
            Assert.NotNull(EventManager.Instance);
            Assert.NotNull(Singleton<CoroutineManager>.Instance);
            Assert.NotNull(BatchRenderer.Instance);
            Assert.NotNull(MenuManager.Instance);
            Assert.NotNull(AnalyticsManager.Instance);
            Assert.NotNull(SaveController.Instance);
            Assert.NotNull(PackManager.Instance);
            Assert.NotNull(Sequencer.Instance);
            Assert.NotNull(SoundPlayer.Instance);
            Assert.NotNull(NotePlayer.Instance);
            Assert.NotNull(GameStateManager.Instance);
            Assert.NotNull(FxManager.Instance);
            Assert.NotNull(PlayerController.Instance);
            Assert.NotNull(Singleton<SampleSet>.Instance);
            Assert.NotNull(HudManager.Instance);
            string screen = Play.Screen();
            Assert.Contains("Level \"Starter 1\"", screen);
            // Row 7 of the screen's map shows Starter1's layout: player, gap, crate, gap, target.
            Assert.Contains("  7 P.C.T", screen);
            // Run returns the screen text when given the screen command; one second in, the
            // countdown is gone.
            Assert.DoesNotContain("countdown", Play.Run("wait 1", "screen"));
        }

        [Fact]
        public void PushingTheCrateOntoTheTargetCompletesTheLevelAndReturnsToTheMenu()
        {
            Play.Level("Starter1");
            // The player starts at (4, 7). The first right steps to (5, 7), and the next two push
            // the crate from (6, 7) to (8, 7), onto the target.
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right", "wait 0.3");
            Assert.True(LevelController.Instance.GameIsOver);
            Assert.NotNull(Play.At<CrateLevelObject>(8, 7));
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("press space");
            Play.Until(() => Play.Screen().Contains("Menu MainMenu"));
            Assert.False(GameStateManager.Instance.InGame);
        }

        [Fact]
        public void MovingIntoTheEdgeOfTheGroundFailsAndCountsNoMove()
        {
            // A one-row user level with the player at (0, 0). The helper's level shows a move par
            // of 10.
            Play.Level(Play.UserLevel("Edge", "P.CT"));
            // Left and up both lead off the ground, so the player stays put and no move is
            // counted.
            Play.Run("press left", "wait 0.3", "press up", "wait 0.3");
            Assert.Equal(new Vector2I(0, 0), Play.PlayerCell);
            Assert.Contains("moves 0/10", Play.Screen());
            Play.Run("press right", "wait 0.3");
            Assert.Equal(new Vector2I(1, 0), Play.PlayerCell);
            Assert.Contains("moves 1/10", Play.Screen());
        }

        [Fact]
        public void AMoveMadeDuringTheFailedMoveEndsIt()
        {
            Play.Level(Play.UserLevel("EdgeQuick", "P.CT"));
            // The right key comes 0.1 seconds into the failed left move and must cut that move
            // short.
            Play.Run("press left", "wait 0.1", "press right", "wait 0.3");
            Assert.Equal(new Vector2I(1, 0), Play.PlayerCell);
            Assert.False(PlayerController.Instance.GetPlayer(0).PlayingFailedMove);
        }

        [Fact]
        public void ChordedCratesArePushedTogether()
        {
            Play.Level("Chords");
            // One push moves both chorded crates, on rows 4 and 6, to column 6.
            Play.Run("press right", "wait 0.3");
            Assert.NotNull(Play.At<CrateLevelObject>(6, 4));
            Assert.NotNull(Play.At<CrateLevelObject>(6, 6));
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3");
            Assert.True(LevelController.Instance.GameIsOver);
        }

        [Fact]
        public void PushingABeatTurnsThePivotWithItsArm()
        {
            Play.Level("Pivots");
            // One push turns the pivot: the beat ends on (7, 5), the arm on (5, 5) and the player
            // on (6, 4), and the level is complete.
            Play.Run("press right", "wait 0.5");
            Assert.NotNull(Play.At<BeatLevelObject>(7, 5));
            Assert.NotNull(Play.At<ArmLevelObject>(5, 5));
            Assert.Equal(new Vector2I(6, 4), Play.PlayerCell);
            Assert.True(LevelController.Instance.GameIsOver);
        }

        [Fact]
        public void ABeatPushedOntoABeatTargetTakesTheOnTargetScale()
        {
            // Columns are x and rows are y from the top, so the player is at (1, 1) with the beat
            // 'b' to its right at (2, 1).
            Play.Level(Play.UserLevel("BeatOnTarget",
                ".....",
                ".Pb..",
                "..OB.",
                "....T"));
            var beat = Play.At<BeatLevelObject>(2, 1);
            Assert.Equal(Vector3.one, beat.Sprite.transform.localScale);
            Play.Run("press right", "wait 0.5");
            // Pushed right, the beat ends on (3, 2), the cell of the 'B' in the third row, and
            // takes the on-target scale.
            Assert.Equal(new Vector2I(3, 2), beat.Position);
            Assert.Equal(Vector3.one * LevelController.Instance.OnTargetScale, beat.Sprite.transform.localScale);
        }

        [Fact]
        public void TheExtendedTargetIsDraggedToItsEndThenFilled()
        {
            Play.Level("Extended");
            var target = Play.At<TargetLevelObject>(6, 4);
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right", "wait 0.3");
            // Three pushes are not enough; the fourth brings the extension into place.
            Assert.False(target.IsExtendedInPosition);
            Play.Run("press right", "wait 0.3");
            Assert.True(target.IsExtendedInPosition);
            // These moves go round the dragged target to fill it.
            foreach (string key in new[] { "down", "down", "down", "left", "left", "left", "up", "up" })
            {
                Play.Run("press " + key, "wait 0.3");
            }
            Assert.True(target.IsComplete);
            Assert.True(LevelController.Instance.GameIsOver);
        }

        [Fact]
        public void ACrateInACornerIsStuckAndTheHudPromptsUndo()
        {
            Play.Level(Play.UserLevel("Corner", "PC.", "..T"));
            Play.Run("press right", "wait 0.3");
            // Pushed from (1, 0) to (2, 0), the crate sits in the top-right corner of the two-row
            // map and is in its fail state.
            Assert.True(Play.At<CrateLevelObject>(2, 0).IsInFailState);
            Assert.Contains("(stuck)", Play.Screen());
            // Includes inactive children so the Undo animator is found whether or not it is shown.
            Assert.True(HudManager.Instance.GetComponentsInChildren<ButtonAnimator>(true).First(a => a.name == "Undo").enabled);
        }

        [Fact]
        public void AnEventResponderSwitchedOffAndOnStillResponds()
        {
            Play.Level("Starter1");
            // Switching the OnGameOver responder off and on must not lose its reaction: after
            // completion the Undo button is still expected to go.
            GameObject responder = HudManager.Instance.transform.Find("OnGameOver").gameObject;
            responder.SetActive(false);
            responder.SetActive(true);
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right");
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            Play.Run("wait 1");
            Assert.DoesNotContain("[Undo]", Play.Screen());
        }
    }
}
