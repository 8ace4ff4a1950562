using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using I2.Loc;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text.RegularExpressions;

/// <summary>
/// Editor screen for a 16 by 16 level grid. Pointer events, hover highlights and shortcut keys all
/// treat cells outside 0..15 on either axis as off the grid.
/// </summary>
public class LevelEditorMenuScreen : MenuScreen, IPointerDownHandler, IPointerUpHandler
{
	public enum Tool
	{
		Clear,
		Select,
		Ground,
		Player,
		Target,
		TargetExtended,
		TargetChordLink,
		Crate,
		CrateChordLink,
		BeatTarget,
		Pivot,
		Beat,
		Arm,
	}

	[SerializeField]
	private Popup m_popup;

	[SerializeField]
	private Text m_hintText;

	[SerializeField]
	private ButtonShortcutKey[] m_shortcutKeys;

	[Header("Toolbar")]
	[SerializeField]
	private Button m_newLevel;

	[SerializeField]
	private Button m_deleteLevel;

	[SerializeField]
	private Button m_cloneLevel;

	[SerializeField]
	private Button m_playLevel;

	[SerializeField]
	private Button m_pushLevel;

	[Header("Tool palette")]
	[SerializeField]
	private LevelEditorToolButton[] m_tools;

	[SerializeField]
	private LevelEditorGrid m_grid;

	[Header("Level name")]
	[SerializeField]
	private InputField m_levelName;

	[Header("Levels list")]
	[SerializeField]
	private LevelList m_levelsList;

	[SerializeField]
	private LevelListItem m_levelListItemPrefab;

	[Header("Par settings")]
	[SerializeField]
	private InputField m_parMoves;

	[SerializeField]
	private InputField m_parLoops;

	[Header("Misc")]
	[Tooltip("How often to check if the level needs to be saved")]
	[SerializeField]
	private float m_saveTime = 5f;

	private const string NewLevelNamePrefixTerm = "LevelEditor/NewLevelName";

	private bool m_playingLevel = false;

	private Tool m_currentTool;

	private LevelEditorTool m_currentLevelEditorTool;

	private Transform m_levelGameObjects;

	private RuntimeLevel m_runtimeLevel;

	private bool m_mouseDown = false;

	private LevelListItem m_selectedLevel;

	private LevelObject m_selectedLevelObject;

	private float m_saveTimer;

	private bool m_ignoreCallbacks;

	private FlashImage m_parLoopsFlash;
	private FlashImage m_parMovesFlash;

	public static bool IsActive
	{
		get;
		private set;
	}

	public RuntimeLevel RuntimeLevel { get { return m_runtimeLevel; } }

	public override IntroOutroAnimationBehaviour.PlayCallback PlayCallback
    {
        get 
		{
			return OnAnimPlay;
        }
    }

    public override IntroOutroAnimationBehaviour.StartStopCallback StartStopCallback
    {
        get
            {
				return OnAnimStartStop;
        }
    }

    public override void OnStartAnimateIn ()
	{
		base.OnStartAnimateIn ();

		// Always enable these objects when entering the screen first. Then when the
		// intro animation begins and we start an entering animation on some them, they stay active.
		// Otherwise we wouldn't see the anim start as the GameObject would be disabled.
		m_levelGameObjects.gameObject.SetActive(true);

		SetHintText(null);

		IsActive = true;

		SetCurrentTool(Tool.Ground);
		m_selectedLevel = null;

		// Clear the runtime level, give it an empty level data
		m_runtimeLevel.LevelData = ScriptableObject.CreateInstance<LevelData>();
		m_levelName.text = "";

		StandaloneInputModuleEx inputModule = EventSystem.current.currentInputModule as StandaloneInputModuleEx;
		inputModule.HideMouseCursorOnKeyboardInput = false;

		ProgressController.Instance.FadeScoreText(false, MenuManager.Instance.TotalAnimationTime);

		m_grid.SetVisible(false);

		Sequencer sequencer = Sequencer.Instance;

		sequencer.SetUseLevelEditorQuad(true);
		sequencer.SetAlpha(0);
		sequencer.Stop();

		PopulateLevelList();

		string lastEditedLevel = SaveController.Instance.GetString(SaveController.Keys.LastEditedLevel);
		if (!string.IsNullOrEmpty(lastEditedLevel))
		{
			LevelListItem item = m_levelsList.FindItem((LevelListItem currentItem) =>
			{
				return lastEditedLevel == Path.GetFileName(currentItem.LevelPath);
			});

			// If no file matches the stored name, item is passed as null.
			m_levelsList.Select(item, true, true, true);
		}

		// Turn off the level game objects for now. Will turn back on after key anims have started playing.
		// B/C these gameObjects also hold all the level objects that might have to animate into view, holding
		// off on letting them active allows us to store all these objects off screen even though they don't need
		// to be visible yet.
		m_levelGameObjects.gameObject.SetActive(false);
	}

