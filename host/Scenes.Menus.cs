/*
 * Builds the menu canvas. It holds five screens, a yes/no popup shared by two of them, and a
 * MenuInitialiser given the screen list and MainMenu as the default. The pack select canvas
 * follows. Each screen builder makes its objects with the shared helpers (MenuScreenObject,
 * Widget, Picture, Back), wires the screen's serialized fields by name and returns it. Screen
 * object names must equal the strings passed to ChangeMenu, because buttons switch screens by
 * those names. The level list row prefab is built once and cached in a static field.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Filled on the first LevelListItemPrefab call and reused afterwards. Unity's null check
        /// treats a destroyed object as null, so a destroyed prefab is built again.
        /// </summary>
        private static GameObject s_levelListItemPrefab;

        /// <summary>
        /// The menus: one canvas whose MenuInitialiser registers the five screens (named as the code
        /// passes them to ChangeMenu) and opens MainMenu, and the yes/no popup the Settings and
        /// LevelEditor screens share; then the pack select canvas (Scenes.Packs.cs).
        /// </summary>
        private static void BuildMenus()
        {
            GameObject canvas = Canvas("Menus", 8, typeof(MenuInitialiser));
            MenuScreen mainMenu = MainMenu(canvas.transform);
            MenuScreen settings = SettingsMenu(canvas.transform);
            MenuScreen editor = LevelEditorMenu(canvas.transform);
            // Registered in the order MainMenu, Levels, Settings, LevelEditor, Workshop.
            MenuScreen[] screens = { mainMenu, LevelsMenu(canvas.transform), settings, editor, WorkshopMenu(canvas.transform) };
            Popup popup = MenuPopup(canvas.transform);
            // Both screens receive the same popup instance.
            Set(settings, "m_popup", popup);
            Set(editor, "m_popup", popup);

            var initialiser = canvas.GetComponent<MenuInitialiser>();
            Set(initialiser, "m_menuScreens", screens);
            Set(initialiser, "m_defaultMenuScreen", mainMenu);
            Set(initialiser, "m_parentCanvas", canvas.GetComponent<Canvas>());
            // Only this initialiser is flagged as the main menu. The pause menu's leaves the flag
            // unset.
            Set(initialiser, "m_mainMenu", true);

            PackSelect();
        }

        /// <summary>A full-screen menu screen with no animator and, unless the screen says, an empty
        /// background in the theme's background colour.</summary>
        private static T MenuScreenObject<T>(string name, Transform canvas, bool emptyBackground = true) where T : MenuScreen
        {
            var screen = Make(name, canvas, typeof(T)).GetComponent<T>();
            // Sized to the whole screen and centred on the canvas.
            Place(screen.gameObject, 0f, 0f, Screen.width, Screen.height);
            if (emptyBackground)
            {
                // The background takes the theme's background colour through ImageColourResponder.
                // Levels passes false and uses its grid as m_bgParent instead.
                GameObject background = Picture("Background", screen.transform).gameObject;
                Set(background.AddComponent<ImageColourResponder>(), "m_colourType", ColourSet.ColourType.BackgroundColour);
                Set(screen, "m_bgParent", background);
            }
            Engine.KeepEmpty(screen, "m_animator");
            return screen;
        }

        /// <summary>The screen's back button, wired to go back to the main menu.</summary>
        private static Button Back<T>(MenuScreen screen) where T : Button
        {
            var back = Widget<T>("Back", screen.transform, -860f, 500f, 160f, 60f);
            // The click calls ChangeMenu with the string "MainMenu", stored with the listener.
            back.onClick.AddPersistentListener(screen, nameof(MenuScreen.ChangeMenu), "MainMenu");
            Set(screen, "m_backButton", back);
            return back;
        }

        /// <summary>A selectable with an image to hit and a label.</summary>
        private static T Widget<T>(string name, Transform parent, float x, float y, float width, float height, string label = null) where T : Selectable
        {
            GameObject go = Make(name, parent, typeof(Image), typeof(T));
            Place(go, x, y, width, height);
            // The label does not catch rays, so presses reach the Image. A null label falls back
            // to the name, but "" gives an empty text, and a label containing "/" is localised as
            // a term.
            Label("Text", go.transform, label ?? name).raycastTarget = false;
            return go.GetComponent<T>();
        }

        private static Image Picture(string name, Transform parent)
        {
            var image = Make(name, parent, typeof(Image)).GetComponent<Image>();
            // Pictures are decoration only and never take pointer hits.
            image.raycastTarget = false;
            return image;
        }

        // ---- MainMenu ----

        /// <summary>Levels, Settings, LevelEditor and Workshop change menu; Quit quits; the logo and
        /// the version. The Steam set is there only to be switched off.</summary>
        private static MenuScreen MainMenu(Transform canvas)
        {
            var screen = MenuScreenObject<MainMenuScreen>("MainMenu", canvas);
            Transform items = Make("Items", screen.transform).transform;
            string[] targets = { "Levels", "Settings", "LevelEditor", "Workshop" };
            string[] labels = { "MainMenu/Play", "MainMenu/Settings", "MainMenu/LevelEditor", "MainMenu/Workshop" };
            var buttons = targets.Select((target, i) =>
            {
                // Buttons step down 100 from y 160: Levels 160, Settings 60, LevelEditor -40,
                // Workshop -140. labels[i] must line up with targets[i].
                Button button = Widget<ButtonEx>(target, items, 0f, 160f - 100f * i, 400f, 80f, labels[i]);
                button.onClick.AddPersistentListener(screen, nameof(MenuScreen.ChangeMenu), target);
                return button;
            }).ToList();
            // Quit continues the column at 160 - 100 × 4 = -240.
            Button quit = Widget<ButtonEx>("Quit", items, 0f, 160f - 100f * targets.Length, 400f, 80f, "MainMenu/Quit");
            quit.onClick.AddPersistentListener(screen, nameof(MenuScreen.Quit));
            buttons.Add(quit);
            // All five buttons, Quit included, follow the theme's button colours.
            buttons.ForEach(b => b.gameObject.AddComponent<ButtonColourResponder>());
            Image logo = Picture("Logo", screen.transform);
            Place(logo.gameObject, 0f, 350f, 600f, 150f);
            Set(logo.gameObject.AddComponent<ImageColourResponder>(), "m_colourType", ColourSet.ColourType.LogoColour);
            Place(Make("Version", screen.transform, typeof(Text), typeof(VersionText)), 860f, -500f, 160f, 40f);
            Set(screen, "m_menuItems", buttons.Select(b => (RectTransform)b.transform).ToArray());
            // The first button, Levels, is the default item.
            Set(screen, "m_defaultMenuItem", buttons[0].gameObject);
            Engine.KeepEmpty(screen, "m_backButton");

            // The Steam background and items are built and wired, with WorkshopSteam as the only
            // Steam item.
            Set(screen, "m_bgParentSteam", Make("BackgroundSteam", screen.transform));
            GameObject steamItems = Make("ItemsSteam", screen.transform);
            Set(screen, "m_menuItemsSteam", new[] { (RectTransform)Widget<ButtonEx>("WorkshopSteam", steamItems.transform, 0f, 0f, 400f, 80f).transform });
            Engine.KeepEmpty(screen, "m_defaultMenuItemSteam");
            return screen;
        }

        // ---- Levels ----

        /// <summary>The 5x5 grid of levels, the screen's background tiles: "Level(x,y)", (1,1) at the
        /// bottom left, each tile's lower-left corner at local (-450 + 180(x-1), -450 + 180(y-1)) as
        /// Level.Position reads it; the selection outline, the pack arrows PrevPack/NextPack and
        /// Back.</summary>
        private static MenuScreen LevelsMenu(Transform canvas)
        {
            var screen = MenuScreenObject<LevelsMenuScreen>("Levels", canvas, false);
            Transform grid = Place(Make("Grid", screen.transform), 0f, 0f, 900f, 900f);
            Set(screen, "m_bgParent", grid.gameObject);
            // Rows are the outer loop, so tiles are created as (1,1), (2,1), …, (5,1), (1,2), …,
            // (5,5).
            for (int y = 1; y <= 5; y++)
            {
                for (int x = 1; x <= 5; x++)
                {
                    LevelTile(grid, x, y);
                }
            }

            var selected = Make("SelectedLevel", screen.transform, typeof(SelectedLevel)).GetComponent<SelectedLevel>();
            ((RectTransform)selected.transform).pivot = Vector2.zero;
            Place(selected.gameObject, -450f, -450f, 170f, 170f);
            Set(selected, "m_outline", Picture("Outline", selected.transform));
            Set(screen, "m_selectedLevel", selected);

            // The pack arrows sit 600 left and right of the centre.
            Set(screen, "m_left", PackArrow("PrevPack", screen.transform, -600f, true));
            Set(screen, "m_right", PackArrow("NextPack", screen.transform, 600f, false));
            Button back = Back<LevelsBackButton>(screen);
            // Back is the only menu item, and there is no default item.
            Set(screen, "m_menuItems", new[] { (RectTransform)back.transform });
            Engine.KeepEmpty(screen, "m_defaultMenuItem");
            Set(screen, "m_newLevelUnlockedClip", Clip("newLevelUnlocked"));
            Set(screen, "m_levelSelectedAudioClip", Clip("levelSelected"));
            return screen;
        }

        /// <summary>A level tile; the Levels screen's navigate as LevelButtons, the legacy grid's are
        /// plain buttons (LevelButton finds its neighbours on the Levels screen).</summary>
        private static void LevelTile(Transform grid, int x, int y, string prefix = "")
        {
            // Names read "Level(x,y)" with the prefix in front. Only an empty prefix adds
            // LevelButton; any other prefix adds a plain Button.
            GameObject go = Make(prefix + "Level(" + x + "," + y + ")", grid, typeof(Image), typeof(Level), prefix == "" ? typeof(LevelButton) : typeof(Button));
            var rect = (RectTransform)go.transform;
            rect.pivot = Vector2.zero;
            // The pivot is at zero, so this is the lower-left corner. Tile (3,2) sits at (-450 +
            // 360, -450 + 180) = (-90, -270), and 170-pixel tiles on a 180 step leave a 10-pixel
            // gap.
            Place(go, -450f + 180f * (x - 1), -450f + 180f * (y - 1), 170f, 170f);
            Animator(go, "MenuTile");
            var level = go.GetComponent<Level>();
            Set(level, "m_button", go.GetComponent<Button>());
            Set(level, "m_image", go.GetComponent<Image>());
            Set(level, "m_xText", Label("X", go.transform, ""));
            Set(level, "m_yText", Label("Y", go.transform, ""));
            Set(level, "m_cross", Picture("Cross", go.transform));
            Set(level, "m_movesPar", Picture("MovesPar", go.transform));
            Set(level, "m_sequencerLoopsPar", Picture("LoopsPar", go.transform));
            Set(level, "m_levelCompleteImage", Picture("Complete", go.transform));
            Engine.KeepEmpty(level, "m_levelResource");
            // Includes inactive texts. None of them catch rays, so presses reach the tile's Image.
            foreach (Text text in go.GetComponentsInChildren<Text>(true))
            {
                text.raycastTarget = false;
            }
        }

        /// <summary>An arrow at rest at its slot's centre (Show/Hide slide its anchored position
        /// from and to off screen).</summary>
        private static PackNavButton PackArrow(string name, Transform screen, float x, bool left)
        {
            // The slot holds the rest position. The arrow sits at the slot's centre, with the
            // slot's size.
            Transform slot = Place(Make(name + "Slot", screen), x, 0f, 120f, 200f);
            var arrow = Widget<PackNavButton>(name, slot, 0f, 0f, 120f, 200f, left ? "<" : ">");
            Set(arrow, "m_left", left);
            return arrow;
        }

        // ---- Settings ----

        /// <summary>Effects (a bar of Low/Medium/High), Theme (one toggle per theme pack, named
        /// after the pack), Reset (asks with the popup), Back.</summary>
        private static MenuScreen SettingsMenu(Transform canvas)
        {
            var screen = MenuScreenObject<SettingsMenuScreen>("Settings", canvas);
            var effects = Widget<ButtonBar>("Effects", screen.transform, 0f, 200f, 800f, 100f);
            string[] levels = { "Low", "Medium", "High" };
            for (int i = 0; i < levels.Length; i++)
            {
                // Toggles at x -200, 0 and 200 inside the bar.
                Widget<Toggle>(levels[i], effects.transform, -200f + 200f * i, 0f, 180f, 80f);
            }
            Set(screen, "m_vfx", effects);

            var theme = Widget<ButtonExWithToggles>("Theme", screen.transform, 0f, 50f, 800f, 100f);
            var group = theme.gameObject.AddComponent<ToggleGroup>();
            // Theme packs are found under PackManager.Instance, inactive ones included. With no
            // PackManager the Theme row has no toggles.
            ThemePack[] themes = PackManager.Instance != null ? PackManager.Instance.GetComponentsInChildren<ThemePack>(true) : new ThemePack[0];
            for (int i = 0; i < themes.Length; i++)
            {
                // Toggles continue every 200 pixels. The ToggleGroup keeps one on at a time,
                // starting with the first.
                var toggle = Widget<Toggle>(themes[i].Name, theme.transform, -200f + 200f * i, 0f, 180f, 80f);
                toggle.group = group;
                toggle.isOn = i == 0;
            }
            Set(screen, "m_theme", theme);

            Button reset = Widget<ButtonEx>("Reset", screen.transform, 0f, -100f, 400f, 80f, "Reset progress");
            Set(screen, "m_reset", reset);
            Set(screen, "m_resetClip", Clip("reset"));

            GameObject debug = Make("DebugButtons", screen.transform);
            Widget<Button>("UnlockAll", debug.transform, 700f, -300f, 200f, 60f).onClick.AddPersistentListener(screen, nameof(SettingsMenuScreen.UnlockAll));
            // The AddStars button passes 5 as its argument.
            Widget<Button>("AddStars", debug.transform, 700f, -380f, 200f, 60f).onClick.AddPersistentListener(screen, nameof(SettingsMenuScreen.AddStars), 5);
            Set(screen, "m_debugButtons", debug);

            Button back = Back<ButtonEx>(screen);
            // Navigation order: Effects, Theme, Reset, Back. Effects is the default item.
            Set(screen, "m_menuItems", new[] { (RectTransform)effects.transform, (RectTransform)theme.transform, (RectTransform)reset.transform, (RectTransform)back.transform });
            Set(screen, "m_defaultMenuItem", effects.gameObject);
            return screen;
        }

        /// <summary>The modal yes/no popup: a full-screen blocker with the question, Yes and No.</summary>
        private static Popup MenuPopup(Transform canvas)
        {
            // The full-screen Image catches presses meant for anything behind the popup.
            GameObject go = Make("Popup", canvas, typeof(Image), typeof(CanvasGroup), typeof(Popup));
            Place(go, 0f, 0f, Screen.width, Screen.height);
            var popup = go.GetComponent<Popup>();
            Text text = Label("Question", go.transform, "");
            text.raycastTarget = false;
            Place(text.gameObject, 0f, 100f, 800f, 100f);
            Set(popup, "m_text", text);
            Set(popup, "m_yesButton", Widget<Button>("Yes", go.transform, -150f, -60f, 200f, 80f, "Popup/Yes"));
            Set(popup, "m_noButton", Widget<Button>("No", go.transform, 150f, -60f, 200f, 80f, "Popup/No"));
            Set(popup, "m_blocker", go.GetComponent<CanvasGroup>());
            GameObject spinner = Make("Spinner", go.transform);
            Set(popup, "m_spinner", spinner);
            // Deactivated only after its references are wired.
            go.SetActive(false);
            return popup;
        }

        // ---- LevelEditor ----

        /// <summary>
        /// The screen's own rect is the 16x16 grid the level is drawn on (960x960 pixels in the
        /// middle of the screen, 60 pixels a cell, as the main camera shows the level); pointer
        /// presses on it paint with the current tool. Around it: the tools ("GroundTool", ...,
        /// each with a shortcut key), the tooltip and hint, LevelName, ParMoves, ParLoops, the
        /// LevelList, New, Clone, Delete, Play, Push and Back.
        /// </summary>
        private static MenuScreen LevelEditorMenu(Transform canvas)
        {
            var screen = Make("LevelEditor", canvas, typeof(Image), typeof(LevelEditorMenuScreen)).GetComponent<LevelEditorMenuScreen>();
            Place(screen.gameObject, 0f, 0f, 960f, 960f);
            // Fully transparent, but the Image still catches rays, so presses on the grid area
            // reach the screen.
            screen.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            Set(screen, "m_bgParent", EditorTiles());
            Engine.KeepEmpty(screen, "m_animator");
            Transform t = screen.transform;

            var grid = Make("Grid", t, typeof(Animation), typeof(LevelEditorGrid)).GetComponent<LevelEditorGrid>();
            Place(grid.gameObject, 0f, 0f, 960f, 960f);
            var animation = grid.GetComponent<Animation>();
            // Empty half-second clips, present so the "FadeIn" and "FadeOut" names can be played.
            animation.AddClip(new AnimationClip { length = 0.5f }, "FadeIn");
            animation.AddClip(new AnimationClip { length = 0.5f }, "FadeOut");
            Set(grid, "m_canvas", canvas.GetComponent<Canvas>());
            Set(screen, "m_grid", grid);

            var tooltip = Make("Tooltip", t, typeof(Text), typeof(Tooltip)).GetComponent<Tooltip>();
            Place(tooltip.gameObject, -700f, -500f, 400f, 60f);
            tooltip.GetComponent<Text>().raycastTarget = false;
            Text hint = Label("Hint", t, "");
            hint.raycastTarget = false;
            Place(hint.gameObject, 0f, 510f, 960f, 60f);
            Set(screen, "m_hintText", hint);

            Transform tools = Place(Make("Tools", t), -700f, 0f, 200f, 960f);
            // Thirteen keys taken by tool position. A Tool enum with more than thirteen values
            // would make keys[i] throw.
            KeyCode[] keys =
            {
                KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7,
                KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0, KeyCode.Q, KeyCode.W, KeyCode.E,
            };
            // Tools follow the enum's value order. Tool i sits at y 420 - 70 × i.
            var toolButtons = ((LevelEditorMenuScreen.Tool[])System.Enum.GetValues(typeof(LevelEditorMenuScreen.Tool)))
                .Select((tool, i) => ToolButton(tools, tool, i, keys[i], tooltip)).ToArray();
            Set(screen, "m_tools", toolButtons);
            Set(screen, "m_shortcutKeys", toolButtons.Select(b => b.GetComponent<ButtonShortcutKey>()).ToArray());

            InputField levelName = Field("LevelName", t, 720f, 420f, "Name");
            // Level names are capped at 20 characters.
            levelName.characterLimit = 20;
            Set(screen, "m_levelName", levelName);
            Set(screen, "m_parMoves", Field("ParMoves", t, 720f, 340f, "Par moves", true));
            Set(screen, "m_parLoops", Field("ParLoops", t, 720f, 260f, "Par loops", true));

            var list = Make("LevelList", t, typeof(Image), typeof(ScrollRect), typeof(LevelList)).GetComponent<LevelList>();
            Place(list.gameObject, 720f, -40f, 360f, 480f);
            RectTransform viewport = Place(Make("Viewport", list.transform), 0f, 0f, 360f, 480f);
            RectTransform content = Place(Make("Content", viewport), 0f, 0f, 360f, 480f);
            // The ScrollRect's own serialized viewport and content fields are set by name.
            Set(list.GetComponent<ScrollRect>(), "m_Viewport", viewport);
            Set(list.GetComponent<ScrollRect>(), "m_Content", content);
            Set(screen, "m_levelsList", list);
            Set(screen, "m_levelListItemPrefab", LevelListItemPrefab());

            string[] names = { "New", "Clone", "Delete", "Play", "Push" };
            string[] methods = { nameof(LevelEditorMenuScreen.OnNewLevel), nameof(LevelEditorMenuScreen.OnCloneLevel), nameof(LevelEditorMenuScreen.OnDeleteLevel), nameof(LevelEditorMenuScreen.OnPlayLevel), nameof(LevelEditorMenuScreen.OnPushLevel) };
            string[] fields = { "m_newLevel", "m_cloneLevel", "m_deleteLevel", "m_playLevel", "m_pushLevel" };
            for (int i = 0; i < names.Length; i++)
            {
                // Three columns: New (600, -340), Clone (720, -340), Delete (840, -340), then Play
                // (600, -420) and Push (720, -420). names, methods and fields must stay aligned by
                // index.
                Button button = Widget<ButtonEx>(names[i], t, 600f + 120f * (i % 3), -340f - 80f * (i / 3), 110f, 60f);
                button.onClick.AddPersistentListener(screen, methods[i]);
                Set(screen, fields[i], button);
            }

            Button back = Back<ButtonEx>(screen);
            Set(screen, "m_menuItems", new[] { (RectTransform)tools, (RectTransform)list.transform, (RectTransform)back.transform });
            // Indexing by the Ground value depends on Tool values matching their positions in
            // GetValues.
            Set(screen, "m_defaultMenuItem", toolButtons[(int)LevelEditorMenuScreen.Tool.Ground].gameObject);
            return screen;
        }

        /// <summary>The editor's background: a tile on every cell of the level (world (x, -y)),
        /// whose "Intro"/"Outro" the screen plays with the objects in that cell.</summary>
        private static GameObject EditorTiles()
        {
            // The tiles sit at the scene root, not on the canvas.
            GameObject tiles = Make("LevelEditorTiles", null);
            for (int i = 0; i < LevelData.X_SIZE * LevelData.Y_SIZE; i++)
            {
                // Row-major order: on the 16-wide grid, i = 17 gives (1, 1).
                int x = i % LevelData.X_SIZE, y = i / LevelData.X_SIZE;
                GameObject tile = Make("Tile(" + x + "," + y + ")", tiles.transform);
                tile.transform.localPosition = new Vector2I(x, y).ToWorld(0f);
                Animator(tile, "MenuTile");
            }
            return tiles;
        }

        /// <summary>A palette button: its tool (the Arm and Beat ones attach to pivots), the
        /// tooltip it shows on hover and when chosen, and its shortcut key.</summary>
        private static LevelEditorToolButton ToolButton(Transform tools, LevelEditorMenuScreen.Tool tool, int index, KeyCode key, Tooltip tooltip)
        {
            // Arm and Beat get their own tool components. Every other tool gets LevelEditorTool.
            System.Type toolType = tool == LevelEditorMenuScreen.Tool.Arm ? typeof(ArmLevelEditorTool)
                : tool == LevelEditorMenuScreen.Tool.Beat ? typeof(BeatLevelEditorTool) : typeof(LevelEditorTool);
            var button = Widget<ButtonEx>(tool + "Tool", tools, 0f, 420f - 70f * index, 200f, 60f, tool.ToString());
            GameObject go = button.gameObject;
            Animator(go, "LevelEditorToolButton");
            Set(go.AddComponent<ButtonShortcutKey>(), "m_shortcutKey", key);
            var tip = go.AddComponent<LevelEditorTooltip>();
            // The tooltip term is "LevelEditor/Tool/" plus the tool's name.
            Set(tip, "m_tooltipTerm", "LevelEditor/Tool/" + tool);
            Set(tip, "m_tooltip", tooltip);
            Set(tip, "m_showOnHover", true);
            go.AddComponent(toolType);
            var toolButton = go.AddComponent<LevelEditorToolButton>();
            Set(toolButton, "m_toolType", tool);
            return toolButton;
        }

        /// <summary>An input field with its text; par fields have the image that flashes.</summary>
        private static InputField Field(string name, Transform parent, float x, float y, string placeholder, bool flash = false)
        {
            var field = Widget<InputField>(name, parent, x, y, 360f, 60f, "");
            // Widget's empty label is the only Text at this point, so it becomes the field's text
            // component. The Placeholder added next would otherwise compete for it.
            Set(field, "m_TextComponent", field.GetComponentInChildren<Text>(true));
            Text hint = Label("Placeholder", field.transform, placeholder);
            hint.raycastTarget = false;
            Set(field, "m_Placeholder", hint);
            if (flash)
            {
                // Only par fields get the flashing image.
                Picture("Flash", field.transform).gameObject.AddComponent<FlashImage>();
            }
            return field;
        }

        /// <summary>A row of the level list: the level's name, its selected and hover marks.</summary>
        private static LevelListItem LevelListItemPrefab()
        {
            if (s_levelListItemPrefab == null)
            {
                s_levelListItemPrefab = Prefab("LevelListItem", typeof(Image), typeof(Animator), typeof(LevelListItem));
                Place(s_levelListItemPrefab, 0f, 0f, 360f, 60f);
                var item = s_levelListItemPrefab.GetComponent<LevelListItem>();
                Text name = Label("Name", s_levelListItemPrefab.transform, "");
                name.raycastTarget = false;
                Set(item, "m_name", name);
                Set(item, "m_animator", s_levelListItemPrefab.GetComponent<Animator>());
                Set(item, "m_selected", Picture("Selected", s_levelListItemPrefab.transform).gameObject);
                Set(item, "m_hover", Picture("Hover", s_levelListItemPrefab.transform).gameObject);
                Set(item, "m_workshopIcon", Picture("WorkshopIcon", s_levelListItemPrefab.transform).gameObject);
            }
            // Every call returns the component from the same cached prefab.
            return s_levelListItemPrefab.GetComponent<LevelListItem>();
        }

        // ---- Workshop ----

        /// <summary>The workshop list screen: its references only (no behaviour in this build).</summary>
        private static MenuScreen WorkshopMenu(Transform canvas)
        {
            var screen = MenuScreenObject<WorkshopMenuScreen>("Workshop", canvas);
            GameObject list = Make("List", screen.transform, typeof(CanvasGroup), typeof(WorkshopItemList));
            Place(list, 0f, 0f, 800f, 700f);
            Set(screen, "m_listCanvasGroup", list.GetComponent<CanvasGroup>());
            Set(screen, "m_workshopItemList", list.GetComponent<WorkshopItemList>());
            Set(screen, "m_listContent", Place(Make("Content", list.transform), 0f, 0f, 800f, 700f));
            GameObject spinner = Make("Spinner", screen.transform, typeof(Image), typeof(ImageFader));
            Set(spinner.GetComponent<ImageFader>(), "m_image", spinner.GetComponent<Image>());
            Set(screen, "m_spinner", spinner.GetComponent<ImageFader>());
            Button refresh = Widget<ButtonEx>("Refresh", screen.transform, -150f, -420f, 260f, 70f);
            Button open = Widget<ButtonEx>("OpenWorkshop", screen.transform, 150f, -420f, 260f, 70f, "Open Workshop");
            Set(screen, "m_refreshButton", refresh);
            Set(screen, "m_openWorkshopButton", open);
            Button back = Back<ButtonEx>(screen);
            Set(screen, "m_menuItems", new[] { (RectTransform)refresh.transform, (RectTransform)open.transform, (RectTransform)back.transform });
            // Unlike the other screens, Workshop's default item is Back.
            Set(screen, "m_defaultMenuItem", back.gameObject);
            return screen;
        }
    }
}
