using UnityEngine;
using I2.Loc;

/// Dynamically resizes the panel container based on language/number of tiles
[ExecuteInEditMode]
public class MenuPanelAutoSizer : MonoBehaviour
{
    [System.Serializable]
    public class PanelSizeDefinition
    {
        public enum LanguageType
        {
            English,
            Chinese,
            French,
            German,
            Italian,
            Japanese,
            Korean,
            Spanish
        }

        public LanguageType Language;
        public int WidthInTiles;
    }

    [SerializeField] private PanelSizeDefinition[] m_sizeDefinitions;

    [SerializeField] private GameObject[] m_bgTiles;    // index [0] is the leftmost (hidden) tile,
                                                        // but the rightmost tiles may also be hidden to accommodate
    private MenuScreen m_parentMenuScreen;

    void Awake()
    {
        m_parentMenuScreen = GetComponentInParent<MenuScreen>();
        Debug.Assert(m_parentMenuScreen != null);
        OnLocalise();
    }

	void OnEnable()
	{
		LocalizationManager.OnLocalizeEvent += OnLocalise;
	}

	void OnDisable()
	{
		LocalizationManager.OnLocalizeEvent -= OnLocalise;
	}

	void OnDestroy()
	{
		LocalizationManager.OnLocalizeEvent -= OnLocalise;
	}

    void OnLocalise()
	{
        if (m_sizeDefinitions == null)
        {
            return;
        }

		string currentLanguage = LocalizationManager.CurrentLanguage;
		// Keeps only the first word, so a language name with a suffix after a space still matches
		// the enum name.
		int spaceIndex = currentLanguage.IndexOf(' ');
		if (spaceIndex >= 0)
		{
			// Strip out superfluous detail like "(UK)" or "(US)" suffix
			currentLanguage = currentLanguage.Substring(0, spaceIndex);
		}

		for (int i = 0; i < m_sizeDefinitions.Length; ++i)
		{
            PanelSizeDefinition sizeDefinition = m_sizeDefinitions[i];
			// The first definition whose enum name equals the language wins. An unmatched language
			// leaves the size unchanged.
			if (sizeDefinition != null && sizeDefinition.Language.ToString() == currentLanguage)
			{
                int numTiles = sizeDefinition.WidthInTiles;

                // Resize the container
                RectTransform rt = (RectTransform)transform;
                Vector2 size = rt.sizeDelta;

                // Tiles are square, so the width is the height times the tile count: a height of
                // 100 with 6 tiles gives a width of 600.
                size.x = size.y * numTiles;
                rt.sizeDelta = size;

                // Hide unneccesary tiles
                if (m_bgTiles == null)
                {
                    break;
                }

                for (int t = 0; t < m_bgTiles.Length; ++t)
                {
                    if (m_bgTiles[t] != null)
                    {
                        // Tiles with an index below numTiles are active and the tiles beyond the
                        // panel's width are hidden.
                        m_bgTiles[t].SetActive(t < numTiles);
                    }
                }

				break;
			}
		}
    }
}
