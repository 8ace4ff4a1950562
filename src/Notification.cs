/*
 * Shows or hides a badge that tells the player a pack can be bought. Themes and Levels badges
 * listen for StarsUpdated and MainMenuLoaded and ask the PackManager whether a pack of their kind
 * is affordable. SinglePack badges register for nothing. Instead they follow the CanAfford of the
 * PackButton stored in Button, which calls OnStarsUpdated on them. A shown Themes or Levels badge
 * plays its show animation, and the animator behaviour's finish event hides it again.
 */
using Prime31.ZestKit;
using UnityEngine;

public class Notification : MonoBehaviour
{
    public enum NotificationType
    {
        Themes,
        Levels,
        SinglePack
    }

    [SerializeField]
    private NotificationType m_notificationType;

    /// <summary>
    /// Assigned by PackButton in its Awake; while it is null, a SinglePack badge counts the pack as
    /// unaffordable and stays hidden.
    /// </summary>
    public PackButton Button { get; set; }

    private Animator m_animator;

    public void OnStarsUpdated()
    {
        if(m_notificationType == NotificationType.SinglePack)
        {
            bool canAfford = Button != null ? Button.CanAfford : false;
            if(canAfford && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            else if(!canAfford && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            // SinglePack badges stop here, so they never play the show animation.
            return;
        }

        PackManager packManager = Singleton<PackManager>.Instance;
        if ((m_notificationType == NotificationType.Themes && packManager.CanPlayerBuyThemePack())
            || (m_notificationType == NotificationType.Levels && packManager.CanPlayerBuyLevelPack()))
        {
            gameObject.SetActive(true);
            // Played even when the badge is already active, so every qualifying update replays the
            // show animation.
            m_animator.Play("ShowNotification");
        }
        else
        {
            if(gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches the event-callback signature; the payload is ignored.
    /// </summary>
    private void OnStarsUpdated(object userdata)
    {
        OnStarsUpdated();
    }

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
        // Starts hidden, and m_animator is cached first because OnEnable needs it on the first
        // activation.
        gameObject.SetActive(false);

        if (m_notificationType != NotificationType.SinglePack)
        {
            EventManager eventManager = Singleton<EventManager>.Instance;
            eventManager.RegisterEventCallback(EventManager.Event.StarsUpdated, OnStarsUpdated);
            eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnStarsUpdated);
        }
    }

    private void OnDestroy()
    {
        if (m_notificationType != NotificationType.SinglePack)
        {
            EventManager eventManager = Singleton<EventManager>.Instance;
            // With no EventManager instance left there is nothing to deregister from.
            if (eventManager == null)
            {
                return;
            }

            eventManager.DeregisterEventCallback(EventManager.Event.StarsUpdated, OnStarsUpdated);
            eventManager.DeregisterEventCallback(EventManager.Event.MainMenuLoaded, OnStarsUpdated);
        }
    }

    private void OnEnable()
    {
        // Runs on every enable, so the finish handler is removed before it is added each time the
        // badge is shown.
        // add delegate sent by the animator behaviour
        OnAnimationFinishedBehaviour behaviour = m_animator.GetBehaviour<OnAnimationFinishedBehaviour>();
        behaviour.AnimationFinished -= OnAnimationFinished;
        behaviour.AnimationFinished += OnAnimationFinished;
    }

    private void OnAnimationFinished(AnimatorStateInfo stateInfo)
    {
        // Hides the badge once its animation ends; the next qualifying OnStarsUpdated shows it
        // again.
        gameObject.SetActive(false);
    }
}
