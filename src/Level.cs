/*
 * Turns one level-select grid cell into a clickable entry for one level. It works out its own grid
 * coordinates from its RectTransform position and labels itself with them in Awake. A click passes
 * its LevelData to the "Levels" menu screen. Reset paints the cell in the locked, incomplete
 * colours and disables the button. Init then recolours the cell from the data's unlock, completion
 * and par state and picks the background from the cell's row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Level : MonoBehaviour
{
    //
    // Declarations
    //

    [Header("Level settings")]
    [SerializeField]
    LevelData m_levelResource;
    [SerializeField]
    bool m_initiallyUnlocked;

    [Header("UI")]
    [SerializeField]
    Text m_xText;
    [SerializeField]
    Text m_yText;
    [SerializeField]
    Image m_cross;
    [SerializeField]
    Image m_movesPar;
    [SerializeField]
    Image m_sequencerLoopsPar;
    [SerializeField]
    Image m_levelCompleteImage;
    [SerializeField]
    Image m_image;

    [SerializeField]
    Button m_button;

    //
    // Properties
    //

    public Vector2I Position
    {
        get
        {
            // Worked example: localPosition (0,0) becomes (450,450), and 450/180 = 2.5 truncates
            // to 2, so the cell is (3,3). (-450,-450) maps to (1,1). The cast truncates toward
            // zero.
            Vector3 pos = (transform as RectTransform).localPosition;
            pos += new Vector3(450.0f, 450.0f); // Bottom-left of grid. Offset to lower left corner of each tile.
            return new Vector2I((int)(pos.x / 180.0f) + 1, (int)(pos.y / 180.0f) + 1);
        }
    }

    public LevelData LevelResource { get { return m_levelResource; } set { m_levelResource = value; } }

    /// <summary>
    /// A cell with no LevelData always counts as incomplete.
    /// </summary>
    public bool IsComplete { get { return m_levelResource != null && m_levelResource.IsComplete; } }
    /// <summary>
    /// The inspector flag unlocks the cell whatever the data says. With no data and the flag off,
    /// the cell stays locked.
    /// </summary>
    public bool IsUnlocked { get { bool unlocked = m_levelResource != null ? m_levelResource.IsUnlocked : false; return m_initiallyUnlocked || unlocked; } }

    public LevelButton LevelButton { get; private set; }

    //
    // LevelSelect interface
    //

    public void Unlock()
    {
        // Without data this does nothing. The inspector flag is never changed here.
        if (m_levelResource != null)
            m_levelResource.Unlock(true);
    }

    public void Reset()
    {
        if (m_button)
            m_button.interactable = false;

        // Reset uses only the inverse text colour and the locked background, so it ignores the
        // unlock and completion state that Init reads.
        ColourSet cs = Singleton<PackManager>.Instance.CurrentColourSet;

        // Incomplete level colour.
        Color fillColour = cs.InverseTextColour;
        m_xText.color = fillColour;
        m_yText.color = fillColour;
        m_cross.color = fillColour;
        m_levelCompleteImage.color = fillColour;
        m_movesPar.color = fillColour;
        m_sequencerLoopsPar.color = fillColour;
        m_image.color = cs.LockedLevelButtonColour;

        // Indicate if moves/sequencer loops are available in the save data.
        bool showMoves = m_levelResource != null ? m_levelResource.ShowMovesProgress : true;
        bool showLoops = m_levelResource != null ? m_levelResource.ShowLoopsProgress : true;
        m_movesPar.gameObject.SetActive(showMoves);
        m_sequencerLoopsPar.gameObject.SetActive(showLoops);
    }

    public void Init()
    {
        // The button is clickable only while IsUnlocked holds, so Load can't be reached on a
        // locked cell.
        if (m_button)
            m_button.interactable = IsUnlocked;

        ColourSet cs = Singleton<PackManager>.Instance.CurrentColourSet;
        Color c = cs.TextColour;
        Color i = cs.InverseTextColour;

        Color fillColour = IsComplete ? c : i;
        m_xText.color = fillColour;
        m_yText.color = fillColour;
        m_cross.color = fillColour;
        m_levelCompleteImage.color = fillColour;

        // Each par icon is lit only when its helper reports under par. Locked or data-less cells
        // always stay unlit.
        m_movesPar.color = IsUnderParMoves() ? c : i;
        m_sequencerLoopsPar.color = IsUnderParSequencerLoops() ? c : i;

        // Rows are 1-based, so row 1 reads level-select colour index 0.
        c = cs.GetLevelSelectColour(Position.y - 1);
        m_image.color = c;
    }

    //
    // Message handlers
    //

    void Awake()
    {
        // The labels are set once, from the position the cell has at Awake. Moving the cell later
        // does not relabel it.
        m_xText.text = Position.x.ToString();
        m_yText.text = Position.y.ToString();

        m_button.onClick.AddListener(Load);

        this.LevelButton = GetComponent<LevelButton>();
    }

    void Load()
    {
        // Cells without data ignore clicks, and no click event is broadcast for them.
        if (m_levelResource == null)
            return;

        LevelsMenuScreen levelsMenu = MenuManager.Instance.GetMenuScreen("Levels") as LevelsMenuScreen;
        Debug.Assert(levelsMenu != null);
        levelsMenu.Load(LevelResource);

        // The UI click event goes out after the level has been handed to the menu screen.
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
    }

    private bool IsUnderParMoves()
    {
        // Locked or data-less cells report false, so their icons take the inverse colour in Init.
        if (!IsUnlocked || m_levelResource == null)
            return false;

        return m_levelResource.IsUnderParMoves();
    }

    private bool IsUnderParSequencerLoops()
    {
        if (!IsUnlocked || m_levelResource == null)
            return false;

        return m_levelResource.IsUnderParSequencerLoops();
    }
}
