/*
 * A UI button for one level or theme pack that shows its lock state, star cost and price text and
 * handles selecting or buying the pack. Init binds the pack, derives the starting state through
 * Reset and hooks up the click handler. SetState stores the state, and Refresh redraws texts and
 * colours for Locked, ComingSoon or Unlocked, fading colours in when a pack is unlocked with
 * animation. Buttons added through AddDummy receive every state, selection, enable and carousel
 * change of their owner. A click selects an unlocked pack, or spends stars on a locked one when
 * the saved total covers the cost, and store purchase results arrive through UnlockPurchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Prime31.ZestKit;

public abstract class PackButton : MonoBehaviour
{
    [SerializeField]
    private Text m_nameText;

    [SerializeField]
    private CanvasGroup m_starCostGroup;

    [SerializeField]
    private Text m_starCostText;

    [SerializeField]
    private Text m_buyText;

    [SerializeField]
    private Text m_comingSoonText;

    [SerializeField]
    private Text m_unlockedText;

    [SerializeField]
    private Text m_earnText;

    [SerializeField]
    private Button m_button;

    [SerializeField]
    private Image m_starIcon;

    [SerializeField]
    private GameObject m_selected;

    [SerializeField]
    private ParticleSystem m_selectedFx;

    [SerializeField]
    private GameObject m_spinner;

    [SerializeField]
    private CanvasGroup m_group;

    [SerializeField]
    private Notification m_notification;

    /// <summary>
    /// Created in Init; every method that loops over it needs Init to have run.
    /// </summary>
    protected List<PackButton> m_dummies;
    protected Pack.State m_state;

    private Toggle m_toggle;
    private GartaVel.CarouselToggler m_carousel;

    /// <summary>
    /// While set, OnButtonClicked ignores clicks on a locked pack; UnlockPurchase clears it.
    /// </summary>
    private bool m_purchaseInProgress;

    private I2.Loc.Localize m_starCostLocalize;

    /// <summary>
    /// True only for a locked pack whose saved star total reaches the cost: 30 stars against a cost
    /// of 25 gives true, and an unlocked or coming-soon pack gives false whatever the stars.
    /// </summary>
    public bool CanAfford
    {
        get
        {
            int totalStars = Singleton<SaveController>.Instance.GetInt(SaveController.Keys.TotalStars);
            bool hasStars = totalStars >= Pack.StarCost;
            return m_state == Pack.State.Locked && hasStars;
        }
    }
    public Pack Pack { get; private set; }
    public bool IsUnlocked { get { return m_state == Pack.State.Unlocked; } }
    public bool IsComingSoon { get { return m_state == Pack.State.ComingSoon; } }

    public void SetEnabled(bool enabled)
    {
        for (int i = 0; i < m_dummies.Count; ++i)
        {
            m_dummies[i].SetEnabled(enabled);
        }

        // Only the group object is toggled; the button's own GameObject keeps its active state.
        m_group.gameObject.SetActive(enabled);
    }

    public void RefreshCarousel(GartaVel.CarouselToggler carousel, ToggleGroup toggleGroup)
    {
        // Pass onto any dummies
        for (int i = 0; i < m_dummies.Count; ++i)
        {
            m_dummies[i].RefreshCarousel(carousel, toggleGroup);
        }

        m_carousel = carousel;
        // Dummies had their toggle disabled in Init, so they never join the toggle group.
        if(m_toggle.enabled)
        {
            m_toggle.group = toggleGroup;
        }

        if (m_notification)
        {
            m_notification.OnStarsUpdated();
        }
    }

    /// <summary>
    /// Returns false and changes nothing when the product id is not this pack's; a matching id
    /// returns true whether the purchase succeeded or failed.
    /// </summary>
    public bool UnlockPurchase(string productId, bool success)
    {
        if(!productId.Equals(Pack.UnityProductId))
        {
            return false;
        }

        Debug.Assert(m_purchaseInProgress);

        m_purchaseInProgress = false;
        m_spinner.SetActive(false);
        m_group.alpha = 1.0f;

        if (success)
        {
            // The button's state changes before Pack.Unlock runs and before the PackManager is
            // told of the purchase.
            SetState(Pack.State.Unlocked, animate: true);
            Pack.Unlock();
            Singleton<PackManager>.Instance.OnPackPurchased();
        }
        else
        {
            // On failure the pack stays Locked, though the spinner and group alpha were already
            // restored above.
            Debug.LogWarning(string.Format("Failed to purchase pack {0}", Pack.Name));
        }

        return true;
    }

    public void AddDummy(PackButton packButton)
    {
        m_dummies.Add(packButton);
    }

    /// <summary>
    /// Refreshes the name and buy texts, then sets the resolved name as Localize.MainTranslation so
    /// the localise callback outputs it.
    /// </summary>
    public void OnLocalise()
    {
        RefreshIAP();
        I2.Loc.Localize.MainTranslation = m_nameText.text;
    }

    /// <summary>
    /// Takes the translation the localiser produced, fills its {0} with the star cost and hands it
    /// back.
    /// </summary>
    public void OnLocaliseStarCost()
    {
        if (Pack == null)
        {
            return;
        }

        string translation = I2.Loc.Localize.MainTranslation;
        RefreshStarCost(ref translation);
        I2.Loc.Localize.MainTranslation = translation;
    }

    public void RefreshIAP()
    {
        if (Pack == null)
        {
            return;
        }

        // The price is a fixed string that fills the {0} of the Pack/Buy translation.
        string cost = "$0.99";

        string packName = Pack.Name;
        // Names starting with "Pack/" are looked up as localisation terms and shown as "??" when
        // no translation exists; other names are shown as written.
        if (packName.StartsWith("Pack/"))
        {
            //find translation for our pack
            packName = I2.Loc.LocalizationManager.GetTermTranslation(packName);
            if (string.IsNullOrEmpty(packName))
            {
                packName = "??";
            }
        }

        string buyText = I2.Loc.LocalizationManager.GetTermTranslation("Pack/Buy");
        buyText = string.Format(buyText, cost);
        
        m_nameText.text = packName;
        m_buyText.text = buyText;
    }

    /// <summary>
    /// A ComingSoon pack stays ComingSoon even with the Unlocked flag set. Any other pack with the
    /// flag becomes Unlocked, and without the flag it takes InitialState: Locked plus the flag
    /// gives Unlocked.
    /// </summary>
    public void Reset()
    {
        // Default pack
        Pack.State state = (Pack.InitialState != global::Pack.State.ComingSoon && Pack.IsFlagSet(global::Pack.Flags.Unlocked))
                         ? global::Pack.State.Unlocked
                         : Pack.InitialState;
        SetState(state, animate: false);
        SetSelected(false, false);
    }

    /// <summary>
    /// Must be the first call on a new button. A dummy gets its toggle disabled and switched off
    /// and joins no group, so it only mirrors its owner.
    /// </summary>
    public void Init(Pack pack, ToggleGroup toggleGroup, bool dummy = false)
    {
        Pack = pack;

        m_dummies = new List<PackButton>();

        RefreshIAP();

        m_starCostLocalize = m_starCostText.GetComponent<I2.Loc.Localize>();

        // Reset runs before m_toggle is fetched, so its SetSelected call skips the toggle through
        // the null check there.
        Reset();

        m_selected.SetActive(false);
        m_toggle = GetComponent<Toggle>();

        if(dummy)
        {
            m_toggle.enabled = false;
            m_toggle.isOn = false;
        }
        else
        {
            m_toggle.group = toggleGroup;
        }

        m_button.onClick.AddListener(OnButtonClicked);
    }

    public void SetSelected(bool selected, bool playFx)
    {
        m_selected.SetActive(selected);

        // Also false for dummies, which therefore only show the selected marker and play no
        // effect.
        if (m_toggle && m_toggle.enabled)
        {
            m_toggle.isOn = selected;
            if(playFx)
            {
                m_selectedFx.Play();
            }
        }

        for (int i = 0; i < m_dummies.Count; ++i)
        {
            m_dummies[i].SetSelected(selected, playFx);
        }
    }

    /// <summary>
    /// Dummies redraw first, then this button lays out its texts for the current state using the
    /// current colour set.
    /// </summary>
    public virtual void Refresh(bool animate)
    {
        for (int i = 0; i < m_dummies.Count; ++i)
        {
            m_dummies[i].Refresh(animate);
        }

        PackManager packManager = Singleton<PackManager>.Instance;
        ColourSet colourSet = packManager.CurrentColourSet;
        float unlockTime = packManager.UnlockTransitionTime;
        EaseType easeType = packManager.UnlockEasing;
        if (m_state == Pack.State.Locked)
        {
            bool canAfford = CanAfford;
            // The money price text appears only when the stars fall short and the pack also has a
            // money cost.
            bool canBuy = !canAfford && Pack.GetHasMoneyCost();

            m_comingSoonText.gameObject.SetActive(false);
            m_unlockedText.gameObject.SetActive(false);
            m_buyText.gameObject.SetActive(canBuy);
            m_starCostGroup.gameObject.SetActive(true);

            if(m_starCostLocalize)
            {
                // An affordable level pack gets "Pack/Level/Unlock"; an unaffordable theme pack
                // gets "Pack/Theme/Earn".
                string term = canAfford ? "Pack/{0}/Unlock" : "Pack/{0}/Earn";
                term = string.Format(term, Pack is LevelPack ? "Level" : "Theme");
                m_starCostLocalize.SetTerm(term);
            }

            // Refresh star text
            if (m_starCostLocalize != null)
            {
                string termPrimary;
                string termSecondary;
                // The primary term's translation is then formatted with the star cost and written
                // to the cost text.
                m_starCostLocalize.GetFinalTerms(out termPrimary, out termSecondary);

                string starTerm = I2.Loc.LocalizationManager.GetTermTranslation(termPrimary);
                RefreshStarCost(ref starTerm);
            }

            Color textColor = canAfford ? colourSet.TextColour : colourSet.ButtonDisabledColour;
            if(canBuy)
            {
                m_buyText.color = textColor;
            }

            m_nameText.color = textColor;
            m_unlockedText.color = textColor;
            m_earnText.color = textColor;
            // The star icon is drawn at half brightness while the pack is unaffordable.
            m_starIcon.color = canAfford ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
        }
        else if(m_state == Pack.State.ComingSoon)
        {
            m_comingSoonText.color = colourSet.ButtonDisabledColour;
            m_nameText.color = colourSet.ButtonDisabledColour;

            m_starCostGroup.gameObject.SetActive(false);
            m_comingSoonText.gameObject.SetActive(true);
            m_unlockedText.gameObject.SetActive(false);
            m_buyText.gameObject.SetActive(false);
        }
        else if(m_state == Pack.State.Unlocked)
        {
            Color unlockedColor = colourSet.TextColour;
            Color clearUnlocked = unlockedColor;
            clearUnlocked.a = 0.0f;

            m_comingSoonText.gameObject.SetActive(false);
            m_unlockedText.gameObject.SetActive(true);
            m_buyText.gameObject.SetActive(false);
            m_starCostGroup.gameObject.SetActive(false);

            if (animate)
            {
                // The unlocked text fades in from transparent only when it is not already at the
                // target colour, so refreshing an unlocked button does not replay the fade.
                if (!m_unlockedText.color.Equals(unlockedColor))
                {
                    m_unlockedText
                        .ZKcolorTo(unlockedColor, unlockTime)
                        .setFrom(clearUnlocked)
                        .setEaseType(easeType)
                        .start();
                }

                m_nameText
                    .ZKcolorTo(colourSet.TextColour, unlockTime)
                    .setEaseType(easeType)
                    .start();
            }
            else
            {
                m_unlockedText.color = unlockedColor;
                m_nameText.color = unlockedColor;
            }
        }

        // Runs after every refresh, keeping a SinglePack badge in step with CanAfford.
        if (m_notification)
        {
            m_notification.OnStarsUpdated();
        }
    }

    private void RefreshStarCost(ref string text)
    {
        // The ref parameter passes the formatted string back to OnLocaliseStarCost as well as
        // showing it.
        text = string.Format(text, Pack.StarCost.ToString());
        m_starCostText.text = text;
    }

    private void Awake()
    {
        // Subscribed in Awake, but the callback reaches Refresh, which needs Init to have run.
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

        if(m_notification)
        {
            m_notification.Button = this;
        }
    }

    private void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
        }
    }

    private void OnAnimateColours(object userdata)
    {
        // A colour-set change redraws at once, without animation.
        Refresh(false);
    }

    private void OnButtonClicked()
    {
        // Acts only when this button's toggle is on and the carousel is not moving; a dummy's
        // toggle is always off, so a dummy never acts.
        if(!m_toggle.isOn || m_carousel.moving)
        {
            return;
        }

        string packType = this is LevelPackButton ? "levelPack" : "themePack";

        Dictionary<string, object> eventData = new Dictionary<string, object>
        {
            {"type", packType},
            {"name", Pack.Name}
        };

        // Clicks on a ComingSoon pack fall through both branches and do nothing.
        if (m_state == Pack.State.Unlocked)
        {
            Singleton<AnalyticsManager>.Instance.LogEvent("packSelect", eventData);

            LevelSelectController.LoadLevelSource selectSource = this is LevelPackButton ? LevelSelectController.LoadLevelSource.LevelPackSelect : LevelSelectController.LoadLevelSource.ThemePackSelect;
            Singleton<PackManager>.Instance.SelectPack(Pack, true, selectSource);
            Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
        }
        else if (m_state == Pack.State.Locked)
        {
            if (m_purchaseInProgress)
            {
                return;
            }

            SaveController sc = Singleton<SaveController>.Instance;
            int totalStars = sc.GetInt(SaveController.Keys.TotalStars);

            // With 40 stars and a cost of 25, the pack unlocks, 15 stars are saved and the pack is
            // then selected.
            if (totalStars >= Pack.StarCost)
            {
                // First, unlock the pack
                SetState(Pack.State.Unlocked, animate: true);
                Pack.Unlock();

                // Update star count
                totalStars -= Pack.StarCost;
                // The two true flags are the ones SettingsMenuScreen.AddStars calls updateMainMenu
                // and save.
                sc.SetStars(totalStars, true, true);

                Singleton<PackManager>.Instance.OnPackPurchased();

                // The user buying it
                Singleton<AnalyticsManager>.Instance.LogEvent("packPurchase", eventData);
                Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);

                // Then, select it
                LevelSelectController.LoadLevelSource selectSource = this is LevelPackButton ? LevelSelectController.LoadLevelSource.LevelPackSelect : LevelSelectController.LoadLevelSource.ThemePackSelect;
                Singleton<PackManager>.Instance.SelectPack(Pack, true, selectSource);
            }
            else
            {
                Singleton<PackManager>.Instance.OnPackDenied();
            }
        }
    }

    protected virtual void SetState(Pack.State state, bool animate = false)
    {
        // Forward to dummies
        for (int i = 0; i < m_dummies.Count; ++i)
        {
            // Dummies always take the new state without animation; only the owner animates.
            m_dummies[i].SetState(state, false);
        }

        m_state = state;
        Refresh(animate);
    }

    private void OnUnlockComplete(ITween<float> tween)
    {
        m_buyText.gameObject.SetActive(false);
        m_starCostGroup.gameObject.SetActive(false);
        // Then, select it
        LevelSelectController.LoadLevelSource selectSource = this is LevelPackButton ? LevelSelectController.LoadLevelSource.LevelPackSelect : LevelSelectController.LoadLevelSource.ThemePackSelect;
        Singleton<PackManager>.Instance.SelectPack(Pack, true, selectSource);
    }
}
