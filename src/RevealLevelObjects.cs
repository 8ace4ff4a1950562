/*
 * On start, asks the LevelController singleton to reveal the grid cells listed in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class RevealLevelObjects : MonoBehaviour
{
	// Which objects to show
	[SerializeField]
	private List<Vector2I> m_levelObjects;

	// Initialise
	private void Start()
	{
        LevelController.Instance.RevealObjects(m_levelObjects);
	}
}
