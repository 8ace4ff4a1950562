/*
 * Animates a Text as a loading indicator that cycles through zero to three dots, advancing one
 * step every quarter second.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    private const float DotTime = 0.25f;
    private const int NumDots = 3;

    private Text m_text;
    private float m_timer;
    private int m_counter;

    public void SetEnabled(bool enabled)
    {
        if( m_text == null )
        {
            m_text = GetComponent<Text>();
        }

        gameObject.SetActive(enabled);
        // Clears the text, while the timer and counter keep their state across enables.
        m_text.text = "";
    }

    private void Awake()
    {
        m_text = GetComponent<Text>();
    }

    public void Update()
    {
        m_timer -= Time.deltaTime;

        if( m_timer < 0.0f )
        {
            m_timer = DotTime;

            string display = "";

            for( int i = 0; i < m_counter; ++i )
            {
                display += ".";
            }

            m_text.text = display;

            // The counter runs 0, 1, 2, 3, 0, so the modulus is NumDots + 1 to include the empty
            // step.
            m_counter = ( m_counter + 1 ) % (NumDots + 1);
        }
    }

}
