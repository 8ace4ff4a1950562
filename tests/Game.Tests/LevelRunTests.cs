/*
 * Drives running levels through the Play helper's key, click and wait commands, then checks the
 * results on the text screen, on game objects and in the sounds played. Two helpers support this:
 * one reads a private field by reflection, and one gathers the clip names heard over a stretch of
 * frames. One test writes a full sample set of silent WAV files and starts the game host as a
 * separate process. It feeds that process commands on standard input and reads its log from
 * standard output.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Around a running level: restart, pause menu, HUD, the sequencer's notes, camera
    /// shake, sounds, the share button and user sample sets.</summary>
    public class LevelRunTests
    {
        /// <summary>
        /// Reads a non-public instance field by name. A missing name makes GetField return null and
        /// the call throw, and a field of another type fails the cast.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Names of the clips that start playing while the game runs for the given time.</summary>
        private static HashSet<string> SoundsDuring(float seconds)
        {
            var heard = new HashSet<string>();
            // Runs one step per sixtieth of a second, so 3 seconds gives 180 steps and 0.5 seconds
            // gives 30.
            for (int frame = 0; frame < seconds * 60f; frame++)
            {
                Engine.Step();
                // Samples the sources after every step. Sources without a clip are skipped, and
                // the set keeps each name once.
                heard.UnionWith(SoundPlayer.Instance.ActiveSources.Where(s => s.clip != null).Select(s => s.clip.name));
            }
            return heard;
        }

        [Fact]
        public void RestartPutsTheLevelBackWithNoMoves()
        {
            Play.Level("Starter3");
            // Makes one move in Starter3, whose move par is 6.
            Play.Run("press right", "wait 0.3");
            Assert.Contains("moves 1/6", Play.Screen());
            Play.Run("press r");
            // The restart is waited for rather than checked at once. Afterwards the player and the
            // crate must be back on their starting cells.
            Play.Until(() => Play.Screen().Contains("moves 0/6"));
            Assert.Equal(new Vector2I(4, 6), Play.PlayerCell);
            Assert.NotNull(Play.At<CrateLevelObject>(5, 6));
        }

        [Fact]
        public void ThePauseMenuResumesAndExitsToTheMenus()
        {
            Play.Level("Starter1");
            Play.Run("press m", "wait 1");
            Assert.True(LevelController.Instance.Paused);
            Assert.Contains("Menu PauseMenu: [Resume] [Restart] [Exit]", Play.Screen());
            // Starter1's player starts at (4, 7), since three rights leave its crate on (8, 7). So
            // this expects the right key to be ignored while paused.
            Play.Run("press right", "wait 0.3");
            Assert.Equal(new Vector2I(4, 7), Play.PlayerCell);
            Play.Run("click Resume", "wait 1");
            Assert.False(LevelController.Instance.Paused);
            Assert.DoesNotContain("PauseMenu", Play.Screen());
            // Opening the pause menu again and choosing Exit leaves the level for the main menu.
            Play.Run("press m", "wait 1", "click Exit");
            Play.Until(() => Play.Screen().Contains("Menu MainMenu"));
        }

        [Fact]
        public void TheHudShowsWhatIsLeftOfTheParsAndTheTargets()
        {
            Play.Level("Starter3");
            // All bars start full. After one move against the par of 6, the moves bar shows 5/6,
            // displayed as 83%.
            Assert.Contains("HUD: Completion 100%, Moves 100%, Loops 100%", Play.Screen());
            Play.Run("press right", "wait 0.3");
            Assert.Contains("Completion 50%, Moves 83%", Play.Screen());
            // After the first of 3 par loops the loops bar shows 2/3, rounded to 67%. The wait is
            // capped at 4 seconds.
            Play.Until(() => Play.Screen().Contains("loops 1/3"), 4f);
            Assert.Contains("Loops 67%", Play.Screen());
        }

        [Fact]
        public void EachStepPlaysTheNotesOfItsColumn()
        {
            Play.Level("Starter1");
            HashSet<string> heard = SoundsDuring(3f);
            // In Starter1 the crate and the target both stand on row 7, and the expected clip
            // indices match that 7. No clip with index 6 may play.
            Assert.Contains("crateNotes7", heard);
            Assert.Contains("targetNotes7", heard);
            Assert.DoesNotContain("crateNotes6", heard);
        }

        [Fact]
        public void TheCountdownShakesTheCameraAndPutsItBack()
        {
            Play.Start(GameStateManager.GameState.InGame, "Starter1");
            Play.Until(() => HudManager.Instance != null);
            Transform camera = Camera.main.transform;
            Vector3 rest = camera.position;
            bool shook = false;
            // Polls until the countdown ends, noting any frame where the camera was off its
            // resting position. The |= keeps a shake once it has been seen.
            Play.Until(() =>
            {
                shook |= camera.position != rest;
                return LevelController.Instance.HasGameStarted;
            });
            Play.Run("wait 1");
            Assert.True(shook);
            // One second after the start, the camera must be exactly back where it rested.
            Assert.Equal(rest, camera.position);
        }

        [Fact]
        public void CompletingPlaysTheSuccessSoundAndShareRecordsTwoLoops()
        {
            Play.Level("Starter1");
            Play.Run("press right", "wait 0.3", "press right", "wait 0.3", "press right");
            // Three rights complete Starter1, and the success clip must start within 0.5 seconds
            // of the last key.
            Assert.Contains("success", SoundsDuring(0.5f));
            Play.Until(() => Play.Screen().Contains("LEVEL COMPLETE"));
            var share = Object.FindObjectOfType<ShareController>();
            Play.Run("click Share");
            // Clicking Share removes the Share button straight away.
            Assert.Null(Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.name == "Share"));
            // The private recording flag must turn on within 4 seconds and off again within 8.
            Play.Until(() => Field<bool>(share, "m_recording"), 4f);
            Play.Until(() => !Field<bool>(share, "m_recording"), 8f);
        }

        /// <summary>
        /// Writes a standard 44-byte PCM WAV header for 16-bit mono at 44100 Hz, followed by 4410
        /// zero samples, which is a tenth of a second of silence.
        /// </summary>
        private static void WriteWav(string path)
        {
            using var writer = new BinaryWriter(File.Create(path));
            int samples = 4410;
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size is the 36 header bytes after this field plus the 8820 data bytes.
            writer.Write(36 + samples * 2);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(44100);
            // The byte rate is 88200, which is 44100 samples a second times 2 bytes. Block align 2
            // and 16 bits per sample follow.
            writer.Write(44100 * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
        }

        [Fact]
        public void ASampleSetNamedOnTheCommandLineReplacesTheNotes()
        {
            string folder = Path.Combine(Play.Root, "samples");
            string set = Path.Combine(folder, "SampleSets", "Mine");
            Directory.CreateDirectory(set);
            // Names n0.wav to n15.wav for sixteen notes; hit.wav is added below as the goal sound.
            var notes = Enumerable.Range(0, 16).Select(i => "n" + i + ".wav").ToArray();
            foreach (string note in notes.Append("hit.wav"))
            {
                WriteWav(Path.Combine(set, note));
            }
            // The config names all sixteen notes and the goal sound but only one drum sound. The
            // host is expected to report that as too few.
            File.WriteAllText(Path.Combine(set, "samplesetconfig.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new { NoteSounds = notes, BeatGoalSound = "hit.wav", DrumSounds = new[] { "n0.wav" } }));
            // The game runs as its own process from the host assembly, with the sample set, start
            // state and level passed as arguments. The working directory is the samples folder,
            // and the log names the set by the relative path SampleSets/Mine.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Host.GameHost).Assembly.Location + "\" -sample_set Mine --state InGame --level Starter1")
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            // Keeps this run's saves in a folder of their own under samples.
            start.Environment["SAVED_GAMES_ROOT"] = Path.Combine(folder, "save");
            using Process host = Process.Start(start);
            // All commands are written before the output is read. ReadToEnd returns only once the
            // host closes its output, so quit must already be queued.
            host.StandardInput.WriteLine("wait 12");
            host.StandardInput.WriteLine("screen");
            host.StandardInput.WriteLine("quit");
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Contains("Overriding NoteSounds from user-defined sample set " + Path.Combine("SampleSets", "Mine"), output);
            Assert.Contains("Overriding BeatGoalSound", output);
            Assert.Contains("Insufficint samples provided for DrumSounds", output);
            Assert.Contains("Level \"Starter 1\"", output);
        }

        [Fact]
        public void TheOnboardingHintsAWrongKeyAndRevealsTheSecondCrateWithInputOff()
        {
            Play.Level("Onboarding1");
            string screen = Play.Screen();
            Assert.Contains("Moves 100% \"Fewer moves earn a star\"", screen);
            Assert.DoesNotContain("Crate (6, 8)", screen);
            Play.Run("press up", "wait 0.4");
            Assert.Contains("Input hint: \"Use the arrow keys: press right\"", Play.Screen());
            Play.Run("press down", "wait 0.4", "press right", "wait 0.4");
            Assert.DoesNotContain("Input hint", Play.Screen());
            Play.Run("press right", "wait 0.4", "press right", "wait 0.2");
            screen = Play.Screen();
            Assert.Contains("Crate (6, 8)", screen);
            Assert.Contains("input off", screen);
            Play.Run("press down", "wait 0.4");
            Assert.Equal(new Vector2I(7, 6), Play.PlayerCell);
            Play.Run("wait 1.5", "press down", "wait 0.4");
            Assert.Equal(new Vector2I(7, 7), Play.PlayerCell);
        }
    }
}
