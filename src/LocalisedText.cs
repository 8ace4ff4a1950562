/*
 * Writes a serialized string into the sibling Text, optionally replacing every "XX" with a given
 * value. By default this happens on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalisedText : MonoBehaviour
{
    [SerializeField]
    string m_text;
    [SerializeField]
    bool m_autoSet = true;

    Text m_uiText;

    public Text Text { get { if (m_uiText == null) m_uiText = GetComponent<Text>(); return m_uiText; } }

    public void Refresh(string replacement = "")
    {
        var resultStr = m_text;

        // A null or empty replacement leaves any "XX" in place.
        if (!string.IsNullOrEmpty(replacement))
        {
            resultStr = m_text.Replace("XX", replacement);
        }

        Text.text = resultStr;
    }

    void Awake()
    {
        if (m_autoSet)
            Refresh();
    }
}
