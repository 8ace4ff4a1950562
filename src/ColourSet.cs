/*
 * Holds the palette as serialized Inspector fields and hands colours out in three ways: one
 * read-only property per colour, GetColour with a ColourType key that switches to one of ten
 * fields and falls back to white, and index lookups into three arrays (the in-game gradient,
 * level-select colours and level-pack colours). Saved Inspector values override the field
 * initialisers, so the defaults here only apply when the component is first added. Nothing here
 * writes the fields at runtime, so every getter returns the serialized value unchanged.
 */
using UnityEngine;
using UnityEngine.Serialization;

// Component that holds a set of colours so we can access a bunch of different colours by name.
public class ColourSet : MonoBehaviour
{
    // Type of the colour to fetch from the colour set.
    public enum ColourType
    {
        /// <summary>
        /// Unity stores a serialized ColourType field as its number, so renumbering a member would
        /// change which colour existing saved fields select.
        /// </summary>
        BackgroundColour            = 0,
        TextColour                  = 1,
        ProgressColour              = 2,
        LockedLevelButtonColour     = 3, 
        LogoColour                  = 4,
        GroundColour                = 5,
        PlayerColour                = 6,
        MiscDarkColour              = 7,
        CrateDefaultColour          = 8,
        LevelEditorEmptySpaceColour = 9,
        /// <summary>
        /// None sits outside the 0–9 run, and GetColour has no case for it, so it resolves to the
        /// default white.
        /// </summary>
        None = 100
    }

    /// <summary>
    /// FormerlySerializedAs lets data saved under the name m_colours still load into this field.
    /// The default gradient has sixteen entries, so GetColour(int) accepts 0 to 15 unless the
    /// Inspector sets a different length.
    /// </summary>
    [HeaderAttribute("Level colours")]
    [SerializeField]
    [FormerlySerializedAs("m_colours")]
    private Color[]         m_inGameColours = new Color[] 
                            { new Color32(255, 232, 44, 255), new Color32(255, 210, 49, 255), new Color32(253, 189, 52, 255), 
                              new Color32(250, 163, 52, 255), new Color32(247, 148, 51, 255), new Color32(235, 131, 56, 255), 
                              new Color32(223, 114, 58, 255), new Color32(212, 96, 59, 255), new Color32(202, 76, 61, 255), 
                              new Color32(179, 74, 88, 255), new Color32(156, 70, 110, 255), new Color32(133, 66, 131, 255), 
                              new Color32(108, 64, 153, 255), new Color32(92, 58, 144, 255), new Color32(77, 54, 135, 255),
                              new Color32(62, 48, 126, 255) };
    /// <summary>
    /// Six entries by default; GetLevelSelectColour reads this array from the end backwards.
    /// </summary>
    [SerializeField]
    private Color[]         m_levelSelectColours = new Color[6];
    /// <summary>
    /// Five entries by default, read front to back by GetLevelPackColour.
    /// </summary>
    [SerializeField]
    private Color[]         m_levelPackColours = new Color[5];

    [SerializeField]
    private Color           m_beatTargetSuccessColour = Color.white;
    [SerializeField]
    private Color           m_playerColour = Color.white;
    [SerializeField]
    private Color           m_groundColour = Color.white;
    /// <summary>
    /// The default grey here matches the default of m_lockedLevelButtonColour, so the two look
    /// alike until either is changed in the Inspector.
    /// </summary>
    [SerializeField]
    private Color           m_crateDefaultColour = new Color32(116, 120, 124, 255);
    [SerializeField]
    private Color           m_crateChordLinkColour = Color.white;


    [HeaderAttribute("Fx colours")]
    [SerializeField]
    private Color           m_beatTargetPingColour = Color.white;
    [SerializeField]
    private Color           m_loopFxColour = Color.white;
    [SerializeField]
    private Color           m_sequencerColour = Color.white;

    [HeaderAttribute("Button colours")]
    [SerializeField]
    private Color           m_buttonNormalColour = new Color32(255, 255, 255, 70);
    [SerializeField]
    private Color           m_buttonHighlightedColour = new Color32(245, 245, 245, 255);
    /// <summary>
    /// The field name ends in Color while its property ends in Colour; renaming the field would
    /// drop its saved Inspector value unless FormerlySerializedAs is added.
    /// </summary>
    [SerializeField]
    private Color           m_buttonPressedColor = new Color32(200, 200, 200, 255);
    [SerializeField]
    private Color           m_buttonDisabledColor = new Color32(255, 255, 255, 70);

    [SerializeField]
    private Color           m_toggleOnColour = new Color32(255, 255, 255, 255);
    [HeaderAttribute("Text")]
    [SerializeField]
    private Color           m_textColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    [SerializeField]
    private Color           m_inverseTextColour = new Color(0.0f, 0.0f, 0.0f, 1.0f);

    [HeaderAttribute("Misc colours")]
    [SerializeField] [Tooltip("Beat X and extended lines")]
    private Color           m_miscDarkColours = Color.black;
    /// <summary>
    /// This has no property of its own, so GetColour(ColourType.ProgressColour) is the only way to
    /// read it.
    /// </summary>
    [SerializeField]
    private Color           m_progressColour = new Color32(102, 102, 102, 255);
    [SerializeField]
    private Color           m_progressFlashColour = Color.white;
    /// <summary>
    /// FormerlySerializedAs keeps values saved under the name Background loading into this field.
    /// </summary>
    [SerializeField] [FormerlySerializedAs("Background")]
    private Color           m_backgroundColour = Color.black;
    
