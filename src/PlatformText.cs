/*
 * Replaces the Text component's content with m_text only when m_desktop is set.
 */
using UnityEngine;
using UnityEngine.UI;

using GartaVel;
using I2.Loc;

public class PlatformText : MonoBehaviour 
{
    [SerializeField]
    private string m_text;

    [SerializeField]
    private bool m_desktop;

	void Awake () 
    {
        var text = GetComponent<Text>();
        if (m_desktop)
            text.text = m_text;
	}
}
