/*
 * Moves a highlight marker onto a chosen level button and shows its outline, or hides it. Set
 * ignores a repeat call for the level it last handled unless forced. Hide clears that remembered
 * level, so the next Set always runs. Outline fades are ZestKit alpha tweens lasting 0.3 seconds.
 */
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectedLevel : MonoBehaviour
{
    [SerializeField] private Image m_outline = null;
    [SerializeField] private ParticleSystem m_selectedFx = null;
    [SerializeField] private ParticleSystem[] m_beatFx = null;
    [SerializeField] private bool m_animateMovement = false;
    [SerializeField] private EaseType m_easing = EaseType.BackInOut;
    [SerializeField] private float m_animDuration = 0.3f;

    private Level m_lastSelection = null;

    public void Hide( bool fadeOut )
    {
        // Forgetting the selection here means a later Set with the same level is not skipped.
        m_lastSelection = null;

        if( fadeOut )
        {
            // Fading out leaves the marker object active; only the non-faded path deactivates it.
            m_outline.ZKalphaTo( 0.0f, 0.3f ).start();
        }
        else
        {
            gameObject.SetActive( false );
        }

        for( int i = 0; i < m_beatFx.Length; ++i )
        {
            m_beatFx[i].gameObject.SetActive( false );
        }
    }

    public void PlaySelectedFx()
    {
        m_selectedFx.Play();
    }

    public void Set( Level level, bool force = false )
    {
        // Passing force re-applies the same level, for example after Hide or a layout change.
        if( level == m_lastSelection && !force )
        {
            return;
        }

        m_lastSelection = level;

        Debug.Assert( level != null );

        LevelData data = level.LevelResource;

        Debug.Assert( data != null );

        // A level without LevelResource hides the marker instead of showing it.
        gameObject.SetActive( data != null );

        m_outline.ZKalphaTo( 1.0f, 0.3f ).start();

        // Locked levels still get the outline fade-in, but the marker stays where it was and the
        // beat effects are not enabled.
        if( level != null && level.IsUnlocked )
        {
            if(m_animateMovement)
            {
                transform.ZKpositionTo(level.transform.position, m_animDuration).setEaseType(m_easing).start();
            }
            else
            {
                transform.position = level.transform.position;
            }

            var eventSystem = EventSystem.current;
            
            // Clearing first makes the EventSystem treat the level as newly selected even if it
            // already was.
            eventSystem.SetSelectedGameObject(null);
            eventSystem.SetSelectedGameObject(level.gameObject);

            for( int i = 0; i < m_beatFx.Length; ++i )
            {
                m_beatFx[i].gameObject.SetActive( true );
            }
        }
    }
}