	public override void OnStartAnimateOut ()
	{
		base.OnStartAnimateOut ();

		// Saves before the exit clears the selection. OnEndAnimateOut later clears the runtime
		// level.
		Save();

		m_grid.OnStartAnimateOut();

		IsActive = false;

		StandaloneInputModuleEx inputModule = EventSystem.current.currentInputModule as StandaloneInputModuleEx;
		inputModule.HideMouseCursorOnKeyboardInput = true;
		m_selectedLevel = null;

		Sequencer sequencer = Sequencer.Instance;
		sequencer.FadeOut(MenuManager.Instance.IntroOutroTime);
	}

	public override void OnEndAnimateIn ()
	{
		base.OnEndAnimateIn ();

		m_grid.SetVisible(true);
		m_grid.Flash();

		Sequencer sequencer = Sequencer.Instance;
		sequencer.FadeIn(MenuManager.Instance.IntroOutroTime);
		sequencer.Reset();
	}

	public override void OnEndAnimateOut ()
	{
		base.OnEndAnimateOut ();

		m_levelGameObjects.gameObject.SetActive(false);

		m_levelsList.DestroyAllItems();

		Sequencer sequencer = Sequencer.Instance;
		sequencer.SetUseLevelEditorQuad(false);

		if (!m_playingLevel)
		{
			ProgressController.Instance.FadeScoreText(true, MenuManager.Instance.TotalAnimationTime);
		}

		// The runtime level is cleared only after the outro ends, since the anim callbacks look up
		// objects per cell.
		m_runtimeLevel.Clear(true);
	}

	public override void Init (Canvas parentCanvas)
	{
        base.Init(parentCanvas);

		m_pushLevel.gameObject.SetActive(false);

		m_parLoopsFlash = m_parLoops.GetComponentInChildren<FlashImage>();
		m_parMovesFlash = m_parMoves.GetComponentInChildren<FlashImage>();

		m_grid.Init();
		m_popup.Hide();
		m_hintText.gameObject.SetActive(false);

		GameObject levelObjects = new GameObject("LevelGameObjects");
		m_levelGameObjects = levelObjects.transform;
		m_levelGameObjects.gameObject.MoveToSameScene(this.gameObject);
		m_levelGameObjects.localPosition = Vector3.zero;
		m_levelGameObjects.localScale = Vector3.one;

        m_runtimeLevel = new RuntimeLevel(levelObjects, levelObjects);

		// Setup the tools' event callbacks
		for (int i = 0; i < m_tools.Length; ++i)
		{
			var tool = m_tools[i];
			// Captures forget about the loop iteration. Copy the variable before capturing in the lambda.
			tool.Init(() => { SetCurrentTool(tool.ToolType); }, this);
		}

		// Set up callbacks for the par text boxes and level name text box
		m_parLoops.onValueChanged.AddListener(OnParLoopsChanged);
		m_parMoves.onValueChanged.AddListener(OnParMovesChanged);
		m_levelName.onValueChanged.AddListener(OnNameChanged);
		m_levelName.onEndEdit.AddListener(OnEndEdit);
	}

