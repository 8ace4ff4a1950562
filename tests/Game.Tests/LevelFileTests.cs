/*
 * Builds a user level in memory with ground, a player, two chorded crates, an extended target and
 * a pivot with one beat. It saves the level, reads it back from the save folder by its file name,
 * and checks that the name, pars, guid, placed objects, target extension, pivot–beat link and
 * chord all come back unchanged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The level editor's save format: a user level as `guid.level` in the save folder.</summary>
    public class LevelFileTests
    {
        /// <summary>
        /// Creates a T tagged with the given type and places it on cell (x, y). It returns the
        /// object so the caller can set type-specific fields or link it, as the chord and the
        /// pivot's beat need.
        /// </summary>
        private static T Add<T>(LevelData level, int x, int y, LevelObjectData.Type type) where T : LevelObjectData, new()
        {
            var data = new T { ObjectType = type };
            level.AddLevelObject(x, y, data);
            return data;
        }

        [Fact]
        public void UserLevelSavedAndLoadedKeepsObjectsChordsNameAndPars()
        {
            Engine.Reset();
            var level = ScriptableObject.CreateInstance<LevelData>();
            level.Name = "Two crates";
            level.ParMoves = 12;
            level.ParSequencerLoops = 3;
            // Lays a row of ground from x = 1 to 6 on y = 2, so the player, both crates and the
            // target's extension up to x = 6 all stand on ground.
            for (int x = 1; x <= 6; x++)
            {
                Add<LevelObjectData>(level, x, 2, LevelObjectData.Type.Ground);
            }
            Add<LevelObjectData>(level, 1, 2, LevelObjectData.Type.Player);
            var crateA = Add<CrateLevelObjectData>(level, 2, 2, LevelObjectData.Type.Crate);
            var crateB = Add<CrateLevelObjectData>(level, 3, 2, LevelObjectData.Type.Crate);
            // Links the two crates. After loading, both crate cells must return the same chord,
            // holding A and then B.
            level.MakeChord(crateA, crateB);
            var target = Add<TargetLevelObjectData>(level, 4, 2, LevelObjectData.Type.Target);
            // The target starts at x = 4 and its extension reaches x = 6.
            target.IsExtended = true;
            target.ExtendedEndX = 6;
            var pivot = Add<PivotLevelObjectData>(level, 5, 5, LevelObjectData.Type.Pivot);
            // The beat comes from the pivot, which records its id, but it is placed on its own
            // cell (5, 4), one row above the pivot at (5, 5).
            BeatLevelObjectData beat = pivot.AddBeat();
            level.AddLevelObject(5, 4, beat);

            level.Save();
            // Reads back the file the save wrote, found by combining the save folder with the
            // level's file name.
            LevelData loaded = LevelData.Load(Path.Combine(Play.SaveFolder, level.Filename));

            Assert.Equal("Two crates", loaded.Name);
            Assert.Equal(12, loaded.ParMoves);
            Assert.Equal(3, loaded.ParSequencerLoops);
            Assert.Equal(level.Guid, loaded.Guid);
            Assert.True(loaded.IsUserLevel);
            Assert.True(loaded.HasLevelObject(1, 2, LevelObjectData.Type.Player));
            Assert.True(loaded.HasLevelObject(6, 2, LevelObjectData.Type.Ground));
            var loadedTarget = (TargetLevelObjectData)loaded.GetLevelObject(4, 2, LevelObjectData.Type.Target);
            Assert.True(loadedTarget.IsExtended);
            Assert.Equal(6, loadedTarget.ExtendedEndX);
            var loadedPivot = (PivotLevelObjectData)loaded.GetLevelObject(5, 5, LevelObjectData.Type.Pivot);
            var loadedBeat = (BeatLevelObjectData)loaded.GetLevelObject(5, 4, LevelObjectData.Type.Beat);
            // The link must survive in both directions: the pivot lists exactly the one beat id,
            // and the beat names the pivot as its parent.
            Assert.Equal(new[] { loadedBeat.Id }, loadedPivot.BeatIds);
            Assert.Equal(loadedPivot.Id, loadedBeat.ParentId);
            LevelData.Chord chord = loaded.GetChord(2, 2);
            // The ids are compared against the objects built before saving, so loading must keep
            // both the ids and their order.
            Assert.Equal(new[] { crateA.Id, crateB.Id }, chord.Ids.ToArray());
            Assert.Same(chord, loaded.GetChord(3, 2));
        }
    }
}
