/*
 * Extends PackButton to show the pack's three star totals as tens and units digits beside an icon.
 * It also locks or unlocks each attached LevelPackSettings swatch. Refresh runs the base refresh
 * first, then recolours everything from the current colour set. When animate is true, it tweens
 * with the pack manager's unlock time and easing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelPackButton : PackButton
{
    [SerializeField]
    LevelPackSettings[] m_levelPackSettings;

    [Header("Stars completion")]
    [SerializeField] Image m_starsCompletion;
    [SerializeField] Text m_starsCompletionTens;
    [SerializeField] Text m_starsCompletionUnits;

    [Header("Stars moves")]
    [SerializeField] Image m_starsMoves;
    [SerializeField] Text m_starsMovesTens;
    [SerializeField] Text m_starsMovesUnits;

    [Header("Stars loops")]
    [SerializeField] Image m_starsLoops;
    [SerializeField] Text m_starsLoopsTens;
    [SerializeField] Text m_starsLoopsUnits;

    public override void Refresh(bool animate)
    {
        base.Refresh(animate);

        // Pack must be a LevelPack here, or the cast throws.
        var levelPack = (LevelPack)Pack;

        UpdateStars(m_starsCompletion, m_starsCompletionTens, m_starsCompletionUnits, levelPack.TotalStarsCompletion, animate);
        UpdateStars(m_starsMoves, m_starsMovesTens, m_starsMovesUnits, levelPack.TotalStarsMoves, animate);
        UpdateStars(m_starsLoops, m_starsLoopsTens, m_starsLoopsUnits, levelPack.TotalStarsLoops, animate);

        if (m_levelPackSettings != null)
        {
            for (int i = 0; i < m_levelPackSettings.Length; i++)
            {
                LevelPackSettings settings = m_levelPackSettings[i];
                // A swatch shows its unlocked colour when the pack is unlocked, or when it is
                // still locked but affordable.
                if (m_state == global::Pack.State.Unlocked || CanAfford)
                {
                    settings.Unlock(animate);
                }
                else
                {
                    settings.Lock();
                }
            }
        }
    }

    void UpdateStars(Image image, Text tens, Text units, int stars, bool animate)
    {
        // stars / 10 is already integer division. So 47 shows 4 and 7, while 123 shows 12 in the
        // tens field and 3 in the units field.
        tens.text = Mathf.FloorToInt(stars / 10).ToString();
        units.text = Mathf.FloorToInt(stars % 10).ToString();

        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        // Unlocked or affordable packs use the normal text colour for digits and icon; the rest
        // use the inverse colour.
        Color toColour = IsUnlocked || CanAfford ? colourSet.TextColour : colourSet.InverseTextColour;

        if (animate)
        {
            PackManager packManager = Singleton<PackManager>.Instance;
            float unlockDuration = packManager.UnlockTransitionTime;
            Prime31.ZestKit.EaseType easeType = packManager.UnlockEasing;

            tens.ZKcolorTo(toColour, unlockDuration).setEaseType(easeType).start();
            units.ZKcolorTo(toColour, unlockDuration).setEaseType(easeType).start();
            image.ZKcolorTo(toColour, unlockDuration).setEaseType(easeType).start();
        }
        else
        {
            tens.color = toColour;
            units.color = toColour;
            image.color = toColour;
        }
    }
}
