/*
 * When m_doBlit is set, redirects the main camera into m_renderTexture and has this object's
 * camera draw that texture onto the screen after it renders; otherwise this camera is disabled.
 * Awake also requests a 1920x1080 windowed resolution, and Update maps the R, U and M keys to
 * clicking the restart, undo and level-select buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenderMainScene : MonoBehaviour
{
    public GameObject           m_restartButton;
    public GameObject           m_undoButton;
    public GameObject           m_levelSelectButton;
    public RenderTexture        m_renderTexture; 
    public Material             m_material;
    public bool                 m_doBlit;
    
    private Camera              m_camera;
    
    void                        Awake()
    {
        m_camera = GetComponent<Camera>();

        if (m_doBlit)
        {
            Camera.main.targetTexture = m_renderTexture;
        }

        Screen.SetResolution(1920, 1080, false);
        m_camera.enabled = m_doBlit;
    }

    // Provides keyboard shortcuts for restart, undo and level select
    void                        Update()
    {
        if (Input.GetKeyUp(KeyCode.R))
        {
            m_restartButton.GetComponent<Button>().onClick.Invoke();
        }

        if(Input.GetKeyUp(KeyCode.U))
        {
            m_undoButton.GetComponent<Button>().onClick.Invoke();
        }

        if(Input.GetKeyUp(KeyCode.M))
        {
            m_levelSelectButton.GetComponent<Button>().onClick.Invoke();
        }
    }

    void                        OnPostRender()
    {
        if (m_doBlit)
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);    // setup some matrices so u can use GL class and use screen pixel coords
            // The texture is drawn in a fixed 1920x1080 pixel rectangle from the top-left corner,
            // matching the resolution requested in Awake.
            Graphics.DrawTexture(new Rect(0.0f, 0.0f, 1920, 1080), m_renderTexture);
            GL.PopMatrix();
        }
    }
}