	#region Pointer interface
	public void OnPointerDown(PointerEventData eventData)
	{
		m_mouseDown = true;

		if (m_currentLevelEditorTool != null)
		{
			Vector2I cellPosition = GetCellPosition(Input.mousePosition);
			// Presses outside the 16 by 16 grid never reach the tool.
			if (cellPosition.x >= 0 && cellPosition.x < LevelData.X_SIZE && cellPosition.y >= 0 && cellPosition.y < LevelData.Y_SIZE)
			{
				m_currentLevelEditorTool.OnMouseDown(cellPosition);
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_mouseDown = false;
		if (m_currentLevelEditorTool != null)
		{
			Vector2I cellPosition = GetCellPosition(Input.mousePosition);
			if (cellPosition.x >= 0 && cellPosition.x < LevelData.X_SIZE && cellPosition.y >= 0 && cellPosition.y < LevelData.Y_SIZE)
			{
				m_currentLevelEditorTool.OnMouseUp(cellPosition);
			}
		}
	}
	#endregion

	public void SetSelectedLevelObject(LevelObject levelObject)
	{
		m_selectedLevelObject = levelObject;
	}

	public LevelObject GetSelectedLevelObject()
	{
		return m_selectedLevelObject;
	}

	public void SetHintText(string text)
	{
		m_hintText.text = text;
		m_hintText.gameObject.SetActive(!string.IsNullOrEmpty(text));
	}

	public void RemoveAllObjects(Vector2I pos)
	{
		LevelData levelData = m_runtimeLevel.LevelData;
		levelData.ClearLevelObjects(pos.x, pos.y);

		levelData.IsDirty = true;
	}

	public LevelObjectData MakeLevelObjectData(Vector2I pos, LevelObjectData.Type levelObjectDataType)
	{
		LevelObjectData levelObjectData = (LevelObjectData)Activator.CreateInstance(LevelObjectData.GetTypeFromId(levelObjectDataType));
		levelObjectData.ObjectType = levelObjectDataType;

		m_runtimeLevel.LevelData.AddLevelObject(pos.x, pos.y, levelObjectData);

		return levelObjectData;
	}

	// Creates a LevelObjectData, then calls the other overload of CreateObject
	public LevelObject CreateObject(Vector2I position, LevelObjectData.Type levelObjectDataType)
	{
		LevelObjectData levelObjectData = MakeLevelObjectData(position, levelObjectDataType);
		return CreateObject(position, levelObjectData);
	}

	// Instantiates the peer GameObject to the given LevelObjectData
	public LevelObject CreateObject(Vector2I position, LevelObjectData levelObjectData)
	{
		LevelData levelData = m_runtimeLevel.LevelData;

		if (!levelData.Contains(position, levelObjectData))
		{
			levelData.AddLevelObject(position.x, position.y, levelObjectData);
		}

		float z = m_levelGameObjects.position.z;

		Vector3 levelObjectPosition = position.ToWorld(z);

		GameObject levelObjectPrefab = LevelObjectDataHelper.GetPrefab(levelObjectData.ObjectType);

		Debug.Assert(levelObjectPrefab != null);
		GameObject go = Instantiate(levelObjectPrefab, levelObjectPosition, Quaternion.identity) as GameObject;

		go.transform.parent = m_levelGameObjects;
		go.name = levelObjectData.ObjectType.ToString();

		LevelObject levelObject = go.GetComponentInChildren<LevelObject>();
		Debug.Assert(levelObject != null);

		levelObject.Spawn(levelObjectData, go, position.x, position.y, m_runtimeLevel);
		levelObject.OnPostSpawn();

		return levelObject;
	}

	public void OnNewLevel()
	{
		Save();
		MakeNewLevel(true);
		SaveController.Instance.SetString(SaveController.Keys.LastEditedLevel, m_runtimeLevel.LevelData.Filename);
	}

	public void OnCloneLevel()
	{
		if (m_selectedLevel == null)
		{
			return;
		}

		Save();

		LevelData levelDataInUse = m_runtimeLevel.LevelData;
		string currentName = levelDataInUse.Name;

		// Get the simple level name, sans any number suffix
		Regex numberSuffixRegex = new Regex(@"^(.*)( \d+)$");
		currentName = numberSuffixRegex.Replace(currentName, "$1");

		// Make a unique item name from the new suffix, so we don't overwrite an existing level
		string newItemSuffix = m_levelsList.FindUniqueItemSuffix(currentName);
		int overageLength = currentName.Length + newItemSuffix.Length;
		// Keeps the new name within the name field's character limit. With a limit of 20, an
		// 18-character base and a 3-character suffix, 1 character is trimmed from the end of the
		// base.
		if (overageLength > m_levelName.characterLimit)
		{
			// We need to trim off some of the name to accept the suffix
			int charactersToTrim = overageLength - m_levelName.characterLimit;
			string exceptStart = currentName.Substring(0, currentName.Length - charactersToTrim);
			currentName = exceptStart + newItemSuffix;
		}
		else
		{
			// No overflow, just append the suffix on to the end
			currentName = currentName + newItemSuffix;
		}

		// Force the level to regen a new GUID and filename.
		// Saving a level with an empty name regenerates these things.
		levelDataInUse.Name = "";

		levelDataInUse.IsDirty = true;
		Save(currentName);

		SaveController.Instance.SetString(SaveController.Keys.LastEditedLevel, levelDataInUse.Filename);
	}

	public void OnDeleteLevel()
	{
		if (m_selectedLevel == null)
		{
			return;
		}

		m_popup.CloseHandler += OnClosePopup;
		m_popup.Show("LevelEditor/DeleteLevelQuestion", true, true);
	}

	public void OnPlayLevel()
	{
		// Button is currently disabled, so how did we get here?
		if (!m_playLevel.interactable)
		{
			return;
		}

		IsActive = false;
		m_playingLevel = true;
		Save();
		string levelPath = m_selectedLevel.LevelPath;

		Sequencer sequencer = Sequencer.Instance;
		sequencer.Pause();


		// Pause song so that it doesn't restart when entering through the MenuManager and back through the MainMenuScreen
        SoundPlayer.Instance.Pause();

		// Level loading is deferred to the menu change callback, after this screen has left. The
		// path was captured beforehand because the selection is reset on exit.
		MenuManager.Instance.ChangeMenu("", delegate {
			Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.PreLoadLevel);
			var levelData = LevelData.Load(levelPath);
            GameStateManager.Instance.LoadLevel(levelData, "LevelEditor");
			sequencer.SetUseLevelEditorQuad(false);
		});
    }

	public void OnPushLevel()
	{
	}

	protected override void Update ()
	{
        base.Update();

        if (IsAnimating)
        {
            return;
        }

		m_grid.ResetHighlights();
		if (!m_popup.IsActive)
		{
			// Highlight the cell we're hovering so where we could click next is obvious
			Vector2I cellPosition = GetCellPosition(Input.mousePosition);

			m_grid.AddHighlight(cellPosition);

			if (m_selectedLevelObject != null)
			{
				m_grid.AddHighlight(m_selectedLevelObject.Position);
			}
		}

		UpdateToolbarButtons();

		if (m_mouseDown)
		{
			Vector2I cellPosition = GetCellPosition(Input.mousePosition);
			// Dragging off the grid returns early, so this frame's autosave countdown below is
			// skipped as well.
			if (cellPosition.x < 0 || cellPosition.x >= LevelData.X_SIZE || cellPosition.y < 0 || cellPosition.y >= LevelData.Y_SIZE)
			{
				return;
			}

			if (m_currentLevelEditorTool != null)
			{
				m_currentLevelEditorTool.OnMouseDownMove(cellPosition);
				// A level that has never been saved has no list entry yet. The first edit that
				// dirties it creates the file and the entry.
				if (m_selectedLevel == null && m_runtimeLevel.LevelData.IsDirty)
				{
					// New levels save immediately after the first change is made
					Save();
					SaveController.Instance.SetString(SaveController.Keys.LastEditedLevel, m_runtimeLevel.LevelData.Filename);
				}
			}
		}
		else
        {
			// Shortcuts are only read while no mouse button is held.
			UpdateShortcutKeys();
		}

		// Save returns early when nothing is dirty, so this timer only limits how often a dirty
		// level is written.
		m_saveTimer -= Time.deltaTime;
		if (m_saveTimer < 0f)
		{
			Save();
			m_saveTimer = m_saveTime;
		}
	}

	private void UpdateShortcutKeys()
    {
        // Keys typed into the name or par fields must not trigger tool shortcuts.
        if (m_levelName.isFocused || 
			m_parLoops.isFocused || 
			m_parMoves.isFocused)
        {
            return;
        }

        for (int i = 0; i < m_shortcutKeys.Length; i++)
        {
            var button = m_shortcutKeys[i];
            if (Input.GetKeyUp(button.ShortcutKey))
            {
                button.OnShortcutKeyUp();
                // At most one shortcut fires per frame: the first key in array order that was
                // released.
                break;
            }
        }
    }

	private void UpdateToolbarButtons()
	{
		// New, Clone and Play stay disabled until the level has both a name and content.
		bool noLevelData = string.IsNullOrEmpty(m_levelName.text) ||
			m_runtimeLevel.LevelData.IsEmptyLevel;

		m_newLevel.interactable = !noLevelData;
		m_cloneLevel.interactable = !noLevelData;
		m_playLevel.interactable = !noLevelData;

		m_deleteLevel.interactable = m_selectedLevel != null;
	}

	private Vector2I GetCellPosition(Vector2 mousePosition)
	{
		Vector2 rawMousePosition;
		RectTransform transform = (RectTransform)base.transform;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform, mousePosition, Camera.main, out rawMousePosition);

		// Maps a local point, with the rect's centre at zero, onto 0..16 cell units. For example,
		// on a 1600 wide rect, local x = -800 gives 0 and x = 0 gives 8.
		rawMousePosition.x = rawMousePosition.x * 16f / transform.rect.width + 8f;
		rawMousePosition.y = rawMousePosition.y * 16f / transform.rect.height + 8f;

		// Screen y grows upward but rows count down from the top, so the row is flipped. A floored
		// y of 15 becomes row 0, and a floored y of 0 becomes row 15.
		return new Vector2I(Mathf.FloorToInt(rawMousePosition.x), 16 - Mathf.FloorToInt(rawMousePosition.y) - 1);
	}

