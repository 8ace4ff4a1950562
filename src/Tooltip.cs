using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Text))]
public class Tooltip : MonoBehaviour
{
    private Text m_text;

    /// <summary>
    /// Shows the translated term with an optional key hint, e.g. shortcut "Alpha1" becomes "[1]";
    /// an empty term hides the tooltip.
    /// </summary>
    public void Set(string term, string shortcut)
    {
        string translatedTerm = LocalizationManager.GetTermTranslation(term);

        //might be able to use the shortcut getter for this but that somehow conflicts with our save shortcut [I2]
        if (!string.IsNullOrEmpty(shortcut))
        {
            shortcut = shortcut.Replace("Alpha", "");
            translatedTerm = string.Format("{0} [{1}]", translatedTerm, shortcut);
        }

        m_text.text = translatedTerm;

        gameObject.SetActive(!string.IsNullOrEmpty(term));
    }

    void Awake()
    {
        m_text = GetComponent<Text>();
        // Hidden until Set is called with a term.
        gameObject.SetActive(false);
    }
}
