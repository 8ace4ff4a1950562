using System;
using System.IO;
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
            SetNativeEnvironment("SAVED_GAMES_ROOT", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId), 1);
        }

        /// <summary>The folder the game saves in (Settings.json and .level files).</summary>
        public static string SaveFolder { get { return SaveController.GetSavePath(); } }

        /// <summary>Starts with an empty save folder.</summary>
        public static void Start(GameStateManager.GameState state = GameStateManager.GameState.Boot, string level = null, bool clearSaves = true)
        {
            if (clearSaves && Directory.Exists(SaveFolder))
            {
                Directory.Delete(SaveFolder, true);
            }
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
    }
}
