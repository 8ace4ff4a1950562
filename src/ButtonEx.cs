using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Some more Button options.
/// </summary>
public class ButtonEx : Button {
    /// <summary>
    /// Extra graphics that follow the button's state colours alongside the main target graphic.
    /// </summary>
    [SerializeField]
    Graphic[] m_additionalTargetGraphics;

    /// <summary>
    /// Toggle on to always block input when the arrow is pressed down.
    /// </summary>
    [SerializeField]
    bool m_downGoesNowhere;

    /// <summary>
    /// Toggle on to always block input when the arrow is pressed up.
    /// </summary>
    [SerializeField]
    bool m_upGoesNowhere;

    protected override void DoStateTransition(Button.SelectionState state, bool instant) {
        base.DoStateTransition(state, instant);

        // Without extra graphics only the base transition runs.
        if(m_additionalTargetGraphics == null)
            return;

        // Any state not listed below tints the extra graphics white.
        var color = Color.white;
        switch(state) {
            case SelectionState.Disabled:
                color = this.colors.disabledColor;
                break;
            case SelectionState.Highlighted:
                color = this.colors.highlightedColor;
                break;
            case SelectionState.Normal:
                color = this.colors.normalColor;
                break;
            case SelectionState.Pressed:
                color = this.colors.pressedColor;
                break;
        }

        for(int i = 0; i < m_additionalTargetGraphics.Length; i++) {
            // Instant transitions snap with zero duration. Otherwise the button's own fadeDuration
            // is used, so all graphics fade together.
            m_additionalTargetGraphics[i].CrossFadeColor(color, instant ? 0.0f : this.colors.fadeDuration, true, true);
        }
    }

    /// <summary>
    /// Handles pressing the up arrow key.
    /// </summary>
    public override Selectable FindSelectableOnUp() {

        // MenuManager may be absent. The blocked sound is then skipped, but navigation still
        // returns null.
        var menuManager = MenuManager.Instance;
        if(m_upGoesNowhere) {
            if(menuManager)
                menuManager.PlayBlocked(Vector2I.up);
            return null;
        }
            
        // A null result means nothing lies above, so the blocked sound plays here as well.
        var selectable = base.FindSelectableOnUp();
        if(selectable == null && menuManager)
            menuManager.PlayBlocked(Vector2I.up);
    
        return selectable;        
    }  
    
    /// <summary>
    /// Handles pressing the down arrow key.
    /// </summary>
    public override Selectable FindSelectableOnDown() {

        var menuManager = MenuManager.Instance;
        if(m_downGoesNowhere) {
            if(menuManager)
                menuManager.PlayBlocked(Vector2I.down);
            return null;
        }

        Selectable selectable = base.FindSelectableOnDown();
        if(selectable == null && menuManager)
            menuManager.PlayBlocked(Vector2I.down);

        return selectable;
    }
}
