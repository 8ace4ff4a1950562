using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class GameObjectActivator : MonoBehaviour
{
    // Only activate hint once ever in this level
    [SerializeField][FormerlySerializedAs("m_onceOnly")]
    private bool m_onceOnlyInLevel = false;
    // Only activate this hint once ever in the entire game (e.g. arrow key hints which you only need to see once)
    [SerializeField][Tooltip("If true, this hint will be activated the first time the player activates it and never again in the entire game")]
    private bool m_onceOnlyGlobally = false;
    // Object to activate/deactivate
    [SerializeField][FormerlySerializedAs("m_hintObject")]
    private GameObject m_objectToActivate;
    // Delay on setting active
    [SerializeField][Tooltip("Delay before activating")]
    private float m_delayOnActivate;
    // Automatically de-activate after this many seconds
    [SerializeField]
    private float m_deactivateAfter = 0.0f;

    // Has the hint been activated/deactivated at all
    private bool m_hasBeenActivated = false;
    private bool m_hasBeenDeactivated = false;

    // Initial active state of target object
    private bool m_initiallyActive = false;
    // Is target object playing deactivate animation
    private bool m_deactivating = false;

    private Animator m_animator = null;

    // Auto de-activate timer
    private float m_deactivateTimer = 0.0f;

    // Coroutine which deactivates/deactivates we store to ensure
    // we don't perform the setactive twice at the same time
    // (e.g if user presses a button twice really quickly)
    private Coroutine m_coroutine = null;

    // Set the hint active/inactive
    public void SetActive(bool active)
    {
        // If we should only activate this hint once ever in this game
        if (m_onceOnlyGlobally && m_hasBeenActivated && active)
        {
            return;
        }

        // If we should only activate this object once ever in this
        // level and we've already activated it
        if (m_onceOnlyInLevel && m_hasBeenActivated && active)
        {
            return;
        }

        // A once-in-level hint also ignores a second deactivate until the game reset clears the
        // flags.
        if (m_onceOnlyInLevel && m_hasBeenDeactivated && (!active))
        {
            return;
        }

        // Stop previous coroutine before starting a new one
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        m_coroutine = StartCoroutine(SetActiveImp(active));
    }

    // Get key to store/retrieve hint activation status from prefs
    private string GetHintPrefsKey()
    {
        // The key depends on the object name, so hints with the same name share one saved flag.
        return "Hint" + name;
    }
    
    // Initialise
    private void Start()
    {
		// The init waits for Boot, because SaveController and EventManager are used in the
		// callback.
		Boot.Instance.AddSystemInitialisedCallback(OnSystemInitialised);
    }

	private void OnSystemInitialised()
	{
        // Check if object exists
        if (m_objectToActivate == null)
        {
            return;
        }

        // This is recorded so that a game reset can put the object back to its scene state.
        m_initiallyActive = m_objectToActivate.activeSelf;
        m_animator = m_objectToActivate.GetComponent<Animator>();

        if (m_onceOnlyGlobally)
        {
            m_hasBeenActivated = SaveController.Instance.GetInt(GetHintPrefsKey()) == 1;
        }

        // Add game reset event callback
        EventManager.Instance.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);
    }

    // Called when the game is reset
    private void OnGameReset(object userdata)
    {
        // Check if it still exists
        if (m_objectToActivate == null)
        {
            return;
        }

        // An auto-deactivate timer or deactivate animation ends with the reset. A pending delayed
        // activation still runs: the onboarding's delayed InputOn is what turns input back on.
        m_deactivateTimer = 0.0f;
        m_deactivating = false;

        m_objectToActivate.SetActive(m_initiallyActive);
		m_hasBeenActivated = false;
        m_hasBeenDeactivated = false;

        // After a reset, a global hint that has already been seen is hidden again and kept
        // blocked.
        if (m_onceOnlyGlobally)
        {
            bool hasBeenActivated = SaveController.Instance.GetInt(GetHintPrefsKey()) == 1;
            m_hasBeenActivated = hasBeenActivated;
            if (hasBeenActivated)
            {
                m_objectToActivate.SetActive(false);
            }
        }
    }

    // Called on destroy, so a disabled and re-enabled hint is still restored by later resets
    private void OnDestroy()
    {
        // Remove the reset event handler if the event manager still exists
        EventManager eventManager = EventManager.Instance;
        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.GameReset, OnGameReset);
        }
    }

    // Update deactivation timer
    private void Update()
    {
        if ((m_deactivateTimer > 0.0f) && (m_deactivateAfter > 0.0f))
        {
            m_deactivateTimer -= Time.deltaTime;

            // The timer only runs after an activation sets it to m_deactivateAfter; when it
            // crosses zero it hides the hint once.
            if (m_deactivateTimer < 0.0f)
            {
                SetActive(false);
            }
        }

        // Poll state transitions in update as OnStateExit isn't being called reliably
       
        // No animator no transitions
        if (m_animator == null)
        {
            return;
        }

        // Hide game object when deactivating finished
        if (m_deactivating)
        {
            // The object is hidden only after the animator has left the Deactivate state, so the
            // hide animation finishes playing.
            if (!(m_animator.GetCurrentAnimatorStateInfo(0).IsName("Deactivate")))
            {
                m_objectToActivate.SetActive(false);
                m_deactivating = false;
            }
        }
    }

    // Call to set hint active/inactive
    private IEnumerator SetActiveImp(bool active)
    {
        // Optional delay on activate
        if (active && (m_delayOnActivate > 0.0f))
        {
            yield return new WaitForSeconds(m_delayOnActivate);
        }

        // If this component is on a game object with an animator
        if (m_animator)
        {
            // Active hint
            if (active)
            {
                // The object must be active before the animator can play Activate.
                m_objectToActivate.SetActive(true);

                int activateState = Animator.StringToHash("Activate");
                if (m_animator.HasState(0, activateState))
                {
                    m_animator.Play(activateState, 0);
                }
            }

            // Deactivate hint
            else
            {
                int deactivateState = Animator.StringToHash("Deactivate");

                // If the object is already hidden or the animator has no Deactivate state, it is
                // hidden right away without waiting.
                if ((!m_objectToActivate.activeSelf) ||
                    (!m_animator.HasState(0, deactivateState)))
                {
                    m_objectToActivate.SetActive(false);
                    m_deactivating = false;
                }
                else
                {
                    m_animator.Play(deactivateState, 0);
                    m_deactivating = true;
                }
            }
        }

        else
        {
            m_objectToActivate.SetActive(active);
        }

        // The flags are set only after the delay has passed, so a hint cancelled during its delay
        // does not count as shown.
        if (active)
        {
           m_deactivateTimer =  m_deactivateAfter;
           
            m_hasBeenActivated = true;

            if (m_onceOnlyGlobally)
            {
                // A 1 is saved so the hint stays suppressed in later sessions; OnSystemInitialised
                // reads this value.
                SaveController.Instance.SetInt(GetHintPrefsKey(), 1);
            }
        }
        else
        {
            m_hasBeenDeactivated = true;
        }

        m_coroutine = null;
    }
}
