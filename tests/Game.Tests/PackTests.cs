/*
 * Buys level and theme packs with stars through the menu panels. Each test then checks the star
 * balance, the pack flags, the saved choices, and what the screen and UI components show. Star
 * counts are set at the start, so each test's numbers follow from the costs seen: 6 stars for the
 * Advanced level pack and 3 for the Neon theme.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Packs bought with stars from their panels, themes, badges and the legacy grid's debug actions.</summary>
    public class PackTests
    {
        /// <summary>
        /// The current star balance, read from the save controller.
        /// </summary>
        private static int Stars { get { return SaveController.Instance.GetInt(SaveController.Keys.TotalStars); } }

        /// <summary>
        /// The Advanced pack, reached through the Chords level that belongs to it.
        /// </summary>
        private static LevelPack Advanced { get { return Resources.Load<LevelData>("Levels/Chords").Pack; } }

        [Fact]
        public void ALockedPackIsBoughtWithEnoughStarsAndItsLevelsOpen()
        {
            Play.ToMainMenu(stars: 7);
            Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacksNext", "wait 1");
            string screen = Play.Screen();
            // With 7 stars the panel offers the 6-star unlock. The screen text serves as the
            // assertion's failure message.
            Assert.True(screen.Contains("Pack/Advanced \"Advanced Unlock for 6 can unlock"), screen);
            Play.Run("click LevelPacks/Pack/Advanced", "wait 1");
            Assert.True(Advanced.IsFlagSet(Pack.Flags.Unlocked));
            // Buying leaves 7 − 6 = 1 star, and the bought pack becomes the current one.
            Assert.Equal(1, Stars);
            Assert.Equal("Pack/Advanced", SaveController.Instance.GetString(SaveController.Keys.CurrentLevelPack));
            Play.Run("wait 2");
            Play.Open("Levels", "Levels");
            // The new pack's first level is playable, and its second shows as off.
            Play.Until(() => Play.Screen().Contains("[Level(1,1) \"1 1\"] [Level(2,1) \"2 1\" (off)]"));
            Assert.Equal("Chords", Object.FindObjectsOfType<Level>().First(l => l.name == "Level(1,1)").LevelResource.name);
            // PrevPack and NextPack swap the tiles between the Starter and Advanced packs' levels.
            Play.Run("click PrevPack", "wait 2");
            Assert.Equal("Starter1", Object.FindObjectsOfType<Level>().First(l => l.name == "Level(1,1)").LevelResource.name);
            Play.Run("click NextPack", "wait 2");
            Play.Run("click Level(1,1)");
            Play.Until(() => LevelController.Instance.HasGameStarted && LevelController.Instance.LevelData.name == "Chords");
        }

        [Fact]
        public void APackIsRefusedWhenTheStarsAreShort()
        {
            Play.ToMainMenu(stars: 5);
            // Five stars is one short of the 6 the pack costs.
            Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacksNext", "wait 1", "click LevelPacks/Pack/Advanced", "wait 1");
            Assert.False(Advanced.IsFlagSet(Pack.Flags.Unlocked));
            Assert.Equal(5, Stars);
            // The balance is kept, and no next pack is returned for the selected one.
            Assert.False(PackManager.Instance.GetNextLevelPack(PackManager.Instance.SelectedLevelPack, true) != null);
        }

        [Fact]
        public void ABoughtThemeChangesTheColoursAndALockedOneIsNotUsed()
        {
            Play.ToMainMenu(stars: 3);
            ColourSet classic = PackManager.Instance.CurrentColourSet;
            var background = Host.GameHost.Find("MainMenu/Background").GetComponent<UnityEngine.UI.Image>();
            var levels = Host.GameHost.Find("Levels").GetComponent<UnityEngine.UI.Button>();
            Assert.Equal(classic.BackgroundColour, background.color);
            Play.Open("Settings", "Settings");
            // A locked theme chosen in Settings is not applied.
            Play.Run("click Theme/Neon", "wait 1");
            Assert.Same(classic, PackManager.Instance.CurrentColourSet);
            // Buying Neon from the theme panel spends all 3 stars and applies the theme.
            Play.Run("press esc", "wait 2", "click ShowThemePacks", "wait 1", "click ThemePacksNext", "wait 1", "click ThemePacks/Neon", "wait 2");
            Assert.Equal(0, Stars);
            Assert.NotSame(classic, PackManager.Instance.CurrentColourSet);
            Assert.Equal("Neon", SaveController.Instance.GetString(SaveController.Keys.CurrentThemePack));
            // The new colour set reaches the camera, the menu background image and the Levels
            // button's normal colour, which must differ from the classic one.
            Assert.Equal(PackManager.Instance.CurrentColourSet.BackgroundColour, Camera.main.backgroundColor);
            Assert.Equal(PackManager.Instance.CurrentColourSet.BackgroundColour, background.color);
            Assert.Equal(PackManager.Instance.CurrentColourSet.ButtonNormalColour, levels.colors.normalColor);
            Assert.NotEqual(classic.ButtonNormalColour, levels.colors.normalColor);
        }

        [Fact]
        public void TheBadgesShowWhenAPackCanBeBoughtAndTheCostFromTheFirstShowing()
        {
            Play.ToMainMenu(stars: 3);
            var badges = Object.FindObjectsOfType<Notification>();
            // At 3 stars the theme badge shows, because Neon costs 3. The level-pack badge stays
            // hidden, because Advanced costs 6.
            Assert.Contains(badges, b => b.name == "ThemesBadge" || b.transform.parent.name == "ShowThemePacks");
            Assert.DoesNotContain(badges, b => b.transform.parent.name == "ShowLevelPacks");
            Play.Run("click ShowLevelPacks", "wait 1");
            // When stars are short, the panel states the cost as "Earn 6 to unlock" from its first
            // showing.
            Assert.Contains("[  Pack/Advanced \"Advanced Earn 6 to unlock", Play.Screen());
        }

        [Fact]
        public void TheLegacyGridsDebugActionsUnlockLevelsAddStarsAndCycleTheEffects()
        {
            Play.ToMainMenu();
            // The balance after DebugAddStars is expected to be 5.
            Play.Run("click DebugAddStars", "wait 0.5");
            Assert.Equal(5, Stars);
            // Unlock all opens levels inside the Starter pack, checked here on Starter3, but not
            // the locked Advanced pack.
            Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacks/Pack/Starter", "wait 3", "click DebugUnlockAll", "wait 1");
            Assert.True(Resources.Load<LevelData>("Levels/Starter3").IsUnlocked);
            Assert.False(Advanced.IsFlagSet(Pack.Flags.Unlocked));
            int fx = SaveController.Instance.CurrentFxLevel;
            Play.Run("click ToggleEffects", "wait 0.5");
            // The effects level cycles 1, 2, 3, 1: fx % 3 + 1 turns 2 into 3 and 3 into 1.
            Assert.Equal(fx % 3 + 1, SaveController.Instance.CurrentFxLevel);
        }

        [Fact]
        public void AfterAPackOrAThemeIsChosenByKeysTheFocusIsOnAShownControl()
        {
            Play.ToMainMenu(stars: 9);
            // With 9 stars, Advanced at 6 and then Neon at 3 are both bought by selecting and
            // pressing Enter, leaving 0.
            Play.Run("click ShowLevelPacks", "wait 1", "click LevelPacksNext", "wait 1", "select LevelPacks/Pack/Advanced", "press enter", "wait 4");
            Assert.True(Advanced.IsFlagSet(Pack.Flags.Unlocked));
            Play.Run("click ShowThemePacks", "wait 1", "click ThemePacksNext", "wait 1", "select ThemePacks/Neon", "press enter", "wait 4");
            Assert.Equal("Neon", SaveController.Instance.GetString(SaveController.Keys.CurrentThemePack));
            // After the purchases the focus is back on the Levels button.
            Assert.Contains("Selected: Levels", Play.Screen());
            Play.Run("press down", "wait 0.3", "press enter");
            Play.Until(() => Play.Screen().Contains("Menu Settings:") && !MenuManager.Instance.IsAnimating);
            // In Settings, down selects the theme row and left switches back to Classic; the focus
            // stays on Theme.
            Play.Run("press down", "wait 0.3", "press left", "wait 4");
            Assert.Equal("Classic", SaveController.Instance.GetString(SaveController.Keys.CurrentThemePack));
            Assert.Contains("Selected: Theme", Play.Screen());
            // One row further down opens the reset popup.
            Play.Run("press down", "wait 0.3", "press enter", "wait 1");
            Assert.Contains("Popup: \"Reset all progress?\"", Play.Screen());
        }
    }
}
