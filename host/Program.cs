/*
 * Reads the --state and --level options, starts the game, then runs one command per line from
 * standard input until input ends or a quit is requested. A failing command prints its message
 * after "!" and the session goes on.
 */
using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Start: dotnet run --project host [-- --state Boot|InGame] [--level &lt;built-in name | path.level&gt;] [-sample_set &lt;name&gt;]
    /// then one command a line on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var state = GameStateManager.GameState.Boot;
            string level = null;
            // Stops one short of the end, so each option has a value after it. An option given as
            // the last argument is ignored, and other arguments are skipped.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--state")
                {
                    // The state name is parsed case-insensitively. An unknown name throws before
                    // the game starts.
                    state = (GameStateManager.GameState)Enum.Parse(typeof(GameStateManager.GameState), args[i + 1], true);
                }
                else if (args[i] == "--level")
                {
                    level = args[i + 1];
                }
            }
            GameHost.Start(state, level);
            string line;
            // QuitRequested is checked before each read, so no line is read after a quit.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    GameHost.Execute(line, Console.Out);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("! " + e.Message);
                }
            }
            return 0;
        }
    }
}