    [SerializeField]
    private Color           m_lockedLevelButtonColour = new Color32(116, 120, 124, 255);
    [SerializeField]
    private Color           m_levelPackLockedColour = new Color32(40, 41, 43, 255);
    [SerializeField]
    private Color           m_starsColour = new Color32(200, 200, 200, 255);
    /// <summary>
    /// The alpha of 64 makes the default locked-theme colour translucent, unlike most other
    /// defaults here, which are opaque.
    /// </summary>
    [SerializeField]
    private Color           m_themeLockedColour = new Color32(156, 156, 156, 64);
    [SerializeField]
    private Color           m_logoColour = new Color32(255, 255, 255, 255);

    [HeaderAttribute("Level editor colours")]
    [SerializeField]
    private Color           m_levelEditorEmptySpaceColour = new Color32(255, 255, 255, 255);

    [HeaderAttribute("Camera fx settings")]
    [SerializeField]
    private float           m_levelSelectGlowIntensity = 0.10f;
    [SerializeField]
    private float           m_glowIntensity = 1.0f;
    [SerializeField]
    private float           m_blurAmount = 0.7f;

    public Color            CrateDefaultColour          { get { return m_crateDefaultColour; } }
    public Color            CrateChordLinkColour        { get { return m_crateChordLinkColour; } }
    public Color            BeatTargetSuccessColour     { get { return m_beatTargetSuccessColour; } }
    public Color            BeatTargetPingColour        { get { return m_beatTargetPingColour; } }
    public Color            LoopFxColour                { get { return m_loopFxColour; } }
    public Color            SequencerColour             { get { return m_sequencerColour; } }

    /// <summary>
    /// ProgressFlashColour has no ColourType member, so GetColour cannot return it.
    /// </summary>
    public Color            ProgressFlashColour         { get { return m_progressFlashColour; } }

    public Color            PlayerColour                { get { return m_playerColour; } }
    public Color            GroundColour                { get { return m_groundColour; } }

    public Color            MiscDarkColours             { get { return m_miscDarkColours; } }

    public Color            BackgroundColour            { get { return m_backgroundColour; } }
    public Color            LockedLevelButtonColour     { get { return m_lockedLevelButtonColour; } }

    public Color            TextColour                  { get { return m_textColour; } }
    public Color            InverseTextColour           { get { return m_inverseTextColour; } }

    public Color            ButtonNormalColour          { get { return m_buttonNormalColour; } }
    public Color            ButtonHighlightedColour     { get { return m_buttonHighlightedColour; } }
    public Color            ButtonPressedColour         { get { return m_buttonPressedColor; } }
    public Color            ButtonDisabledColour        { get { return m_buttonDisabledColor; } }

    public Color            ToggleOnColour              { get { return m_toggleOnColour; } }

    public Color            StarsColour                 { get { return m_starsColour; } }

    public Color            LevelPackLockedColour       { get { return m_levelPackLockedColour; } }
    public Color            ThemeLockedColour           { get { return m_themeLockedColour; } }

    public Color            LogoColour                  { get { return m_logoColour; } }

    public float            LevelSelectGlowIntensity    { get { return m_levelSelectGlowIntensity; } }
    public float            GlowIntensity               { get { return m_glowIntensity; } }
    public float            BlurAmount                  { get { return m_blurAmount; } }

    /// <summary>
    /// Maps each named ColourType to its field, going through the matching property where one
    /// exists. Any value without a case, such as None or (ColourType)100, returns Color.white
    /// rather than throwing.
    /// </summary>
    public Color            GetColour(ColourType type)
                            {
                                switch (type)
                                {
                                    case ColourType.BackgroundColour:
                                        return BackgroundColour;
                                    case ColourType.TextColour:
                                        return TextColour;
                                    case ColourType.ProgressColour:
                                        return m_progressColour;
                                    case ColourType.LockedLevelButtonColour:
                                        return LockedLevelButtonColour;
                                    case ColourType.LogoColour:
                                        return LogoColour;
                                    case ColourType.GroundColour:
                                        return GroundColour;
                                    case ColourType.PlayerColour:
                                        return PlayerColour;
                                    case ColourType.MiscDarkColour:
                                        return MiscDarkColours;
                                    case ColourType.CrateDefaultColour:
                                        return CrateDefaultColour;
                                    case ColourType.LevelEditorEmptySpaceColour:
                                        return m_levelEditorEmptySpaceColour;
                                    default:
                                        return Color.white;
                                }
                            }

    /// <summary>
    /// Direct index into the gradient with no bounds check: with the sixteen default entries, y =
    /// 15 returns the last colour and y = 16 throws IndexOutOfRangeException.
    /// </summary>
    public Color            GetColour(int y)
                            {
                                return m_inGameColours[ y ];
                            }
    
    public Color            GetLevelSelectColour(int y)
                            {
                                // Reverses the index: with six entries, y = 0 reads index 5 and y
                                // = 5 reads index 0, while y = 6 gives index -1 and throws.
                                return m_levelSelectColours[m_levelSelectColours.Length - y - 1];
                            }
    public Color            GetLevelPackColour(int y)
                            {
                                // Plain index: with the five default entries, valid values of y
                                // are 0 to 4.
                                return m_levelPackColours[y];
                            }
}
