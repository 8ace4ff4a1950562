/*
 * Shows or hides its GameObject on each PreGameReset event, using whichever of the level data's
 * three Show flags matches the serialized button type. The callback is added in Awake and removed
 * in OnDestroy, but only if the EventManager singleton still exists then.
 */
using UnityEngine;

/// <summary>
/// Enables or disables buttons based on them being active in the LevelData.
/// </summary>
public class ButtonEnabler : MonoBehaviour {
    public enum ButtonTypeEnum {
        Undo,
        Restart,
        MainMenu
    }

    [SerializeField]
    ButtonTypeEnum m_buttonType = ButtonTypeEnum.Undo;

    public ButtonTypeEnum ButtonType {
        get {
            return m_buttonType;
        }
    }

    void Awake() {
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset);
    }

    void OnDestroy() {
        var eventManager = Singleton<EventManager>.Instance;
        if(eventManager) {
            eventManager.DeregisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset);
        }
    }

    /// <summary>
    /// Deactivating the object does not run OnDestroy, so the callback stays registered and a later
    /// reset can activate the object again.
    /// </summary>
    void OnPreGameReset(object userdata) {
        var data = LevelController.Instance.LevelData;

        switch(ButtonType) {
            case ButtonTypeEnum.MainMenu:
                gameObject.SetActive(data.ShowMainMenu);
                break;
            case ButtonTypeEnum.Restart:
                gameObject.SetActive(data.ShowRestart);
                break;
            case ButtonTypeEnum.Undo:
                gameObject.SetActive(data.ShowUndo);
                break;
        }
    }
}
