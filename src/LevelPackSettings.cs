/*
 * Colours one level-pack swatch: the locked colour when locked, or the colour set's level-pack
 * colour at m_colourSetIndex when unlocked. Its child Text and icon get the inverse or normal text
 * colour to match. It reapplies all of this on each AnimateColours event, registered in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelPackSettings : MonoBehaviour
{
    [SerializeField]
    int m_colourSetIndex;
    [SerializeField]
    Image m_image;

    bool m_locked;
    Text m_text;
    Image m_icon;

    public void Lock()
    {
        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        m_image.color = colourSet.LevelPackLockedColour;
        m_locked = true;
    }

    public void Unlock(bool animate)
    {
        // Only the swatch image changes here; text and icon colours follow on the next
        // AnimateColours call.
        Color unlockedColour = Singleton<PackManager>.Instance.CurrentColourSet.GetLevelPackColour(m_colourSetIndex);
        if (animate)
        {
            m_image.ZKcolorTo(unlockedColour, Singleton<PackManager>.Instance.UnlockTransitionTime).start();
        }
        else
            m_image.color = unlockedColour;

        m_locked = false;
    }

    void Awake()
    {
        Lock();
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

        m_image = GetComponent<Image>();
        m_text = GetComponentInChildren<Text>();
        // The first child must exist and carry the icon Image, or GetChild throws.
        Transform iconTransform = transform.GetChild(0);
        m_icon = iconTransform.GetComponent<Image>();

        OnAnimateColours(0f);
    }

    void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        // During teardown the EventManager may already be destroyed, so the callback is removed
        // only while it still exists.
        if (eventManager)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
        }
    }

    void OnAnimateColours(object userdata)
    {
        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;

        if (m_text)
        {
            m_text.color = m_locked ? colourSet.InverseTextColour : colourSet.TextColour;
        }
        if (m_icon)
        {
            m_icon.color = m_locked ? colourSet.InverseTextColour : colourSet.TextColour;
        }

        Color toColour = m_locked ? colourSet.LevelPackLockedColour : colourSet.GetLevelPackColour(m_colourSetIndex);
        // Applied instantly, which cuts short any colour tween Unlock started.
        m_image.color = toColour;
    }
}
