using UnityEngine;

// Keeps this object active only when the main camera has the given resolution (or only when it doesn't, if inverted).
public class ResolutionSelector : MonoBehaviour
{
    [SerializeField]
    private int             m_width;
    [SerializeField]
    private int             m_height;
    [SerializeField]
    private bool            m_invertTest;
    
    private void            Awake( )
    {
        Camera              cam = Camera.main;
        // Checked once in Awake; a later resolution change does not toggle the object.
        bool                condition = (cam.pixelWidth == m_width && cam.pixelHeight == m_height);
        // XOR flips the result when the test is inverted.
        gameObject.SetActive(condition ^ m_invertTest);
    }
}
