using UnityEngine.UI;

/// <summary>
/// Overrides button navigation for the Level component / on a Level grid element, to try to create a good user experience out of 
/// navigating difficult level selection UIs.
/// 
/// For auto generated, procedural UIs, it's hard to account for the layout, navigation definitely needs to be done in code.
/// This is a good example of how to implement flexible layout (i.e. level select has a different shape every time).
/// </summary>
[UnityEngine.RequireComponent(typeof(Level))]
public class LevelButton : Button {
    /// <summary>
    /// The grid position and lock state come from the Level on the same object.
    /// </summary>
    Level m_level;
    
    protected override void Awake() {
        base.Awake();

        m_level = GetComponent<Level>();
    }

    /// <summary>
    /// Scans with increasing y from Position + Vector2I.down and returns the first unlocked level.
    /// Missing or locked cells are skipped.
    /// </summary>
    public override Selectable FindSelectableOnUp() {        
        
        // Search collection to the side for the selectable element list.
        // If there are locked levels between then, they are skipped over.
        var screen = LevelsMenuScreen.Instance;
        Level above = null;

        Vector2I pos = m_level.Position + Vector2I.down;
        // The scan stops at y = 16, so rows at 16 or beyond are never reached.
        while(pos.y < 16) {
            var level = screen.GetLevel(pos);
            if(level != null && level.IsUnlocked) {
                above = level;
                break;
            }

            pos.y++;
        }

        // Doesn't exist / is locked.
        if(above == null) {
            MenuManager.Instance.PlayBlocked(Vector2I.up);
            // Returning this keeps the selection where it is, and the blocked sound plays instead
            // of a move.
            return this;
        }
        else {
            // Tell input extensions we handled cursor movement, make sure it snaps to the correct location and selection.
            LevelsMenuScreen.Instance.SelectLevel(above);

            return above.LevelButton;
        }
    }

    /// <summary>
    /// Mirrors Up, scanning with decreasing y from Position + Vector2I.up down to row 0.
    /// </summary>
    public override Selectable FindSelectableOnDown() {
        
        // Search collection to the side for the selectable element list.
        // If there are locked levels between then, they are skipped over.
        var screen = LevelsMenuScreen.Instance;
        Level below = null;

        Vector2I pos = m_level.Position + Vector2I.up;
        while(pos.y >= 0) {
            var level = screen.GetLevel(pos);
            if(level != null && level.IsUnlocked) {
                below = level;
                break;
            }

            pos.y--;
        }

        // Doesn't exist / is locked.
        if(below == null) {
            MenuManager.Instance.PlayBlocked(Vector2I.down);
            return this;
        }
        else {
            // Tell input extensions we handled cursor movement, make sure it snaps to the correct location and selection.
            LevelsMenuScreen.Instance.SelectLevel(below);

            return below.LevelButton;
        }
    }

    /// <summary>
    /// Scans with decreasing x to column 0. With nothing unlocked, focus moves to the left pack
    /// button if active, otherwise the back button, with no blocked sound.
    /// </summary>
    public override Selectable FindSelectableOnLeft() {
        
        // Search collection to the side for the selectable element list.
        // If there are locked levels between then, they are skipped over.
        var screen = LevelsMenuScreen.Instance;
        Level left = null;

        Vector2I pos = m_level.Position + Vector2I.left;
        while(pos.x >= 0) {
            var level = screen.GetLevel(pos);
            if(level != null && level.IsUnlocked) {
                left = level;
                break;
            }

            pos.x--;
        }

        // Doesn't exist / is locked.
        if(left == null) {
            if(screen.LeftPackButton.gameObject.activeSelf) {
                return screen.LeftPackButton;
            }
            else {
                return screen.BackButton;
            }
        }
        else {
            // Tell input extensions we handled cursor movement, make sure it snaps to the correct location and selection.
            LevelsMenuScreen.Instance.SelectLevel(left);

            return left.LevelButton;
        }
    }

    /// <summary>
    /// Scans with increasing x while x &lt; 16, so columns at 16 or beyond are never reached.
    /// </summary>
    public override Selectable FindSelectableOnRight() {
        
        // Search collection to the side for the selectable element list.
        // If there are locked levels between then, they are skipped over.
        var screen = LevelsMenuScreen.Instance;
        Level right = null;

        Vector2I pos = m_level.Position + Vector2I.right;
        while(pos.x < 16) {
            var level = screen.GetLevel(pos);
            if(level != null && level.IsUnlocked) {
                right = level;
                break;
            }

            pos.x++;
        }

        // Doesn't exist / is locked.
        if(right == null) {
            // Arrow right on a level button has two possible behaviours. If we are at the end of the row, then navigate to a next pack, which might exist. Tested UX behaviour.
            // Otherwise the level is locked, and the player hasn't got to an empty selectable element yet, so blocked input sound is appropriate. Don't navigate to pack (yet).
            if(screen.RightPackButton.gameObject.activeSelf) {
                return screen.RightPackButton;
            }
            else {
                MenuManager.Instance.PlayBlocked(Vector2I.right);
                return this;
            }
        }
        else {
            LevelsMenuScreen.Instance.SelectLevel(right);
            return right.LevelButton;
        }
    }
}