	private void SetCurrentTool(Tool newTool)
	{
		// Ends any drag on the old tool before switching. OnPointerUp with null data only reads
		// Input.mousePosition.
		OnPointerUp(null);
		m_currentLevelEditorTool = null;
		m_currentTool = newTool;

		for (int i = 0; i < m_tools.Length; ++i)
		{
			var tool = m_tools[i];
			bool selected = tool.ToolType == m_currentTool;
			tool.SetSelected(selected);

			if (selected)
			{
				m_currentLevelEditorTool = tool.LevelEditorTool;
			}
		}
    }

	private void PopulateLevelList()
	{
		string savePath = SaveController.GetSavePath();
		if (string.IsNullOrEmpty(savePath))
		{
			return;
		}

		string[] files = Directory.GetFiles(savePath, "*.level");

		foreach (string fullLevelPath in files)
		{
			string name = LevelData.GetLevelName(fullLevelPath);
			AddLevelListItem(name, fullLevelPath);
		}
	}

	private LevelListItem AddLevelListItem(string levelName, string levelPath)
	{
		LevelListItem levelListItem = Instantiate(m_levelListItemPrefab);
		levelListItem.SetName(levelName);
		levelListItem.ClickHandler += OnItemClicked;
		levelListItem.LevelPath = levelPath;
		levelListItem.RefreshWorkshopIcon();

		m_levelsList.AddItem(levelListItem.gameObject, levelListItem, true);

		return levelListItem;
    }

