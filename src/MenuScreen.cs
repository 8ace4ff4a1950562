/*
 * Base class for a menu screen registered with MenuManager. Init hides the screen and collects its
 * background animators. OnStartAnimateIn and OnStartAnimateOut play the named Animator states and
 * set IsAnimating, which stays true until the matching OnEnd call. Update polls the Cancel button
 * every frame so it can press the back button. Subclasses override the virtual properties and
 * hooks to supply their own items, animation behaviour and back-button rules.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuScreen : MonoBehaviour
{
    /// <summary>
    /// When true, OnStartAnimateOut overwrites m_defaultMenuItem with the current selection, so
    /// DefaultMenuItem then returns the last focused item.
    /// </summary>
    [SerializeField] private bool m_rememberLastMenuItem = true;
    [SerializeField] private RectTransform[] m_menuItems;
    [SerializeField] private GameObject m_bgParent;
    [SerializeField] private Animator m_animator;
    [SerializeField] private Button m_backButton;
    [SerializeField] private GameObject m_defaultMenuItem;
    /// <summary>
    /// Filled in Init from every Animator under m_bgParent, inactive ones included; it stays null
    /// when there is no background parent.
    /// </summary>
    private Animator[] m_bgAnimators;

    public virtual float TotalAnimTimeFudge { get { return 0.0f; } }
    public virtual IntroOutroAnimationBehaviour.PlayCallback PlayCallback
    {
        get { return null; }
    }
    public virtual IntroOutroAnimationBehaviour.StartStopCallback StartStopCallback
    {
        get { return null; }
    }
    public virtual RectTransform[] MenuItems { get { return m_menuItems; } }
    public virtual Animator[] BgAnimators { get { return m_bgAnimators; } }
    public virtual GameObject DefaultMenuItem { get { return m_defaultMenuItem; } }
    public Button BackButton { get { return m_backButton; } }
    public Canvas ParentCanvas { get; private set; }
    public bool IsAnimating { get; private set; }
    public virtual bool AnimateIn { get { return true; } }
    protected GameObject BgParent { get { return m_bgParent; } }
    protected bool RememberLastMenuItem { get { return m_rememberLastMenuItem; } }

    public void ChangeMenu(string menuName)
    {
        MenuManager.Instance.ChangeMenu(menuName);
    }

    public void GotoLastMenu()
    {
        MenuManager.Instance.GotoLastMenu();
    }

    public void Quit()
    {
        Singleton<CoroutineManager>.Instance.StartCoroutine(DoQuit());
    }

    public virtual void Init(Canvas parentCanvas)
    {
        // Screens start inactive until the menu manager shows them.
        gameObject.SetActive(false);

        if (m_bgParent)
        {
            m_bgAnimators = m_bgParent.GetComponentsInChildren<Animator>(true);
        }

        ParentCanvas = parentCanvas;
    }

    public virtual void OnStartAnimateIn()
    {
        if (m_animator)
        {
            m_animator.Play("AnimateIn");
        }
        // IsAnimating remains true until OnEndAnimateIn is called; nothing else in this class
        // clears it.
        IsAnimating = true;
    }

    public virtual void OnStartAnimateOut()
    {
        if (m_rememberLastMenuItem)
        {
            // Remember last selected item in this Menu
            m_defaultMenuItem = EventSystem.current.currentSelectedGameObject;
        }

        if (m_animator)
        {
            m_animator.Play("AnimateOut");
        }
        IsAnimating = true;
    }

    public virtual void OnEndAnimateIn()
    {
        IsAnimating = false;
    }

    public virtual void OnEndAnimateOut()
    {
        IsAnimating = false;
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        CheckBackButton();
    }

    protected virtual void CheckBackButton()
    {
        if (!Boot.Instance.Initialised)
        {
            return;
        }
        if (m_backButton != null)
        {
            // The back button is only pressed when no menu is animating, no popup is visible,
            // Cancel was released this frame and the button is interactable.
            if (!MenuManager.Instance.IsAnimating && !Popup.Visible && Input.GetButtonUp("Cancel") && m_backButton.interactable)
            {
                if (EventSystem.current != null)
                {
                    // This calls Submit() on our BackButton instance.
                    EventSystemExtensions.SubmitGameObject(EventSystem.current, m_backButton.gameObject);
                }
            }
        }
    }

    private IEnumerator DoQuit()
    {
        // The empty menu name swaps out the current menu; the returned coroutine is kept so the
        // quit can wait for that change.
        Coroutine waitAnimation = MenuManager.Instance.ChangeMenu("");

	    Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.Quit, 1f);
		
        // Application.Quit runs only after the menu change has finished.
        yield return waitAnimation;

        Application.Quit();
    }
}
