using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What is on screen, as text: the menus shown with their texts and buttons, the HUD values,
    /// and the level's objects on their grid cells.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>
        /// Sections come in a fixed order: menus, open popups, other root canvases, shown input
        /// hints, HUD, level maps, then the selected UI object.
        /// </summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            foreach (MenuScreen menu in Object.FindObjectsOfType<MenuScreen>())
            {
                text.AppendLine("Menu " + menu.name + ": " + Items(menu.transform));
            }
            foreach (Popup popup in Object.FindObjectsOfType<Popup>().Where(p => p.IsActive))
            {
                text.AppendLine("Popup: " + Items(popup.transform));
            }
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null))
            {
                string items = Items(canvas.transform);
                // Root canvases that hold a menu (even an inactive one) or the HUD are left out,
                // as the menu loop and Hud already describe them.
                if (items.Length > 0 && canvas.GetComponentInChildren<MenuScreen>(true) == null && canvas.GetComponent<HudManager>() == null)
                {
                    text.AppendLine(canvas.name + ": " + items);
                }
            }
            // Input hint panels stay in the hierarchy when hidden, so only those whose first layer
            // is in the "Show" state are listed.
            foreach (Animator panel in Object.FindObjectsOfType<Animator>().Where(a => a.runtimeAnimatorController?.name == "InputHint" && a.GetCurrentAnimatorStateInfo(0).IsName("Show")))
            {
                text.AppendLine("Input hint: " + string.Join(" ", panel.GetComponentsInChildren<Text>().Select(t => "\"" + t.text + "\"")));
            }
            Hud(text);
            Level(text);
            // With no EventSystem, current is null and this reads "none".
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            text.AppendLine("Selected: " + (selected != null ? selected.name : "none"));
            return text.ToString();
        }

        /// <summary>The shown texts, buttons (with their labels), toggles and fields under a UI object.</summary>
        public static string Items(Transform root)
        {
            var items = new List<string>();
            foreach (Transform t in root.GetComponentsInChildren<Transform>())
            {
                // Anything under an enabled CanvasGroup at alpha 0 counts as hidden, even while
                // active. With no CanvasGroup above, All is true and nothing is skipped.
                if (!t.GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.alpha > 0f))
                {
                    continue;
                }
                // Toggle, then InputField, are looked up before any other Selectable on the same
                // object, so their own formats win.
                Selectable selectable = t.GetComponent<Toggle>() ?? t.GetComponent<InputField>() ?? (Selectable)t.GetComponent<Selectable>();
                if (selectable is InputField field)
                {
                    items.Add(field.name + "=\"" + field.text + "\"");
                }
                else if (selectable != null)
                {
                    string label = string.Join(" ", t.GetComponentsInChildren<Text>().Where(x => x.text.Length > 0 && Visible(x)).Select(x => x.text));
                    string name = selectable is Toggle toggle ? (toggle.isOn ? "x " : "  ") + t.name : t.name;
                    // The label is left out when it only repeats the object's name.
                    items.Add("[" + name + (label.Length > 0 && label != t.name ? " \"" + label + "\"" : "") + Marks(t.GetComponent<Level>()) + (selectable.IsInteractable() ? "" : " (off)") + "]");
                }
                else if (t.GetComponent<Text>() is Text label && label.text.Length > 0 && label.GetComponentInParent<Selectable>() == null && Visible(label))
                {
                    // Only texts outside any Selectable reach here, so a button's label is not
                    // listed a second time.
                    items.Add("\"" + label.text + "\"");
                }
            }
            return string.Join(" ", items);
        }

        /// <summary>A level tile's marks: complete, and under par for moves and for loops.</summary>
        private static string Marks(Level level)
        {
            LevelData data = level != null ? level.LevelResource : null;
            if (data == null)
            {
                return "";
            }
            return (data.IsComplete ? " done" : "") + (data.IsUnderParMoves() ? " moves-par" : "") + (data.IsUnderParSequencerLoops() ? " loops-par" : "");
        }

        private static bool Visible(Graphic graphic)
        {
            return graphic.enabled && graphic.color.a > 0f && graphic.GetComponentsInParent<CanvasGroup>().All(g => !g.enabled || g.alpha > 0f);
        }

        private static void Hud(StringBuilder text)
        {
            HudManager hud = HudManager.Instance;
            // The HUD is skipped when its own group or its fader's group is fully transparent. It
            // expects both a CanvasGroup and a UIFader child.
            if (hud == null || hud.GetComponent<CanvasGroup>().alpha <= 0f || hud.GetComponentInChildren<UIFader>().CanvasGroup.alpha <= 0f)
            {
                return;
            }
            var parts = new List<string>();
            foreach (ProgressBar bar in hud.GetComponentsInChildren<ProgressBar>())
            {
                // Example: a fill of 0.456 prints as 46%.
                parts.Add(bar.ProgressType + " " + (bar.Hidden ? "hidden" : Mathf.RoundToInt(Fill(bar) * 100f) + "%")
                    + string.Concat(bar.GetComponentsInChildren<HintReparenter>().Select(h => " \"" + h.GetComponent<Text>().text + "\"")));
            }
            LevelController level = LevelController.Instance;
            if (level != null && level.LevelData != null)
            {
                parts.Add("moves " + Field<int>(level, "m_numMoves") + "/" + level.LevelData.ParMoves);
                parts.Add("loops " + Field<int>(level, "m_numSequencerLoops") + "/" + level.LevelData.ParSequencerLoops);
            }
            ProgressController progress = ProgressController.Instance;
            if (progress != null)
            {
                parts.Add("stars " + Field<Text>(progress, "m_starsText").text);
            }
            RectTransform buttons = Field<RectTransform>(hud, "m_buttons");
            // The button panel counts as shown only while its x lies strictly between 0 and the
            // screen width, so a panel moved off screen reads as hidden.
            string shownButtons = buttons.gameObject.activeInHierarchy && buttons.position.x > 0f && buttons.position.x < UnityEngine.Screen.width ? Items(buttons) : "";
            if (shownButtons.Length > 0)
            {
                parts.Add(shownButtons);
            }
            if (PlayerController.Instance != null && !PlayerController.Instance.IsInputEnabled)
            {
                parts.Add("input off");
            }
            Text countdown = Field<Text>(hud, "m_countdown");
            if (countdown.gameObject.activeInHierarchy)
            {
                parts.Add("countdown " + countdown.text);
            }
            if (Field<Animator>(hud, "m_gameOver").gameObject.activeInHierarchy)
            {
                parts.Add("LEVEL COMPLETE (press a key)");
            }
            text.AppendLine("HUD: " + string.Join(", ", parts));
        }

        private static float Fill(ProgressBar bar)
        {
            float width = Field<RectTransform>(bar, "m_containerRect").rect.width;
            // The fill is what the inner rect's left offset leaves of the container. Example:
            // width 200, offset 50 gives 0.75. A zero or negative width gives 0 rather than
            // dividing by it.
            return width <= 0f ? 0f : 1f - Field<RectTransform>(bar, "m_rect").offsetMin.x / width;
        }

        /// <summary>
        /// Reads a field by name, walking up the base types because DeclaredOnly looks at one type
        /// at a time. Returns default(T) when no type declares it, and the cast throws when the
        /// field's type does not match.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return (T)f.GetValue(target);
                }
            }
            return default(T);
        }

        /// <summary>
        /// The first listed type present on a cell gives its mark. Example: a crate on a beat
        /// target shows 'C'.
        /// </summary>
        private static readonly (LevelObjectData.Type type, char mark)[] s_marks =
        {
            (LevelObjectData.Type.Player, 'P'), (LevelObjectData.Type.Crate, 'C'), (LevelObjectData.Type.Beat, 'b'),
            (LevelObjectData.Type.Arm, 'a'), (LevelObjectData.Type.Pivot, 'O'), (LevelObjectData.Type.BeatTarget, 'B'),
            (LevelObjectData.Type.Target, 'T'),
        };

        /// <summary>The level's cells as a map (ground '.', a crate on a target '*') and its objects.</summary>
        private static void Level(StringBuilder text)
        {
            foreach (RuntimeLevel level in ShownLevels())
            {
                var objects = new List<LevelObject>();
                for (int i = 0; i < LevelData.X_SIZE * LevelData.Y_SIZE; i++)
                {
                    objects.AddRange(level.GetObjects(i).Where(o => o != null && o.gameObject.activeInHierarchy));
                }
                // Cell i is at x = i % X_SIZE, y = i / X_SIZE. Example: index 2 * X_SIZE + 3 is
                // (3, 2).
                var cells = Enumerable.Range(0, LevelData.X_SIZE * LevelData.Y_SIZE)
                    .Select(i => new Vector2I(i % LevelData.X_SIZE, i / LevelData.X_SIZE))
                    .Where(p => Ground(level, p) || objects.Any(o => o.Position.Equals(p))).ToList();
                // A level with no active ground and no objects prints nothing at all.
                if (cells.Count == 0)
                {
                    continue;
                }
                text.AppendLine("Level \"" + level.LevelData.Name + "\" (" + level.LevelData.name + ")");
                int minX = cells.Min(p => p.x), maxX = cells.Max(p => p.x), minY = cells.Min(p => p.y), maxY = cells.Max(p => p.y);
                // The header shows each column's last digit only, so columns 10 and 20 both read
                // '0'.
                text.AppendLine("    " + string.Concat(Enumerable.Range(minX, maxX - minX + 1).Select(x => (char)('0' + x % 10))));
                for (int y = minY; y <= maxY; y++)
                {
                    // Row numbers are padded to three characters plus a space, which lines up with
                    // the header's four-space prefix.
                    var row = new StringBuilder(y.ToString().PadLeft(3) + " ");
                    for (int x = minX; x <= maxX; x++)
                    {
                        var here = objects.Where(o => o.Position.Equals(new Vector2I(x, y))).Select(o => o.ObjectType).ToList();
                        char mark = Ground(level, new Vector2I(x, y)) ? '.' : ' ';
                        // A crate on a target shows '*', ahead of the s_marks order.
                        if (here.Contains(LevelObjectData.Type.Crate) && here.Contains(LevelObjectData.Type.Target))
                        {
                            mark = '*';
                        }
                        else
                        {
                            // With none of the listed types present, the ground or blank mark
                            // stays.
                            mark = s_marks.Where(m => here.Contains(m.type)).Select(m => m.mark).DefaultIfEmpty(mark).First();
                        }
                        row.Append(mark);
                    }
                    text.AppendLine(row.ToString());
                }
                text.AppendLine("Objects: " + string.Join(", ", objects.OrderBy(o => o.ObjectType).Select(Describe)));
            }
        }

        private static string Describe(LevelObject o)
        {
            string text = o.ObjectType + " " + o.Position;
            if (o is TargetLevelObject target && target.IsExtended)
            {
                // The end sprite's drawn x, rounded, is shown beside the data's end column, so the
                // two can be compared.
                int end = Mathf.RoundToInt(Field<SpriteRenderer>(target, "m_extendedEndSprite").transform.position.x);
                text += " extended to x=" + end + " of " + target.ExtendedEndX + (target.IsExtendedInPosition ? " (in place)" : "");
            }
            if (o is CrateLevelObject crate && crate.IsInFailState)
            {
                text += " (stuck)";
            }
            return text;
        }

        private static bool Ground(RuntimeLevel level, Vector2I position)
        {
            GameObject ground = level.GetGround(position);
            return ground != null && ground.activeInHierarchy;
        }

        /// <summary>
        /// The playing level and the editor's level may both be listed. Either is skipped when it
        /// has no LevelData.
        /// </summary>
        private static IEnumerable<RuntimeLevel> ShownLevels()
        {
            LevelController controller = LevelController.Instance;
            if (controller != null && controller.RuntimeLevel?.LevelData != null)
            {
                yield return controller.RuntimeLevel;
            }
            LevelEditorMenuScreen editor = Object.FindObjectOfType<LevelEditorMenuScreen>();
            if (editor != null && editor.RuntimeLevel?.LevelData != null)
            {
                yield return editor.RuntimeLevel;
            }
        }
    }
}