	private void OnItemClicked(LevelListItem item)
	{
		// Clicking the same item, do nothing
		if (m_selectedLevel == item)
		{
			return;
		}

		Save();

		m_levelsList.Deselect(m_selectedLevel);

		m_selectedLevel = item;
		m_runtimeLevel.Clear(true);

		// Load new level & wire it into the runtime level
		LevelData levelData = LevelData.Load(item.LevelPath);
		m_runtimeLevel.LevelData = levelData;
		m_runtimeLevel.Spawn(false);

		// Setting the text fields fires their change callbacks. The flag stops those from marking
		// the freshly loaded level dirty or renaming it.
		m_ignoreCallbacks = true;
		m_levelName.text = levelData.Name;
		RefreshParValues();
		m_ignoreCallbacks = false;

		SaveController.Instance.SetString(SaveController.Keys.LastEditedLevel, levelData.Filename);
	}

	/// <summary>
	/// Does nothing unless the data is dirty, and it also waits while the name field has focus. An
	/// unnamed level first gets a name, a new GUID, a list entry and the selection. A non-empty
	/// levelName takes the place of a generated unique name.
	/// </summary>
	private void Save(string levelName = "")
	{
		LevelData levelData = m_runtimeLevel.LevelData;

		if (!levelData.IsDirty)
		{
			return;
		}

		// Saving while the name is being typed would write a half-typed name. The save is retried
		// on the next timer tick or action.
		if (m_levelName.isFocused)
		{
			return;
		}
		
		if (string.IsNullOrEmpty(levelData.Name))
		{
			string baseName = LocalizationManager.GetTermTranslation(NewLevelNamePrefixTerm);
			string itemName = string.IsNullOrEmpty(levelName) ? m_levelsList.FindUniqueItemName(baseName) : levelName;

			// Gen a GUID or names could collide between levels
			levelData.RegenerateGuid();

			levelData.Name = itemName;

			// Add that level to the menu
			string fullLevelPath = LevelData.GetLevelFullPath(levelData.Filename);

			m_levelName.text = levelData.Name;
			
			m_levelsList.Deselect(m_selectedLevel);
			m_selectedLevel = AddLevelListItem(itemName, fullLevelPath);
			
			// Select the new level in the list
			m_levelsList.Select(m_selectedLevel, false, true, true);
		}
		
		levelData.Save();
	}

