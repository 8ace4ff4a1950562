/*
 * Each time it is enabled, rebuilds the InputField, then looks for a child named after this object
 * plus " Input Caret" and, if it is found, scales that child vertically by m_caretHeight.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class FixCaretSize : MonoBehaviour {
    public float m_caretHeight = 0.8f;


    public void OnEnable() {
        var inputField = GetComponent<InputField>();        
        inputField.Rebuild(CanvasUpdate.LatePreRender);

        var caret = inputField.transform.Find(this.name + " Input Caret");
        if(caret != null) {
            caret.localScale = new Vector3(1.0f, m_caretHeight, 1.0f);
        }
    }
}
