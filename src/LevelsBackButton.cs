/*
 * Custom keyboard and controller navigation for the levels screen's back button. Down goes to the
 * left pack button while it is shown. Right jumps into the level grid.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelsBackButton : Button
{
    public override UnityEngine.UI.Selectable FindSelectableOnDown()
    {
        LevelsMenuScreen levelsMenuScreen = LevelsMenuScreen.Instance;
        if (levelsMenuScreen.LeftPackButton.gameObject.activeSelf)
        {
            return levelsMenuScreen.LeftPackButton;
        }
        return this;
    }

    public override UnityEngine.UI.Selectable FindSelectableOnRight()
    {
        LevelsMenuScreen levelsMenuScreen = LevelsMenuScreen.Instance;
        // When the left pack button is hidden, moving right returns to whatever was selected
        // before the current selection.
        if (!levelsMenuScreen.LeftPackButton.gameObject.activeSelf)
        {
            return levelsMenuScreen.PrevSelection.GetComponent<Selectable>();
        }

        // Scans column 1 from row 6 down to row 1, so the highest unlocked level wins; it becomes
        // the selected level before being returned.
        for (int y = 6; y > 0; --y)
        {
            Level level = levelsMenuScreen.GetLevel(new Vector2I(1, y));
            if (level != null && level.IsUnlocked)
            {
                levelsMenuScreen.SelectLevel(level);
                return level.LevelButton;
            }
        }
        return this;
    }
}