	#region Name
	private void OnNameChanged(string text)
	{
		if (m_selectedLevel == null || m_ignoreCallbacks)
		{
			return;
		}

		SetLevelName(text);
	}

	private void OnEndEdit(string text)
	{
		if (m_ignoreCallbacks)
		{
			return;
		}

		// Catch the one case onNameChanged doesn't, which is timing out the namefield by wiping it
		if (m_selectedLevel == null)
		{
			if (!string.IsNullOrEmpty(text))
			{
				MakeNewLevel(true, text);
			}
		}
		else if (string.IsNullOrEmpty(text))
		{
			string baseName = LocalizationManager.GetTermTranslation(NewLevelNamePrefixTerm);
			string itemName = m_levelsList.FindUniqueItemName(baseName);

			m_levelName.text = itemName;
		}
	}

	private void SetLevelName(string name)
	{
		LevelData levelData = m_runtimeLevel.LevelData;

		if (levelData.Name == name)
		{
			return;
		}

		// Assumes a selected list item. OnNameChanged only calls this when m_selectedLevel is set.
		m_selectedLevel.SetName(name);
		levelData.Name = name;
		levelData.IsDirty = true;
	}
	#endregion Name

	/// <summary>
	/// When save is true, the new empty level is written and listed straight away, under name if
	/// given. When false, the name field is cleared and nothing is written.
	/// </summary>
	private void MakeNewLevel(bool save, string name = "")
	{
		m_levelsList.Deselect(m_selectedLevel);
		m_selectedLevel = null;

		if (!save)
		{
			// There are two cases where we can end up here. If we are saving on new level,
			// we don't want to clear the name, since it has been explicitly set to something.
			// We don't save on deleting a level
			m_levelName.text = "";
		}

		// Clear level data
		m_runtimeLevel.Clear(true);

		LevelData levelData = ScriptableObject.CreateInstance<LevelData>();
		m_runtimeLevel.LevelData = levelData;

		// If it's new, mark it dirty and save to disk immediately...
		if (save)
		{
			levelData.IsDirty = true;
			Save(name);
		}

		m_ignoreCallbacks = true;
		RefreshParValues();
		m_ignoreCallbacks = false;

		SaveController.Instance.SetString(SaveController.Keys.LastEditedLevel, levelData.Filename);
	}

