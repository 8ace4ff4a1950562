/*
 * Ties one tool palette button to the level editor screen. The screen's Init calls Init here,
 * which wires the Button click to Click, caches the Animator and sets up any LevelEditorTool on
 * the same object. Init must run before SetSelected, Click or OnPointerExit, since they use the
 * cached Animator. A click plays the highlight animation, notifies that tool, then runs the
 * screen's callback, which selects this button's tool type. The screen then calls SetSelected on
 * every button, so only the matching one shows as selected.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelEditorToolButton : MonoBehaviour, IPointerExitHandler
{
	public LevelEditorTool LevelEditorTool { get; private set; }

	[SerializeField]
	private LevelEditorMenuScreen.Tool m_toolType;
	public LevelEditorMenuScreen.Tool ToolType { get { return m_toolType; } }

	private Animator m_animator;
	private UnityAction m_callback;

	public void Init(UnityAction handler, LevelEditorMenuScreen levelEditor)
	{
		m_callback = handler;
		GetComponent<Button>().onClick.AddListener(Click);

		m_animator = GetComponent<Animator>();

		LevelEditorTool = GetComponent<LevelEditorTool>();
		if (LevelEditorTool != null)
		{
			LevelEditorTool.Init(levelEditor, this);
		}
	}

	public void SetSelected(bool selected)
	{
		m_animator.SetTrigger("Normal");
		m_animator.SetBool("Selected", selected);

		if (selected)
		{
			GetComponent<LevelEditorTooltip>().Show(true);
		}
	}

	/// <summary>
	/// Tools with no case here, namely Clear, Select, TargetExtended, TargetChordLink and
	/// CrateChordLink, fall through to None.
	/// </summary>
	public static LevelObjectData.Type GetLevelObjectDataType(LevelEditorMenuScreen.Tool tool)
	{
		switch (tool)
		{
			case LevelEditorMenuScreen.Tool.Ground: return LevelObjectData.Type.Ground;
			case LevelEditorMenuScreen.Tool.Player: return LevelObjectData.Type.Player;
			case LevelEditorMenuScreen.Tool.Target: return LevelObjectData.Type.Target;
			case LevelEditorMenuScreen.Tool.Crate: return LevelObjectData.Type.Crate;
			case LevelEditorMenuScreen.Tool.BeatTarget: return LevelObjectData.Type.BeatTarget;
			case LevelEditorMenuScreen.Tool.Pivot: return LevelObjectData.Type.Pivot;
			case LevelEditorMenuScreen.Tool.Beat: return LevelObjectData.Type.Beat;
			case LevelEditorMenuScreen.Tool.Arm: return LevelObjectData.Type.Arm;
		}

		return LevelObjectData.Type.None;
	}

	#region UI handlers
	public void OnPointerExit(PointerEventData eventData)
	{
		m_animator.ResetTrigger("Highlighted");
		m_animator.SetTrigger("Normal");

		EventSystem.current.SetSelectedGameObject(null);
	}

	private void Click()
	{
		m_animator.Play("DoneHighlight");

		// The tool hears OnToolSelected before the callback changes the screen's current tool.
		if (LevelEditorTool)
		{
			LevelEditorTool.OnToolSelected();
		}

		m_animator.ResetTrigger("Highlighted");
		m_animator.ResetTrigger("Normal");
		m_callback();
	}
	#endregion UI handlers
}
