/*
 * Hides the share and continue buttons and listens for the sequencer's pre-step notices. The first
 * notice for step 0 moves the state from pending to recording. The second step-0 notice after that
 * ends recording once its delay has passed and removes the listener.
 */
using UnityEngine;
using System.Collections;

public class ShareController : MonoBehaviour
{
    [SerializeField] private GameObject m_continue;
    [SerializeField] private GameObject m_share;

    private bool m_recording;
    private bool m_recordingPending;

    private int m_counter;

    public void ShareLoop()
    {
        // Ignores calls while a recording is pending or running, so the handler is never
        // subscribed twice.
        if( m_recording || m_recordingPending )
        {
            return;
        }

        m_counter = 0;
        m_recordingPending = true;
        m_recording = false;
        m_share.SetActive( false );
        m_continue.SetActive( false );
        Sequencer.Instance.SequencerSteppedDelay += OnSequencerSteppedDelay;
    }

    private void OnSequencerSteppedDelay( int nextx, float delay )
    {
        if( nextx == 0 )
        {
            if( m_recording )
            {
                m_counter++;
                // The count reaches 2 on the second step-0 notice after recording began, which is
                // two full loops later.
                if( m_counter == 2 )
                {
                    StartCoroutine( StopRecording( delay ) );
                }
            }
            else if( m_recordingPending )
            {
                m_recordingPending = false;
                m_recording = true;
                StartCoroutine( StartRecording( delay ) );
            }
        }
    }

    private IEnumerator StartRecording( float delay )
    {
        yield return new WaitForSeconds( delay );
    }

    private IEnumerator StopRecording( float delay )
    {
        yield return new WaitForSeconds( delay );
        m_recording = false;
        // Unsubscribing here lets a later ShareLoop call subscribe again.
        Sequencer.Instance.SequencerSteppedDelay -= OnSequencerSteppedDelay;
    }

    private void Everyplay_WasClosed()
    {
        //go to levelselect thereby showing appropriate in-app messages
        LevelController.Instance.ReturnToMainMenu( false );
    }
}