	private void OnClosePopup(Popup.Result result)
	{
		// Unsubscribes first so that each Show gets exactly one close callback.
		m_popup.CloseHandler -= OnClosePopup;
		if (result == Popup.Result.No)
		{
			return;
		}

		// The path is read before MakeNewLevel clears the selection. A failed disk delete is only
		// logged, and the list entry is already gone.
		string levelPath = m_selectedLevel.LevelPath;
		m_levelsList.RemoveItem(m_selectedLevel.gameObject, m_selectedLevel);

		MakeNewLevel(false);

		try
		{
			File.Delete(levelPath);
		}
		catch (Exception e)
		{
			Logger.Error("Failed to delete the level '{0}' from disk", levelPath);
			Logger.Error(e.Message);
		}
	}

	#region Pars
	private void OnParLoopsChanged(string value)
	{
		if (m_ignoreCallbacks)
		{
			return;
		}

		int intValue = 0;
		// Text that does not parse stores 0.
		int.TryParse(value, out intValue);

		LevelData levelData = m_runtimeLevel.LevelData;
		levelData.ParSequencerLoops = intValue;
		levelData.IsDirty = true;
	}

	private void OnParMovesChanged(string value)
	{
		if (m_ignoreCallbacks)
		{
			return;
		}

		int intValue = 0;
		int.TryParse(value, out intValue);

		LevelData levelData = m_runtimeLevel.LevelData;
		levelData.ParMoves = intValue;
		levelData.IsDirty = true;
	}

	private void RefreshParValues()
	{
		LevelData levelData = m_runtimeLevel.LevelData;

		m_parLoops.text = levelData.ParSequencerLoops.ToString();
		m_parMoves.text = levelData.ParMoves.ToString();
	}
	#endregion Pars

	#region Anims
	private void OnAnimStartStop(bool start, string anim, int index)
	{
		GameObject ourObject = m_levelGameObjects.gameObject;

		// Turn on if has been turned off by OnStartIn (see comments in OnStartAnimateIn)
		if (!ourObject.activeSelf)
		{
			ourObject.SetActive(true);
		}

		bool isIntro = (anim == "Intro");

		// The background animator's world position picks the grid cell whose objects play this
		// animation.
		Vector2I position = Vector2I.FromWorld(BgAnimators[index].transform.position);

		List<LevelObject> objs = m_runtimeLevel.GetObjects(position.x, position.y);
		foreach (LevelObject r in objs)
		{
			if (start)
			{
				r.StartIntroOutroAnim(anim);
			}
			else
			{
				r.StopIntroOutroAnim(isIntro);
			}
		}

		// The ground lives outside of the game objects
		GameObject ground = m_runtimeLevel.GetGround(position);
		if (ground != null)
		{
			// The ground is scaled to zero at the start of an intro and at the end of an outro,
			// and to full size otherwise.
			Vector3 scale = (start && isIntro) || (!start && !isIntro) ? Vector3.zero : Vector3.one;
			ground.transform.localScale = scale;
		}
	}

	private void OnAnimPlay(int index, string anim)
	{
		Vector2I position = Vector2I.FromWorld(BgAnimators[index].transform.position);
		
		List<LevelObject> objs = m_runtimeLevel.GetObjects(position.x, position.y);
		foreach (LevelObject r in objs)
		{
			r.PlayIntroOutroAnim(anim);
		}
		
		// The ground lives outside the game obj's hierarchy
		GameObject ground = m_runtimeLevel.GetGround(position);
		if (ground != null)
		{
			// The ground animator is disabled by default
			Animator animator = ground.GetComponent<Animator>();
			animator.enabled = true;
			animator.Play(anim);
		}
	}
	#endregion Anims
}
