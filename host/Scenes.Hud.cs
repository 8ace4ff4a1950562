/*
 * Builds UI in code: screen-sized canvases, placed rects and labels, then the pause menu and the
 * HUD. Private serialized fields are wired by name through Set, as an inspector would wire them.
 * Handlers are added as persistent listeners naming the target methods. Canvas sorting orders
 * stack the layers: the pause menu at 10, the menus at 8 and the HUD at 5.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A screen-sized canvas; UI world units are screen pixels.</summary>
        public static GameObject Canvas(string name, int sortingOrder, params System.Type[] components)
        {
            GameObject go = Make(name, null, typeof(Canvas));
            var rect = (RectTransform)go.transform;
            // A 1920x1080 screen gives size (1920, 1080) and position (960, 540). A child at
            // anchored position (0, 0) then sits at the screen centre, and one world unit is one
            // pixel.
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            go.GetComponent<Canvas>().sortingOrder = sortingOrder;
            // Extra components are added after the Canvas, in the order given.
            foreach (System.Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static RectTransform Place(GameObject go, float x, float y, float width, float height)
        {
            var rect = (RectTransform)go.transform;
            // The anchored position is measured from the anchors, which for a new RectTransform
            // default to the parent's centre.
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        /// <summary>A text; a text written as a term ("MainMenu/Play") is localised through I2.</summary>
        public static Text Label(string name, Transform parent, string text)
        {
            var label = Make(name, parent, typeof(Text)).GetComponent<Text>();
            // Any "/" makes the text a term. "MainMenu/Play" goes to the Localize component's
            // m_term, while "Undo" is shown as written.
            if (text.Contains("/"))
            {
                Set(label.gameObject.AddComponent<I2.Loc.Localize>(), "m_term", text);
            }
            else
            {
                label.text = text;
            }
            return label;
        }

        /// <summary>The pause menu: Resume (also its back button), Restart and Exit.</summary>
        private static void BuildPauseMenu()
        {
            GameObject canvas = Canvas("PauseMenuCanvas", 10, typeof(MenuInitialiser));
            var menu = Make("PauseMenu", canvas.transform, typeof(PauseMenu)).GetComponent<PauseMenu>();
            Button resume = Button("Resume", menu.transform, label: "PauseMenu/Resume");
            Button restart = Button("Restart", menu.transform, label: "PauseMenu/Restart");
            // Exit gets no term. Its Text is handed to the menu below as m_exitText.
            Button exit = Button("Exit", menu.transform);
            Set(menu, "m_returnToGameButton", resume);
            Set(menu, "m_restartButton", restart);
            // The Exit button fills the menu's m_levelSelectButton slot.
            Set(menu, "m_levelSelectButton", exit);
            Set(menu, "m_exitText", exit.GetComponentInChildren<Text>(true));
            // Resume is also the back button, so going back resumes the game.
            Set(menu, "m_backButton", resume);
            Set(menu, "m_defaultMenuItem", resume.gameObject);
            // Menu items in the order Resume, Restart, Exit.
            Set(menu, "m_menuItems", new[] { (RectTransform)resume.transform, (RectTransform)restart.transform, (RectTransform)exit.transform });
            Engine.KeepEmpty(menu, "m_animator");
            var initialiser = canvas.GetComponent<MenuInitialiser>();
            Set(initialiser, "m_menuScreens", new MenuScreen[] { menu });
            Set(initialiser, "m_parentCanvas", canvas.GetComponent<Canvas>());
            // Unlike the main menus, this initialiser gets no default screen.
            Engine.KeepEmpty(initialiser, "m_defaultMenuScreen");
        }

        /// <summary>The HUD: the three progress bars, the countdown, the stars, the undo, restart and
        /// pause buttons, the level-complete message, and the undo controller.</summary>
        private static void BuildHud()
        {
            GameObject canvas = Canvas("Hud", 5, typeof(CanvasGroup), typeof(HudManager));
            var hud = canvas.GetComponent<HudManager>();
            GameObject fader = Make("Fader", canvas.transform, typeof(UIFader));
            // Everything in the HUD hangs under Root, which is under Fader. Root is 1600x1000
            // around the canvas centre.
            Transform root = Place(Make("Root", fader.transform), 0f, 0f, 1600f, 1000f);
            Set(hud, "m_root", root);

            // Slots 0, 1 and 2 put the bars at x -400, 50 and 500 (see Bar).
            ProgressBar completion = Bar("Completion", ProgressBar.ProgressTypeEnum.Completion, root, 0);
            ProgressBar moves = Bar("Moves", ProgressBar.ProgressTypeEnum.Moves, root, 1);
            ProgressBar loops = Bar("Loops", ProgressBar.ProgressTypeEnum.Loops, root, 2);
            Set(hud, "m_completion", completion);
            Set(hud, "m_moves", moves);
            Set(hud, "m_loops", loops);
            // The countdown text starts as "4".
            Set(hud, "m_countdown", Label("Countdown", root, "4"));

            // Anchored at the root's left edge, from which HudManager slides them off screen.
            RectTransform buttons = (RectTransform)Make("Buttons", root).transform;
            // Left-middle anchors make x 100 mean 100 pixels right of Root's left edge.
            buttons.anchorMin = buttons.anchorMax = new Vector2(0f, 0.5f);
            Place(buttons.gameObject, 100f, 0f, 200f, 600f);
            Set(hud, "m_buttons", buttons);
            // Undo is built by hand rather than with the Button helper. It carries its own Text
            // and an EventTrigger in place of a click listener.
            Button undo = Make("Undo", buttons, typeof(Text), typeof(Button), typeof(ButtonAnimator), typeof(ButtonEnabler), typeof(EventTrigger)).GetComponent<Button>();
            undo.GetComponent<Text>().text = "Undo";
            Place(undo.gameObject, 0f, 200f, 200f, 100f);
            var trigger = undo.GetComponent<EventTrigger>();
            // Pointer down, up and exit each call a HudManager method named by string. Renaming
            // those methods breaks the wiring without a compile error.
            foreach (var (id, method) in new[] { (EventTriggerType.PointerDown, "OnUndoButtonDown"), (EventTriggerType.PointerUp, "OnUndoButtonUp"), (EventTriggerType.PointerExit, "OnUndoButtonExit") })
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddPersistentListener(hud, method);
                trigger.triggers.Add(entry);
            }
            Set(hud, "m_undoButton", undo);
            // Restart calls ResetLevel on LevelController.Instance as it is when the HUD is built.
            Button restart = Button("Restart", buttons, LevelController.Instance, nameof(LevelController.ResetLevel));
            restart.gameObject.AddComponent<ButtonAnimator>();
            Set(restart.gameObject.AddComponent<ButtonEnabler>(), "m_buttonType", ButtonEnabler.ButtonTypeEnum.Restart);
            Set(hud, "m_resetButton", restart);
            Button pause = Button("Pause", buttons, hud, nameof(HudManager.Pause));
            // The pause button uses the MainMenu button type and is stored as m_exitButton.
            Set(pause.gameObject.AddComponent<ButtonEnabler>(), "m_buttonType", ButtonEnabler.ButtonTypeEnum.MainMenu);
            Set(hud, "m_exitButton", pause);
            // The buttons slide in when a level's game starts and out at its end; they are parked
            // off screen once the systems are up, so their ButtonEnablers follow every level.
            Responder(canvas, EventManager.Event.SystemInitialised, hud, nameof(HudManager.HideButtons));
            Responder(canvas, EventManager.Event.GameStarted, hud, nameof(HudManager.ShowButtons));
            Responder(canvas, EventManager.Event.GameOver, hud, nameof(HudManager.HideButtons));

            // The level-complete panel holds the message, the Share button and the ShareController
            // that uses both.
            GameObject gameOver = Make("LevelComplete", root, typeof(ShareController));
            Text message = Label("Message", gameOver.transform, "Level complete! Press any key");
            // The GameOver animator set up on the panel becomes HudManager's m_gameOver.
            Set(hud, "m_gameOver", Animator(gameOver, "GameOver"));
            var share = gameOver.GetComponent<ShareController>();
            Set(share, "m_share", Button("Share", gameOver.transform, share, nameof(ShareController.ShareLoop)).gameObject);
            Set(share, "m_continue", message.gameObject);
            // Deactivated only after all its references are wired.
            gameOver.SetActive(false);

            var progress = Make("Progress", root, typeof(ProgressController)).GetComponent<ProgressController>();
            // Same bar order as the HUD fields: completion, moves, loops.
            Set(progress, "m_progressBars", new[] { completion, moves, loops });
            GameObject stars = Make("Stars", root, typeof(CanvasGroup));
            Set(progress, "m_stars", stars.GetComponent<CanvasGroup>());
            Set(progress, "m_starsText", Label("StarsText", stars.transform, "0"));
            GameObject star = Make("PingStar", root);
            Set(progress, "m_pingStar", Animator(star, "PackCompleteStar"));
            // The ping star also starts inactive.
            star.SetActive(false);

            // Created with no parent, so these objects sit at the scene root.
            Make("UndoController", null, typeof(UndoController));
            // Outlives the level scenes, so the way back to the menus can still switch the fx off.
            Make("FxControl", null, typeof(FxControl));

            // The keyboard shortcuts R, U and M for the restart, undo and pause buttons.
            var keys = Make("ShortcutCamera", null, typeof(Camera), typeof(RenderMainScene)).GetComponent<RenderMainScene>();
            // RenderMainScene's fields are public, so they are assigned directly rather than
            // through Set. The pause button fills the level-select slot.
            keys.m_restartButton = restart.gameObject;
            keys.m_undoButton = undo.gameObject;
            keys.m_levelSelectButton = pause.gameObject;
        }

        /// <summary>
        /// Places a bar at x = -400 + 450 × slot, 450 above Root's centre, 400x40.
        /// </summary>
        private static ProgressBar Bar(string name, ProgressBar.ProgressTypeEnum type, Transform parent, int slot)
        {
            GameObject go = Make(name, parent, typeof(CanvasGroup), typeof(ProgressBar));
            Place(go, -400f + 450f * slot, 450f, 400f, 40f);
            var bar = go.GetComponent<ProgressBar>();
            RectTransform container = Place(Make("Container", go.transform, typeof(Image)), 0f, 0f, 400f, 40f);
            var fill = (RectTransform)Make("Fill", container, typeof(Image)).transform;
            // Full-stretch anchors with a zero sizeDelta make Fill cover the container exactly.
            // ProgressBar resizes it through m_rect.
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = Vector2.one;
            fill.sizeDelta = Vector2.zero;
            Set(bar, "m_progressType", type);
            Set(bar, "m_containerRect", container);
            Set(bar, "m_rect", fill);
            Set(bar, "m_root", go.transform);
            Set(bar, "m_incompleteImage", container.GetComponent<Image>());
            GameObject complete = Make("Complete", go.transform, typeof(Image));
            // The completed-look image starts hidden.
            complete.SetActive(false);
            Set(bar, "m_completeObject", complete);
            // The bar's label shows its own name.
            Label("Label", go.transform, name);
            return bar;
        }
    }
}
