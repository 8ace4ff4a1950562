/*
 * Starts the game inside the engine and turns typed command lines into simulated input. Start must
 * run before Execute. It resets the Engine, stores the initial state and level on Scenes, installs
 * Scenes.Build as the engine's scene builder, loads the first scene and steps once. Execute splits
 * a line into a verb and an argument, then sets key or mouse state through Input or sends UI
 * events. Most verbs end with Engine.Step, so a command's effect has run before the next line is
 * read. Find throws ArgumentException when no object matches, and that exception passes up to the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Does the engine's part: starts the first scene with Boot, runs frames and carries out the
    /// typed commands. The tests start the game the same way.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Printed after an unknown command as help; nothing parses this text.
        /// </summary>
        public const string Commands =
            "press <key> | hold <key> | release <key> | click <object> | select <object> | type <field> <text> | " +
            "pointer <x> <y> | pointer <object> [fx fy] | pointer down | pointer up | wait <seconds> | screen | quit";

        /// <summary>
        /// Resets the engine and loads the first scene: Startup_PC for the Boot state, or the
        /// initial level's own scene for InGame (as Boot's inspector would be set in that scene).
        /// </summary>
        public static void Start(GameStateManager.GameState state = GameStateManager.GameState.Boot, string level = null)
        {
            // The engine is reset before the Scenes fields and the scene builder are set, and all
            // of these happen before any scene loads.
            Engine.Reset();
            LevelData initialLevel = null;
            if (!string.IsNullOrEmpty(level))
            {
                // A name ending in LevelData.FileExtension is loaded as a file path. Any other
                // name is looked up as a resource under "Levels/". Either way, a null result
                // throws just below.
                initialLevel = level.EndsWith(LevelData.FileExtension) ? LevelData.Load(level) : Resources.Load<LevelData>("Levels/" + level);
                if (initialLevel == null)
                {
                    throw new ArgumentException("No level '" + level + "'");
                }
            }
            Scenes.InitialState = state;
            Scenes.InitialLevel = initialLevel;
            Engine.SceneBuilder = Scenes.Build;
            // Only InGame with a level starts in that level's own scene, using the file-name part
            // of its Scene path. Boot, or InGame without a level, starts at Scenes.Startup.
            string firstScene = state == GameStateManager.GameState.InGame && initialLevel != null ? Path.GetFileName(initialLevel.Scene) : Scenes.Startup;
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            // One step after loading, so the first scene's objects are running before the first
            // command.
            Engine.Step();
        }

        /// <summary>Carries out one typed command; what it prints goes to output.</summary>
        public static void Execute(string line, TextWriter output)
        {
            // Empty entries are dropped, so runs of spaces never produce empty words.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with "#" do nothing, which lets a command script hold
            // comments.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            // The argument is the rest of the trimmed line, with its inner spaces kept, so "click
            // Level List" passes "Level List". Substring works because the trimmed line begins
            // with words[0].
            string arg = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            switch (words[0])
            {
                // The key goes down and up in separate frames, so handlers see both transitions.
                case "press":
                    Input.SetKey(Key(arg), true);
                    Engine.Step();
                    Input.SetKey(Key(arg), false);
                    Engine.Step();
                    break;
                // hold and release split a press across commands, so a wait can sit between them.
                case "hold":
                    Input.SetKey(Key(arg), true);
                    Engine.Step();
                    break;
                case "release":
                    Input.SetKey(Key(arg), false);
                    Engine.Step();
                    break;
                case "click":
                    Click(Find(arg));
                    Engine.Step();
                    break;
                case "select":
                    EventSystem.current.SetSelectedGameObject(Find(arg));
                    Engine.Step();
                    break;
                case "type":
                    Type(words);
                    break;
                case "pointer":
                    Pointer(words);
                    Engine.Step();
                    break;
                case "wait":
                    // Seconds are parsed with the invariant culture, so "0.5" reads the same in
                    // every locale, and are handed to Engine.Run.
                    Engine.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    // The description is written without an added newline.
                    output.Write(ScreenText.Describe());
                    break;
                case "quit":
                    // Program's read loop stops once Engine.QuitRequested is set.
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("Unknown command '" + words[0] + "'. Commands: " + Commands);
                    break;
            }
        }

        /// <summary>
        /// Short names map to arrows, Return, Escape and Space, case-insensitively. Any other name
        /// is parsed as a KeyCode member, ignoring case, so "a" gives KeyCode.A. An unknown name
        /// throws from Enum.Parse.
        /// </summary>
        private static KeyCode Key(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "enter": return KeyCode.Return;
                case "esc": return KeyCode.Escape;
                case "space": return KeyCode.Space;
            }
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        /// <summary>An active object by name, or by a path of names ("Parent/Child"), or else a shown
        /// text (such as a level list entry's name).</summary>
        public static GameObject Find(string name)
        {
            // Scans active Transforms and takes the first match, either by exact name or by a path
            // ending in "/" plus the name. "Parent/Child" therefore matches "Canvas/Parent/Child",
            // but "ild" does not match "Child". Only when no object matches does it fall back to a
            // Text whose shown text equals the name.
            GameObject found = UnityEngine.Object.FindObjectsOfType<Transform>()
                .Select(t => t.gameObject)
                .FirstOrDefault(g => g.name == name || PathOf(g.transform).EndsWith("/" + name))
                ?? UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.text == name)?.gameObject;
            if (found == null)
            {
                throw new ArgumentException("No active object named '" + name + "'");
            }
            return found;
        }

        private static string PathOf(Transform t)
        {
            // Builds the full path from the root down, for example "Hud/Fader/Root".
            return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
        }

        /// <summary>A mouse click on the object: pointer down, up and click to the handlers above it.</summary>
        private static void Click(GameObject target)
        {
            // The event carries the current mouse position, not the target's position.
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            // Pointer down goes to the first handler at or above the target. The handler's object
            // is returned, or null if there is none.
            GameObject down = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            GameObject clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            // Pointer up goes to the object that took pointer down, or to the click handler when
            // nothing took it.
            ExecuteEvents.Execute(down ?? clicked, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(clicked, data, ExecuteEvents.pointerClickHandler);
        }

        private static void Type(string[] words)
        {
            // The field name is words[1] alone, so it cannot contain spaces. The object must carry
            // an InputField.
            InputField field = Find(words[1]).GetComponent<InputField>();
            // Activate, set the text and deactivate, with a step after each, so handlers for
            // focus, change and end of edit run in separate frames.
            field.ActivateInputField();
            Engine.Step();
            // The remaining words are joined with single spaces, so runs of spaces in the typed
            // text collapse to one.
            field.text = string.Join(" ", words.Skip(2));
            Engine.Step();
            field.DeactivateInputField();
            Engine.Step();
        }

        private static void Pointer(string[] words)
        {
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            // "pointer down" and "pointer up" only set the state of Mouse0. The position stays as
            // it was.
            if (words[1] == "down" || words[1] == "up")
            {
                Input.SetKey(KeyCode.Mouse0, words[1] == "down");
            }
            else if (float.TryParse(words[1], System.Globalization.NumberStyles.Float, culture, out float x))
            {
                Input.SetMousePosition(new Vector2(x, float.Parse(words[2], culture)));
            }
            else
            {
                // Otherwise the position is a point inside the object's rect, given as fractions
                // fx and fy, which are read only when both are present and default to the centre
                // at 0.5. For a 200x100 rect with a centred pivot, r.x is -100, so fx 0.25 gives
                // local x -50. TransformPoint then converts that to world space, which on these
                // canvases is screen pixels.
                var rect = (RectTransform)Find(words[1]).transform;
                Rect r = rect.rect;
                float fx = words.Length > 3 ? float.Parse(words[2], culture) : 0.5f;
                float fy = words.Length > 3 ? float.Parse(words[3], culture) : 0.5f;
                Input.SetMousePosition(rect.TransformPoint(new Vector3(r.x + r.width * fx, r.y + r.height * fy, 0f)));
            }
        }
    }
}
