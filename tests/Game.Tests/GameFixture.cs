using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the start program does, in a save folder of its own, and drives it with
    /// the start program's typed commands.
    /// </summary>
    public static class Play
    {
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetNativeEnvironment(string name, string value, int overwrite);

        /// <summary>The shell32 stand-in reads SAVED_GAMES_ROOT from the native environment.</summary>
        [ModuleInitializer]
        internal static void UseTestSaveFolder()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Root);
            SetNativeEnvironment("SAVED_GAMES_ROOT", Path.Combine(Root, "save"), 1);
        }

        /// <summary>Everything the tests write, cleared when they start.</summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests");

        /// <summary>The folder the game saves in (Settings.json and .level files).</summary>
        public static string SaveFolder { get { return SaveController.GetSavePath(); } }

        /// <summary>Starts with an empty save folder.</summary>
        public static void Start(GameStateManager.GameState state = GameStateManager.GameState.Boot, string level = null, bool clearSaves = true)
        {
            if (clearSaves && Directory.Exists(SaveFolder))
            {
                Directory.Delete(SaveFolder, true);
            }
            // As on a new start of the program, the game's static flags begin unset.
            typeof(LevelEditorMenuScreen).GetProperty("IsActive").GetSetMethod(true).Invoke(null, new object[] { false });
            typeof(Popup).GetProperty("Visible").GetSetMethod(true).Invoke(null, new object[] { false });
            GameHost.Start(state, level);
        }

        /// <summary>Runs typed commands, one a line; returns what they printed.</summary>
        public static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands)
            {
                GameHost.Execute(command, output);
            }
            return output.ToString();
        }

        public static string Screen() { return Run("screen"); }

        /// <summary>Runs frames until the condition holds (at most the given game time).</summary>
        public static void Until(Func<bool> condition, float seconds = 30f, string what = "")
        {
            for (int frame = 0; frame < seconds * 60f && !condition(); frame++)
            {
                Engine.Step();
            }
            Assert.True(condition(), "timed out " + what + "\n" + Screen());
        }

        /// <summary>Boots as the start program does, with the first-run onboarding already done and the
        /// given stars saved,
        /// plays the splash (one push) and waits for the main menu.</summary>
        public static void ToMainMenu(int stars = 0)
        {
            if (Directory.Exists(SaveFolder))
            {
                Directory.Delete(SaveFolder, true);
            }
            Directory.CreateDirectory(SaveFolder);
            File.WriteAllText(Path.Combine(SaveFolder, "Settings.json"),
                "{\"m_flags\":[{\"Name\":\"OnboardingComplete\",\"Value\":\"1\"},{\"Name\":\"TotalStars\",\"Value\":\"" + stars + "\"}]}");
            Start(GameStateManager.GameState.Boot, null, false);
            Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
            Run("press right");
            Until(() => Screen().Contains("Menu MainMenu") && !MenuManager.Instance.IsAnimating);
        }

        /// <summary>Opens a menu screen by clicking the named button and waits for it.</summary>
        public static string Open(string button, string menu)
        {
            Run("click " + button);
            Until(() => Screen().Contains("Menu " + menu + ":") && !MenuManager.Instance.IsAnimating);
            return Screen();
        }

        /// <summary>Starts a level as the start program does and waits out the splash and countdown.</summary>
        public static void Level(string level)
        {
            Start(GameStateManager.GameState.InGame, level);
            Until(() => LevelController.Instance != null && LevelController.Instance.HasGameStarted);
        }

        public static Vector2I PlayerCell { get { return PlayerController.Instance.GetPlayer(0).Position; } }

        public static T At<T>(int x, int y) where T : LevelObject
        {
            return LevelController.Instance.RuntimeLevel.GetObjects(x, y).OfType<T>().FirstOrDefault();
        }

        /// <summary>A user level from a map ('.' ground, P player, C crate, c a crate in one chord with
        /// the other c crates, T target, O pivot, b its beat, a its arm), saved as a .level file.</summary>
        public static string UserLevel(string name, params string[] map)
        {
            var level = ScriptableObject.CreateInstance<LevelData>();
            level.Name = name;
            level.ParMoves = 10;
            level.ParSequencerLoops = 4;
            PivotLevelObjectData pivot = null;
            LevelData.Chord chord = null;
            for (int y = 0; y < map.Length; y++)
            {
                for (int x = 0; x < map[y].Length; x++)
                {
                    char c = map[y][x];
                    if (c != ' ')
                    {
                        level.AddLevelObject(x, y, new LevelObjectData { ObjectType = LevelObjectData.Type.Ground });
                    }
                    if (c == 'P')
                    {
                        level.AddLevelObject(x, y, new LevelObjectData { ObjectType = LevelObjectData.Type.Player });
                    }
                    if (c == 'C' || c == 'c')
                    {
                        var crate = new CrateLevelObjectData { ObjectType = LevelObjectData.Type.Crate };
                        level.AddLevelObject(x, y, crate);
                        if (c == 'c')
                        {
                            (chord ??= level.MakeChord()).Ids.Add(crate.Id);
                        }
                    }
                    if (c == 'T')
                    {
                        level.AddLevelObject(x, y, new TargetLevelObjectData { ObjectType = LevelObjectData.Type.Target });
                    }
                    if (c == 'B')
                    {
                        level.AddLevelObject(x, y, new BeatTargetLevelObjectData());
                    }
                    if (c == 'O')
                    {
                        level.AddLevelObject(x, y, pivot = new PivotLevelObjectData { ObjectType = LevelObjectData.Type.Pivot });
                    }
                }
            }
            for (int y = 0; y < map.Length; y++)
            {
                for (int x = 0; x < map[y].Length; x++)
                {
                    if (map[y][x] == 'b' || map[y][x] == 'a')
                    {
                        level.AddLevelObject(x, y, map[y][x] == 'b' ? (LevelObjectData)pivot.AddBeat() : pivot.AddArm());
                    }
                }
            }
            level.Save();
            string path = Path.Combine(Root, name + LevelData.FileExtension);
            File.Move(Path.Combine(SaveFolder, level.Filename), path, true);
            return path;
        }
    }
}
