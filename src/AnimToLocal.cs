using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimToLocal : MonoBehaviour
{
	// Animation position offset
	public Vector3 m_hackOfs;

	// Animtion component
	private Animation m_animation;
	// Initial position
	private Vector3 m_pos;

	// Was animation playing
	private bool m_wasPlaying;

	// Component has started
	public void Start()
	{
		m_animation = gameObject.GetComponent<Animation>();
		m_pos = transform.position;
	}

	// Component late update
	public void LateUpdate()
	{
		// If animation is playing
		if(m_animation.isPlaying) 
		{
			m_wasPlaying = true;

			// The offset is the start position plus m_hackOfs, added on top of whatever position
			// the animation wrote this frame.
			Vector3 offset = m_pos;
			offset += m_hackOfs;
			
			transform.position += offset;
		} 
		else 
		{
			// If animation has just finished
			if(m_wasPlaying) 
			{
				m_wasPlaying = false;
				// Once playback stops, snap back to the position recorded in Start so the added
				// offset does not stay.
				transform.position = m_pos;
			}
		}
	}
}
