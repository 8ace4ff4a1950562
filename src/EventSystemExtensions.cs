using UnityEngine.EventSystems;

public static class EventSystemExtensions
{
	// Set selected game object without playing UI sound
	public static void SetSelectedGameObjectNoAudio(this EventSystem eventSystem, UnityEngine.GameObject selected)
	{
		// UI audio is muted only around the selection change, so the navigation sound does not
		// play.
		SoundPlayer soundPlayer = SoundPlayer.Instance;
		soundPlayer.EnableUIAudio = false;
		// Clearing the selection first makes the select events fire again, even when the same
		// object is selected.
		eventSystem.SetSelectedGameObject(null);
		eventSystem.SetSelectedGameObject(selected);
        soundPlayer.EnableUIAudio = true;
	}

	// Execute submit on the game object
	public static void SubmitGameObject(this EventSystem eventSystem, UnityEngine.GameObject gameObject)
	{
        ExecuteEvents.Execute(gameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
    }

	// Execute click on the game object
	public static void ClickGameObject(this EventSystem eventSystem, UnityEngine.GameObject gameObject)
	{
        ExecuteEvents.Execute(gameObject, new PointerEventData(eventSystem), ExecuteEvents.pointerClickHandler);
	}
}
