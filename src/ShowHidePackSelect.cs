/*
 * Slides a pack-selection panel in and out from its show and hide buttons. An iPhone X variant of
 * the screen root, back arrow, hide button or enable object is used when one is assigned and
 * LevelSelectController.IsIphoneX is true. Show plays a swipe state named from the direction,
 * makes the screen visible and fades out the show button. Hide plays the matching return state and
 * stores its hash. When that state reports finished through OnAnimationFinishedBehaviour, the
 * screen is made invisible and its mask disabled. Awake wires the listeners and caches components,
 * so it must run before any click.
 */
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ShowHidePackSelect : MonoBehaviour
{
    public enum Direction
    {
        Left,
        Right,
        Down
    }


	[ SerializeField ]
	[ FormerlySerializedAs( "m_hidePackButton" ) ]
    private Button m_hideButton = null;

	[ SerializeField ]
	private Button m_hideButtonX = null;

    [ SerializeField ]
	[ FormerlySerializedAs( "m_showPackButton" ) ]
    private Button m_showButton = null;

    [ SerializeField ]
    private Animator m_panelGrid = null;

    [ SerializeField ]
    private Animator m_arrowBackButton = null;

	[ SerializeField ]
	private Animator m_arrowBackButtonX = null;

    [ SerializeField ]
    private GameObject m_screenRoot = null;

    [ SerializeField ]
    private bool m_fullAnimation;

    [ SerializeField ]
    private GameObject m_screenRootX = null;

    [ SerializeField ]
    private GameObject m_enable = null;

    [ SerializeField ]
    private GameObject m_enableX = null;

    [ SerializeField ]
    private UnityEvent m_onShow = null;

    [ SerializeField ]
    private Direction m_direction;

    private Text m_hideText = null;
    private int m_currentAnimationHash = 0;

    private CanvasGroup m_screenCanvasGroup = null;
    private CanvasGroup m_buttonCanvasGroup = null;

    private RectMask2D m_rectMask = null;

    /// <summary>
    /// Falls back to m_screenRoot when no iPhone X root is assigned, even on iPhone X.
    /// </summary>
    private GameObject ScreenRoot
    {
        get
        {
            if ( m_screenRootX != null && LevelSelectController.IsIphoneX )
            {
                return m_screenRootX;
            }
            
            return m_screenRoot;
        }
    }

    private Animator ArrowBackButton
    {
        get
        {
            if ( m_arrowBackButtonX != null && LevelSelectController.IsIphoneX )
            {
                return m_arrowBackButtonX;
            }
            
            return m_arrowBackButton;
        }
    }

    private Button HideButton
    {
        get
        {
            if ( m_hideButtonX != null && LevelSelectController.IsIphoneX )
            {
                return m_hideButtonX;
            }
            
            return m_hideButton;
        }
    }

    private GameObject Enable
    {
        get
        {
            if ( m_enableX != null && LevelSelectController.IsIphoneX )
            {
                return m_enableX;
            }

            return m_enable;
        }
    }

	private void Awake()
	{
        if ( m_screenRootX != null )
        {
            m_screenRootX.SetActive( LevelSelectController.IsIphoneX );
        }
		if ( m_screenRoot )
		{
			m_screenRoot.SetActive( !LevelSelectController.IsIphoneX );
		}

        // When both fields hold the same object, the two lines above conflict, so it is forced
        // active.
        if ( m_screenRoot && m_screenRoot == m_screenRootX )
        {
            m_screenRoot.SetActive( true );
        }

		// Canvas group and mask come from whichever root is used on this device.
		if ( ScreenRoot )
		{
			m_screenCanvasGroup = ScreenRoot.GetComponent<CanvasGroup>();
			m_rectMask = ScreenRoot.GetComponent<RectMask2D>();
		}

        m_buttonCanvasGroup = m_showButton.GetComponent<CanvasGroup>();

		if ( HideButton )
		{
			m_hideText = HideButton.GetComponent<Text>();     
			HideButton.onClick.AddListener( Hide);
		}

        m_showButton.onClick.AddListener( Show );

		if ( m_screenCanvasGroup )
		{
			// The panel starts invisible and unmasked until Show is clicked.
			m_screenCanvasGroup.alpha = 0; 
		}

        if( m_rectMask )
        {
            m_rectMask.enabled = false;
        }

        // Each finish behaviour on the panel's animator reports back, and OnAnimationFinished
        // filters by state hash.
        foreach ( var behaviour in m_panelGrid.GetBehaviours<OnAnimationFinishedBehaviour>() )
        {
            behaviour.AnimationFinished += OnAnimationFinished;
        }
    }

    private void Show()
    {
        m_onShow.Invoke();

        // For example, Direction.Down with m_fullAnimation set gives the state
        // "UI_swipeDown_Full".
        string animationName = "UI_swipe" + m_direction.ToString();

        if ( m_fullAnimation )
        {
            animationName += "_Full";
        }
   
        // The screen must be visible before the swipe plays, because Hide's finish handler set
        // alpha to 0.
        if ( m_screenCanvasGroup )
        {
            m_screenCanvasGroup.alpha = 1;
        }

        if ( m_rectMask )
        {
            m_rectMask.enabled = true;
        }

        m_panelGrid.Play( animationName );

        if ( m_hideText )
        {
            m_hideText.raycastTarget = true;
        }

        if(m_buttonCanvasGroup) 
        {
            m_buttonCanvasGroup.ZKalphaTo(0, 0.3f).start();
        }

        if(ArrowBackButton)
        {
            ArrowBackButton.gameObject.SetActive(true);
            ArrowBackButton.Play("ButtonFadeIn");
        }

        Singleton<EventManager>.Instance.BroadcastEvent( EventManager.Event.UIClick,
            new UIClickEventInfo { Type = UIClickEventInfo.AudioType.Rattle } );

        if ( Enable )
        {
            Enable.SetActive( true );
        }
    }

    private void Hide()
    {
        string animationName = "UI_returnFrom" + m_direction.ToString();

        if ( m_fullAnimation )
        {
            animationName += "_Full";
        }

        // Only Hide stores a hash, so the end of a Show animation never matches in
        // OnAnimationFinished.
        m_currentAnimationHash = Animator.StringToHash( animationName );

        m_panelGrid.Play( animationName );

        // The hide text stops catching raycasts while the panel is closed and starts again on
        // Show.
        if ( m_hideText )
        {
            m_hideText.raycastTarget = false;
        }

        if(m_buttonCanvasGroup) 
        {
            m_buttonCanvasGroup.ZKalphaTo(1, 0.3f).start();
        }

        if(ArrowBackButton)
        {
            // The arrow is faded but left active; Show reactivates it before fading it in.
            ArrowBackButton.Play("ButtonFadeOut");
        }

        Singleton<EventManager>.Instance.BroadcastEvent( EventManager.Event.UIClick,
            new UIClickEventInfo { Type = UIClickEventInfo.AudioType.Rattle } );

		// Level buttons are refreshed and save data synchronised each time the panel closes.
		LevelSelectController.Instance.RefreshLevelButtons();
        Singleton<SaveController>.Instance.Synchronise();

        if ( Enable )
        {
            Enable.SetActive( false );
        }
    }

	void OnAnimationFinished( AnimatorStateInfo stateInfo )
    {
        // Hiding waits for the return animation to finish so the slide-out stays visible until it
        // ends.
        if ( stateInfo.shortNameHash == m_currentAnimationHash)
        {
			if ( m_screenCanvasGroup )
			{
				m_screenCanvasGroup.alpha = 0; 
			}

            if(m_rectMask)
            {
                m_rectMask.enabled = false;
            }
        }
    }
}
