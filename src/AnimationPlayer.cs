using UnityEngine;

public class AnimationPlayer : MonoBehaviour
{
	/**
	 * Private Members
	 */

	// The animation to player
	private Animation m_animation;

	/**
	 * Public Methods
	 */

	// Play animation
	public void Play(string animation)
	{
		// Looks up the clip by name on the Animation found in Awake, so this object needs an
		// Animation component.
		m_animation.Play(animation);
	}

	/**
	 * Private Methods
	 */

	// Initialise
	private void Awake()
	{
		m_animation = GetComponent<Animation>();
	}
}
