/*
 * Returns from the game-over splash to the main menu through LevelController, passing true.
 */
using UnityEngine;

public class SplashGameOver : MonoBehaviour
{
    public void ReturnToMainMenu()
    {
        LevelController.Instance.ReturnToMainMenu(true);
    }
}
