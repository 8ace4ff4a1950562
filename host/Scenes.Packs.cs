using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Menus_PC's pack select canvas, built after the Menus canvas (whose initialiser has then
        /// switched the menu screens off, so the controller's Awake finds only its own tiles): the
        /// LevelSelectController with its legacy 5x5 grid "LegacyLevel(x,y)" and outline under
        /// the canvas group it fades; the level and theme pack panels (ShowLevelPacks /
        /// ShowThemePacks open them, LevelPacksBack / ThemePacksBack close them, each a carousel
        /// "LevelPacks" / "ThemePacks" of the buttons PackManager makes, stepped by
        /// LevelPacksPrev/Next and ThemePacksPrev/Next); the Levels and Themes badges on the show
        /// buttons; the effects indicator with ToggleEffects; DebugUnlockAll and DebugAddStars.
        /// </summary>
        private static void PackSelect()
        {
            GameObject canvas = Canvas("PackSelect", 7, typeof(LevelSelectController));
            var controller = canvas.GetComponent<LevelSelectController>();

            GameObject grid = Make("LegacyGrid", canvas.transform, typeof(CanvasGroup));
            // The legacy grid is never shown on PC (nothing fades it in), so the pointer goes through it.
            grid.GetComponent<CanvasGroup>().blocksRaycasts = false;
            Place(grid, 0f, 0f, 900f, 900f);
            for (int y = 1; y <= 5; y++)
            {
                for (int x = 1; x <= 5; x++)
                {
                    LevelTile(grid.transform, x, y, "Legacy");
                }
            }
            // Tiles rest as Level.Reset leaves them, off until a pack is loaded into the grid, so
            // the menus' arrow keys do not land on the unseen grid.
            foreach (LevelButton tile in grid.GetComponentsInChildren<LevelButton>(true))
            {
                tile.interactable = false;
            }
            var selected = Make("LegacySelectedLevel", grid.transform, typeof(SelectedLevel)).GetComponent<SelectedLevel>();
            ((RectTransform)selected.transform).pivot = Vector2.zero;
            Place(selected.gameObject, -450f, -450f, 170f, 170f);
            Set(selected, "m_outline", Picture("Outline", selected.transform));
            Set(controller, "m_selectedLevel", selected);
            Set(controller, "m_canvasGroupRoot", grid.GetComponent<CanvasGroup>());
            Set(controller, "m_introAnimType", IntroOutroAnimationBehaviour.AnimationType.Radial);
            Set(controller, "m_outroAnimType", IntroOutroAnimationBehaviour.AnimationType.Radial);

            Set(controller, "m_levelsRoot", PackPanel("LevelPacks", canvas.transform, 480f, 140f, "Level packs", ShowHidePackSelect.Direction.Left, Notification.NotificationType.Levels, out ButtonClick levelsBack));
            Set(controller, "m_themesRoot", PackPanel("ThemePacks", canvas.transform, 410f, -260f, "Themes", ShowHidePackSelect.Direction.Right, Notification.NotificationType.Themes, out ButtonClick themesBack));
            Set(controller, "m_levelPacksBackButton", levelsBack);
            Set(controller, "m_themePacksBackButton", themesBack);

            // The effects level: indicator i is on while the level is above i.
            Transform fx = Place(Make("FxLevel", canvas.transform), -800f, -260f, 240f, 40f);
            var on = new Image[3];
            var off = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                on[i] = Picture("On" + i, fx);
                off[i] = Picture("Off" + i, fx);
            }
            Set(controller, "m_fxLevelOn", on);
            Set(controller, "m_fxLevelOff", off);
            Widget<Button>("ToggleEffects", canvas.transform, -800f, -320f, 240f, 60f, "Effects").onClick.AddPersistentListener(controller, nameof(LevelSelectController.ToggleEffectsPressed));

            GameObject debug = Make("LegacyDebugButtons", canvas.transform);
            Widget<Button>("DebugUnlockAll", debug.transform, -800f, -400f, 240f, 60f, "Unlock all").onClick.AddPersistentListener(controller, nameof(LevelSelectController.UnlockAll));
            Widget<Button>("DebugAddStars", debug.transform, -800f, -480f, 240f, 60f, "Add 5 stars").onClick.AddPersistentListener(controller, nameof(LevelSelectController.AddStars), 5);
            Set(controller, "m_debugButtons", debug);
            NotNavigable(canvas);
        }

        /// <summary>The pack panels are used with the pointer; the menus' arrow keys do not reach them.</summary>
        private static void NotNavigable(GameObject root)
        {
            foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(true))
            {
                selectable.navigation = new Navigation { mode = Navigation.Mode.None };
            }
        }

        /// <summary>
        /// A pack panel and the button that shows it (with its badge). The panel's back button is
        /// a Text (its raycast target is on only while the panel is shown) and the ButtonClick the
        /// controller clicks once a pack is chosen; the carousel root holds only the pack buttons.
        /// </summary>
        private static RectTransform PackPanel(string name, Transform canvas, float showY, float panelY, string label, ShowHidePackSelect.Direction direction, Notification.NotificationType badge, out ButtonClick back)
        {
            Button show = Widget<Button>("Show" + name, canvas, 800f, showY, 240f, 60f, label);
            show.gameObject.AddComponent<CanvasGroup>();
            Badge(name + "Badge", show.transform, badge);

            GameObject panel = Make(name + "Panel", canvas, typeof(CanvasGroup), typeof(ShowHidePackSelect));
            Place(panel, 800f, panelY, 300f, 380f);
            var showHide = panel.GetComponent<ShowHidePackSelect>();

            Text backText = Label(name + "Back", panel.transform, "Back");
            backText.raycastTarget = false;
            Place(backText.gameObject, 0f, 160f, 200f, 50f);
            Button backButton = backText.gameObject.AddComponent<Button>();
            back = backText.gameObject.AddComponent<ButtonClick>();

            GameObject carousel = Make(name + "Carousel", panel.transform, typeof(GartaVel.CarouselToggler));
            Place(carousel, 0f, 0f, 300f, 260f);
            GameObject root = Make(name, carousel.transform, typeof(ToggleGroup), typeof(GartaVel.CarouselRotator), typeof(CarouselButtonScroller));
            Place(root, 0f, 0f, 260f, 200f);
            var scroller = root.GetComponent<CarouselButtonScroller>();
            Set(scroller, "m_up", Widget<Button>(name + "Prev", carousel.transform, -80f, -130f, 120f, 50f, "Prev"));
            Set(scroller, "m_down", Widget<Button>(name + "Next", carousel.transform, 80f, -130f, 120f, 50f, "Next"));

            Set(showHide, "m_showButton", show);
            Set(showHide, "m_hideButton", backButton);
            Set(showHide, "m_panelGrid", Animator(panel, "PackPanel"));
            Set(showHide, "m_arrowBackButton", Animator(backText.gameObject, "PackBackButton"));
            Set(showHide, "m_screenRoot", panel);
            Set(showHide, "m_direction", direction);
            Engine.KeepEmpty(showHide, "m_hideButtonX", "m_arrowBackButtonX", "m_screenRootX", "m_enable", "m_enableX");
            return (RectTransform)root.transform;
        }

        /// <summary>A badge: its text, its animator ("ShowNotification", ends with the finished
        /// behaviour) and the Notification of the given type.</summary>
        private static Notification Badge(string name, Transform parent, Notification.NotificationType type)
        {
            Text text = Label(name, parent, "can unlock");
            text.raycastTarget = false;
            Animator(text.gameObject, "Notification");
            var badge = text.gameObject.AddComponent<Notification>();
            Set(badge, "m_notificationType", type);
            return badge;
        }

        // ---- PackManager's prefab (one of Boot's system prefabs) and its pack buttons ----

        /// <summary>PackManager with its two pack button prefabs.</summary>
        private static GameObject PackManagerPrefab()
        {
            GameObject prefab = Prefab("PackManager", typeof(PackManager));
            var manager = prefab.GetComponent<PackManager>();
            Set(manager, "m_levelPackButtonPrefab", PackButtonPrefab("LevelPackButton", typeof(LevelPackButton)));
            Set(manager, "m_themePackButtonPrefab", PackButtonPrefab("ThemePackButton", typeof(ThemePackButton)));
            return prefab;
        }

        /// <summary>
        /// A carousel item: its Button (the pack's click) before its Toggle (on while the item is
        /// centred), so a click on an item that is not centred only centres it. Texts: the name
        /// and "Unlocked" (I2 callbacks OnLocalise / the term), the star cost (OnLocaliseStarCost),
        /// "Coming soon", the buy price, the Selected mark and the SinglePack badge. A level pack
        /// button also shows its three star totals (tens, units) and a pack colour tile.
        /// </summary>
        private static GameObject PackButtonPrefab(string name, System.Type type)
        {
            GameObject prefab = Prefab(name, typeof(Image), typeof(Button), typeof(Toggle), type);
            Place(prefab, 0f, 0f, 260f, 200f);
            var button = (PackButton)prefab.GetComponent(type);
            Transform t = prefab.transform;

            Text nameText = Label("Name", t, "");
            nameText.gameObject.AddComponent<I2.Loc.Localize>().LocalizeEvent.AddPersistentListener(button, nameof(PackButton.OnLocalise));
            Set(button, "m_nameText", nameText);
            Set(button, "m_unlockedText", Label("Unlocked", t, "Pack/Unlocked"));
            Set(button, "m_comingSoonText", Label("ComingSoon", t, "Pack/ComingSoon"));
            Set(button, "m_buyText", Label("Buy", t, ""));

            GameObject starCost = Make("StarCost", t, typeof(CanvasGroup));
            Set(button, "m_starCostGroup", starCost.GetComponent<CanvasGroup>());
            Set(button, "m_starIcon", Picture("StarIcon", starCost.transform));
            Text cost = Label("Cost", starCost.transform, "");
            cost.gameObject.AddComponent<I2.Loc.Localize>().LocalizeEvent.AddPersistentListener(button, nameof(PackButton.OnLocaliseStarCost));
            Set(button, "m_starCostText", cost);

            Set(button, "m_button", prefab.GetComponent<Button>());
            Set(button, "m_selected", Label("Selected", t, "Selected").gameObject);
            Set(button, "m_notification", Badge("Badge", t, Notification.NotificationType.SinglePack));

            if (button is LevelPackButton)
            {
                foreach (string stars in new[] { "Completion", "Moves", "Loops" })
                {
                    Image icon = Picture("Stars" + stars, t);
                    Set(button, "m_stars" + stars, icon);
                    Set(button, "m_stars" + stars + "Tens", Label("Tens", icon.transform, ""));
                    Set(button, "m_stars" + stars + "Units", Label("Units", icon.transform, ""));
                }
                var tile = Make("PackTile", t, typeof(Image), typeof(LevelPackSettings)).GetComponent<LevelPackSettings>();
                Picture("Icon", tile.transform);
                tile.GetComponent<Image>().raycastTarget = false;
                Set(tile, "m_image", tile.GetComponent<Image>());
                Set(button, "m_levelPackSettings", new[] { tile });
            }

            foreach (Text text in prefab.GetComponentsInChildren<Text>(true))
            {
                text.raycastTarget = false;
            }
            NotNavigable(prefab);
            return prefab;
        }
    }
}
