/*
 * Runs one puzzle level as a singleton. It loads the level's scene additively, spawns objects and
 * ground through RuntimeLevel, plays intro and outro animations cell by cell, drives an optional
 * countdown off the sequencer, and tracks moves, sequencer loops and completed targets for the
 * HUD. Awake leaves the component disabled; the LoadLevel coroutine enables it and calls Reset,
 * which spawns everything and runs PlayIntro, then StartCountdown, then OnGameStarted. When the
 * targets are not all complete, a recursive search over crates, chord crate groups and pivots
 * decides whether the level is stuck. That search shares hash sets as recursion guards and as a
 * per-pass cache. Cells are indexed as x + y * GridSize.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;

/// <summary>
/// Overrides the base class's per-style animation coroutines. Each override orders the grid cell
/// indices in its own way and hands them to PlayImp, which plays them over the intro or outro time.
/// </summary>
public class LevelController : IntroOutroAnimationBehaviour {

    /// <summary>
    /// Side length of the square grid. OnSequencerStepped also treats step GridSize - 1 as the last
    /// step of a sequencer loop.
    /// </summary>
    private const int GridSize = LevelData.X_SIZE;

    /// <summary>
    /// Length of every per-cell array here. A cell (x, y) is stored at x + y * GridSize, so on a
    /// grid of 16 the cell (3, 2) is index 35.
    /// </summary>
    private const int NumGridCells = GridSize * GridSize;

    /// <summary>
    /// These prefabs are only handed out through read-only properties; this class never
    /// instantiates them itself.
    /// </summary>
    [SerializeField]
    private GameObject m_extendedTargetLinePrefab = null;

    public GameObject ExtendedTargetLinePrefab { get { return m_extendedTargetLinePrefab; } }

    [SerializeField]
    private GameObject m_extendedTargetShadowLinePrefab = null;

    public GameObject ExtendedTargetShadowLinePrefab { get { return m_extendedTargetShadowLinePrefab; } }

    /// <summary>
    /// Lets Unity read data saved under the name m_chordLinkPrefab into this field.
    /// </summary>
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("m_chordLinkPrefab")]
    private GameObject m_chordLinkCratePrefab = null;

    public GameObject ChordLinkCratePrefab { get { return m_chordLinkCratePrefab; } }

    [SerializeField]
    private GameObject m_chordLinkTargetPrefab = null;

    public GameObject ChordLinkTargetPrefab { get { return m_chordLinkTargetPrefab; } }

    [SerializeField]
    private Vector3 m_spawnPos = new Vector3(8.74642f, -6.153745f, 0f);

    [SerializeField]
    private float m_crateOnTargetScale = 0.65f;

    public float CrateOnTargetScale { get { return m_crateOnTargetScale; } }

    [SerializeField]
    private float m_onTargetScale = 0.65f;

    public float OnTargetScale { get { return m_onTargetScale; } }

    /// <summary>
    /// Destroyed with their GameObjects in Awake, so these toggle groups never appear in a running
    /// level.
    /// </summary>
    [Header("UI")]
    [SerializeField]
    private ToggleGroup m_levelPacks = null;

    [SerializeField]
    private ToggleGroup m_themePacks = null;

    /// <summary>
    /// Seconds that WaitForGameOverTap waits, after the progress UI has hidden, before it starts
    /// accepting a key press.
    /// </summary>
    [SerializeField]
    private float m_gameOverInputDelay = 1f;

    // Intro and outro animation
    [Header("Intro/outro animation")]
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("m_introOutroTime")]
    private float m_introTime = 2f;

    /// <summary>
    /// None skips the intro entirely. PinWipeFromPlayer makes Play and StartStop leave players
    /// alone during the intro.
    /// </summary>
    [SerializeField]
    private AnimationType m_introAnimType = AnimationType.Random;

    /// <summary>
    /// PlayImp spreads outro cells over this many seconds. When no cell has visible ground, it
    /// simply waits this long.
    /// </summary>
    [SerializeField]
    private float m_outroTime = 0.75f;

    /// <summary>
    /// ReturnToMainMenuDelay skips the outro when this is None, but AnimateAndResetLevel passes it
    /// to PlayAnimsImp regardless.
    /// </summary>
    [SerializeField]
    private AnimationType m_outroAnimType = AnimationType.Random;

    /// <summary>
    /// Seconds PlayPinWipe waits, after reassigning the players' positions, before the intro wipe
    /// spreads out from the first player.
    /// </summary>
    [SerializeField]
    private float m_pinwipePlayerHoldTime = 0.5f;

    [Header("Audio")]
    [SerializeField]
    private AudioClip m_countdownClip = null;

    /// <summary>
    /// Played once at the start of PlayAnimsImp for an intro, and skipped when not assigned.
    /// </summary>
    [SerializeField]
    private AudioClip m_introClip = null;

    [SerializeField]
    private AudioClip m_outroClip = null;

    /// <summary>
    /// After the game-over tap, the time of the first animation event on its WhiteFlash clip is
    /// passed to Sequencer.FadeOut.
    /// </summary>
    [SerializeField]
    private Animator m_whiteFlash = null;

    private RuntimeLevel m_runtimeLevel;

    /// <summary>
    /// Per-cell handle into m_groundBatch, filled by OnGroundObjectCreated. A value of -1 marks a
    /// cell where no ground sprite was added.
    /// </summary>
    private int[] m_groundBatchHandles;

    /// <summary>
    /// Per-cell Animator of the ground object. It is cleared before each spawn, so cells without
    /// ground hold null.
    /// </summary>
    private Animator[] m_groundAnimators;

    /// <summary>
    /// Every ITarget from the last spawn, cached so completion checks don't scan the whole grid.
    /// </summary>
    private ITarget[] m_targets;

    private GameObject m_levelObjects;

    private GameObject m_groundObjects;

    /// <summary>
    /// Found by type after the level scene loads. It is set to null when returning to the main
    /// menu, which makes TriggerActivators return early.
    /// </summary>
    private GameObjectActivator[] m_activators;

    private BatchRendererBatch m_groundBatch;

    /// <summary>
    /// Completed-target count from the previous UpdateTargetsComplete call, used to tell the HUD
    /// whether the count rose.
    /// </summary>
    private int m_lastTargetsComplete;

    /// <summary>
    /// Set to 5 by StartCountdown and decremented once per countdown beat. The HUD therefore shows
    /// 4, 3, 2, 1, 0, and reaching -1 ends the countdown.
    /// </summary>
    private int m_countdown;

    /// <summary>
    /// UI faders found after the scene loads. During intro and outro their CanvasGroup alpha moves
    /// together with the sequencer's alpha.
    /// </summary>
    private UIFader[] m_fadeUI;

    private int m_numMoves;

    private int m_numSequencerLoops;

    /// <summary>
    /// Set when the sequencer reaches step 0. A loop is counted only when the sequencer has passed
    /// step 0 since the game started or since the last counted loop.
    /// </summary>
    private bool m_loopStarted;

    /// <summary>
    /// Whether the last UpdateFailState found a stuck crate. Only changes of this flag start or
    /// stop the HUD's undo and reset prompts.
    /// </summary>
    private bool m_inFailState;

    /// <summary>
    /// Cell index whose Play call ends the current reveal, or -1 when no reveal is running.
    /// </summary>
    private int m_lastRevealIndex;

    /// <summary>
    /// Reused across game overs. Its three keys are overwritten before each levelComplete analytics
    /// event.
    /// </summary>
    private Dictionary<string, object> m_gameOverEventData = new Dictionary<string, object>();

    /// <summary>
    /// Set by the first Awake; any later instance logs an error and destroys its own GameObject.
    /// </summary>
    public static LevelController Instance { get; private set; }

    /// <summary>
    /// Flipped by TogglePause. This class only broadcasts the Pause event and does not halt
    /// anything itself.
    /// </summary>
    public bool Paused { get; private set; }

    public bool HasGameStarted { get; private set; }

    public int NumMoves { get { return m_numMoves; } }

    public int NumSequencerLoops { get { return m_numSequencerLoops; } }

    /// <summary>
    /// Set in OnGameOver and cleared by Reset. While it is true, sequencer loops are no longer
    /// counted.
    /// </summary>
    public bool GameIsOver { get; private set; }

    /// <summary>
    /// True from RevealObjects until the reveal's last cell plays, or until any StartStop call with
    /// start set to false.
    /// </summary>
    public bool RevealingObjects { get; private set; }

    public bool DebugMode { get; set; }

    public bool DebugPar { get; set; }

    public LevelData LevelData { get { return m_runtimeLevel.LevelData; } }

    public RuntimeLevel RuntimeLevel { get { return m_runtimeLevel; } }

    /// <summary>
    /// True while PlayAnimsImp runs; TogglePause refuses to act while it is set.
    /// </summary>
    public bool Animating { get; private set; }

    /// <summary>
    /// True only between the optional success-clip wait and the end of the outro in
    /// ReturnToMainMenuDelay.
    /// </summary>
    public bool ReturningToMainMenu { get; private set; }

    public float IntroTime { get { return m_introTime; } }

    public float OutroTime { get { return m_outroTime; } }

    /// <summary>
    /// Ignored outside play, before the game has started, during intro or outro, on splash and
    /// onboarding levels, while menus animate, and while the sequencer runs in reverse.
    /// </summary>
    public void TogglePause() {
        MenuManager menuManager = MenuManager.Instance;
        if (
            !GameStateManager.Instance.InGame ||
            !HasGameStarted ||
            Animating ||
            LevelData.IsSplash ||
            LevelData.IsOnboardingLevel ||
            menuManager.IsAnimating
        ) {
            return;
        }

        if (Sequencer.Instance.Reverse) {
            return;
        }

        Paused = !Paused;
        EventManager.Instance.BroadcastEvent(EventManager.Event.Pause);
    }

    /// <summary>
    /// Activates the ground and objects of the given cells, then plays a pin-wipe intro over just
    /// those cells. Cells without ground are skipped for activation but are still passed to the
    /// animation.
    /// </summary>
    public void RevealObjects(List<Vector2I> positions) {
        // Stays -1 until PlayImp picks the reveal's last cell, so no earlier cell can end the
        // reveal.
        m_lastRevealIndex = -1;
        RevealingObjects = true;

        for (int i = 0; i < positions.Count; ++i) {
            Vector2I pos = positions[i];
            GameObject ground = m_runtimeLevel.GetGround(pos);
            if (ground == null) {
                continue;
            }

            ground.SetActive(true);
            EnableGround(pos, true);
            EnableObjects(pos, true);
        }

        StartCoroutine(PlayAnims(AnimationType.PinWipeFromPlayer, "Intro", StartStop, m_groundAnimators, positions, true));
    }

    /// <summary>
    /// When wait is true, the exit is delayed by the success clip's length before the outro starts.
    /// </summary>
    public void ReturnToMainMenu(bool wait) {
        StartCoroutine(ReturnToMainMenuDelay(wait));
    }

    /// <summary>
    /// Does nothing when a level is already set, unless force is true. With doSwitchScene, the
    /// level's scene is loaded additively only if it is not already loaded. Without it, the scene
    /// is expected to be loaded already. An empty scene name makes the coroutine skip loading and
    /// go straight to the reset.
    /// </summary>
    public void LoadLevel(LevelData levelData, bool doSwitchScene, bool force) {
        if (LevelData != null && !force) {
            return;
        }

        string newScene = levelData.Scene;

        // Assigned before the scene loads, so LevelData is already available to everything
        // triggered by the load and by the reset broadcasts.
        m_runtimeLevel.LevelData = levelData;

        string sceneToLoad = "";

        if (doSwitchScene) {
            if (!GetIsSceneLoaded(levelData.Scene)) {
                sceneToLoad = newScene;
            }
        } else {
            Debug.Assert(GetIsSceneLoaded(levelData.Scene), "Currently loaded level scene is not the same as the scene specified in the LevelData!");
        }

        StartCoroutine(LoadLevel(sceneToLoad));
    }

    /// <summary>
    /// Example: for a LevelData scene path of Levels/Pack/Foo, this returns true only once a scene
    /// named Foo is present and has finished loading.
    /// </summary>
    private static bool GetIsSceneLoaded(string sceneName) {
        for (int i = 0; i < SceneManager.sceneCount; ++i) {
            Scene scene = SceneManager.GetSceneAt(i);
            // Matched by file name, as LoadLevel finds the scene, so one scene name contained in
            // another does not match.
            if (scene.name == Path.GetFileName(sceneName) && scene.isLoaded) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// After an optional additive load, PreGameReset is broadcast and the component is enabled.
    /// Activators and faders are then searched for across the loaded scenes, and finally Reset
    /// spawns the level.
    /// </summary>
    private IEnumerator LoadLevel(string sceneName) {
        if (!string.IsNullOrEmpty(sceneName)) {
            Debug.AssertFormat(!GetIsSceneLoaded(sceneName), "Scene '{0}' is about to be additively loaded, but it is currently loaded!", sceneName);
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            // Making the new scene active means GameObjects created later, such as by the spawn,
            // belong to the level scene and unload with it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(Path.GetFileName(sceneName)));
        }

        EventManager.Instance.BroadcastEvent(EventManager.Event.PreGameReset);
        enabled = true;
        // Searched only after the load, because FindObjectsOfType sees only loaded, active
        // objects.
        m_activators = FindObjectsOfType<GameObjectActivator>();
        m_fadeUI = FindObjectsOfType<UIFader>();
        Reset();
    }

    #region Public Methods

    public void IncMoves() {
        SetMoves(m_numMoves + 1);
    }

    /// <summary>
    /// The HUD bar shows the share of par still left: with par 10 and 4 moves it gets 0.6. The last
    /// argument flags going over par; a par of 0 always sets that flag and shows a full bar.
    /// </summary>
    public void SetMoves(int numMoves, bool ping = true) {
        m_numMoves = numMoves;

        if (LevelData.ShowMovesProgress) {
            int par = LevelData.ParMoves;
            // Avoids dividing by a par of zero.
            float progress = par == 0 ? 0f : (float)numMoves / par;
            HudManager.Instance.SetMovesProgress(1f - progress, ping, numMoves > LevelData.ParMoves || par == 0);
        }
    }

    public void IncSequencerLoops() {
        SetSequencerLoops(m_numSequencerLoops + 1);
    }

    /// <summary>
    /// Same scheme as SetMoves, measured against ParSequencerLoops. With par 3, three loops give a
    /// bar of 0, and a fourth gives 1 - 4/3, about -0.33, and flags over par.
    /// </summary>
    public void SetSequencerLoops(int numLoops, bool ping = true) {
        m_numSequencerLoops = numLoops;

        if (LevelData.ShowLoopsProgress) {
            int par = LevelData.ParSequencerLoops;
            float progress = par == 0 ? 0f : (float)numLoops / par;
            HudManager.Instance.SetLoopsProgress(1f - progress, ping, numLoops > LevelData.ParSequencerLoops || par == 0);
        }
    }

    public bool IsUnderParSequencerLoops() {
        return LevelData.IsUnderParSequencerLoops(m_numSequencerLoops);
    }

    /// <summary>
    /// Plays the outro before Reset respawns the level; see AnimateAndResetLevel.
    /// </summary>
    public void ResetLevel() {
        StartCoroutine(AnimateAndResetLevel());
    }

    /// <summary>
    /// Activates or deactivates the ground GameObject at a cell. Cells without ground are ignored.
    /// </summary>
    public void EnableGround(Vector2I position, bool enabled) {
        if (!m_runtimeLevel.HasGround(position)) {
            return;
        }

        GameObject obj = m_runtimeLevel.GetGround(position);
        if (obj == null) {
            return;
        }

        obj.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Switches every object at the cell on or off, players and targets included.
    /// </summary>
    public void EnableObjects(Vector2I position, bool enabled) {
        List<LevelObject> objects = m_runtimeLevel.GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i) {
            LevelObject obj = objects[i];
            obj.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Tests every active crate for being stuck and marks its whole chord group with the result.
    /// The HUD prompts change only when the overall answer changes. m_checkedCrates collects crates
    /// already marked in this pass, so later searches reuse their verdict instead of recursing. It
    /// must be empty on entry and is cleared at the end.
    /// </summary>
    public void UpdateFailState() {
        bool wasInFailState = false;

        Debug.Assert(m_checkedCrates.Count == 0);
        for (int i = 0; i < NumGridCells; ++i) {
            List<LevelObject> objects = m_runtimeLevel.GetObjects(i);
            if (objects == null || objects.Count == 0) {
                continue;
            }

            for (int j = 0; j < objects.Count; ++j) {
                CrateLevelObject crate = objects[j] as CrateLevelObject;
                if (crate == null || !crate.gameObject.activeSelf) {
                    continue;
                }

                // The recursion guards are cleared for each root crate, so every search begins
                // with nothing on its path.
                m_checkingCrates.Clear();
                m_checkingPivots.Clear();
                m_checkingChords.Clear();

                if (CheckFailState(crate)) {
                    wasInFailState = true;

                    // A stuck crate flags every crate in its ChordCrates array and records each
                    // one as judged for the rest of the pass.
                    CrateLevelObject[] chordCrates = crate.ChordCrates;
                    for (int l = 0, count = chordCrates.Length; l < count; ++l) {
                        CrateLevelObject chordCrate = chordCrates[l];
                        chordCrate.IsInFailState = true;
                        m_checkedCrates.Add(chordCrate);
                    }
                }
                else if (crate.IsInFailState) {
                    // Reached for a crate that can move but was flagged stuck earlier; its group
                    // is cleared, so a move that frees it removes the flag.
                    CrateLevelObject[] chordCrates = crate.ChordCrates;
                    for (int l = 0, count = chordCrates.Length; l < count; ++l) {
                        CrateLevelObject chordCrate = chordCrates[l];
                        chordCrate.IsInFailState = false;
                        m_checkedCrates.Add(chordCrate);
                    }
                }
            }
        }

        // Cleared so that verdicts never carry into the next pass, which the assert at the top
        // relies on.
        m_checkedCrates.Clear();

        HudManager hud = HudManager.Instance;

        // Entering the stuck state plays the undo prompt. Leaving it stops both the undo and the
        // reset prompts.
        if (wasInFailState && !m_inFailState) {
            m_inFailState = true;
            hud.PlayUndoAnim();
        }
        else if (!wasInFailState && m_inFailState) {
            m_inFailState = false;
            hud.StopUndoAnim();
            hud.StopResetAnim();
        }
    }

    /// <summary>
    /// A level with no targets never completes on its own; only forceComplete ends it. Whenever the
    /// game does not end, the stuck check runs instead.
    /// </summary>
    public void CheckLevelComplete(bool forceComplete) {
        bool allTargetsComplete = false;
        // UpdateTargetsComplete is evaluated first, so HUD progress updates even when the level
        // has no targets.
        allTargetsComplete |= UpdateTargetsComplete() && m_targets.Length != 0;

        if (forceComplete || allTargetsComplete) {
            OnGameOver();
        }
        else {
            UpdateFailState();
        }
    }

    /// <summary>
    /// For each activator in the scene, the first entry in the cell's control list with the same
    /// GameObject name sets its state. Activators not named there keep their current state.
    /// </summary>
    public void TriggerActivators(Vector2I position) {
        LevelData.GameObjectControl goc = LevelData.GetGoc(position.x, position.y);

        // With no control data for this cell, or with activators cleared on leaving the level,
        // there is nothing to toggle.
        if (
            goc == null ||
            m_activators == null
        ) {
            return;
        }
        for (int i = 0; i < m_activators.Length; ++i) {
            GameObjectActivator activator = m_activators[i];

            for (int j = 0; j < goc.m_gameObjects.Count; ++j) {
                LevelData.GameObjectControl.Activator controlActivator = goc.m_gameObjects[j];
                if (controlActivator.m_gameObjectName.Equals(activator.name)) {
                    activator.SetActive(controlActivator.m_activate);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// While the level is stuck, every player move also plays the HUD's reset prompt.
    /// </summary>
    public void OnPlayerMoved() {
        if (m_inFailState) {
            HudManager.Instance.PlayResetAnim();
        }
    }

    /// <summary>
    /// Counts completed targets, sends the remaining share to the HUD, and returns true when all
    /// are complete, which includes the case of no targets. The second HUD argument is true only if
    /// the count rose: going from 2 to 3 of 4 targets sends 0.25 and true.
    /// </summary>
    public bool UpdateTargetsComplete() {
        int targetsComplete = 0;
        for (int i = 0; i < m_targets.Length; ++i) {
            if (m_targets[i].IsComplete) {
                ++targetsComplete;
            }
        }

        bool isUnder = targetsComplete > m_lastTargetsComplete;
        m_lastTargetsComplete = targetsComplete;

        float progress = m_targets.Length == 0 ? 0f : (float)targetsComplete / m_targets.Length;
        HudManager.Instance.SetCompletionProgress(1f - progress, isUnder);
        return targetsComplete == m_targets.Length;
    }

    #endregion // Public Methods

    #region Unity Methods

    /// <summary>
    /// Builds the shared containers, the RuntimeLevel and the per-cell arrays before any level
    /// loads, then leaves the component disabled until LoadLevel's coroutine enables it.
    /// </summary>
    private void Awake() {
        Destroy(m_levelPacks.gameObject);
        Destroy(m_themePacks.gameObject);

        // Don't want any transform on the level controler obj to affect contained meshes
        transform.position = Vector3.zero;

        // Only the first instance survives; a second one logs an error and destroys its own
        // GameObject.
        if (Instance != null) {
            Debug.LogError("LevelController instance already exists!");
            Destroy(gameObject);
            return;
        }

        Instance = this;

        Sequencer sequencer = Sequencer.Instance;
        // Subscribed once for this object's lifetime. Loop counting then depends on the guards
        // inside OnSequencerStepped.
        sequencer.SequencerStepped += OnSequencerStepped;

        // Both containers sit at z -3.5 under this transform, which Awake has just placed at the
        // origin.
        Vector3 spawnPos = new Vector3(0f, 0f, -3.5f);

        m_levelObjects = new GameObject("LevelObjects");
        Transform levelObjectsTransform = m_levelObjects.transform;
        levelObjectsTransform.position = spawnPos;
        levelObjectsTransform.rotation = Quaternion.identity;
        levelObjectsTransform.parent = transform;

        m_groundObjects = new GameObject("GroundObjects");
        Transform groundObjectsTransform = m_groundObjects.transform;
        groundObjectsTransform.position = spawnPos;
        groundObjectsTransform.rotation = Quaternion.identity;
        groundObjectsTransform.parent = transform;

        // The creation handlers are attached before any Spawn, so every ground sprite gets a batch
        // handle and an animator entry.
        m_runtimeLevel = new RuntimeLevel(m_levelObjects, m_groundObjects);
        m_runtimeLevel.LevelObjectCreatedHandler += OnLevelObjectCreated;
        m_runtimeLevel.GroundObjectCreatedHandler += OnGroundObjectCreated;

        m_groundBatch = BatchRenderer.Instance.GetBatch(BatchRenderer.BatchConfig.BatchType.Ground);

        m_groundAnimators = new Animator[NumGridCells];

        // -1 marks cells that have no entry in the ground batch.
        m_groundBatchHandles = new int[NumGridCells];
        for (int i = 0; i < NumGridCells; ++i) {
            m_groundBatchHandles[i] = -1;
        }

        // Disabled until a level has loaded; LoadLevel re-enables it, and ReturnToMainMenuDelay
        // disables it again.
        enabled = false;
    }

    #endregion // Unity Methods

    #region Handlers

    /// <summary>
    /// Counts a loop when step GridSize - 1 is reached after a step 0 in the same pass. If the game
    /// starts mid-loop, that partial loop is not counted.
    /// </summary>
    private void OnSequencerStepped(int x) {
        if (!HasGameStarted || GameIsOver) {
            return;
        }

        if (x == 0) {
            m_loopStarted = true;
        }

        if (x == GridSize - 1 && m_loopStarted) {
            m_loopStarted = false;
            IncSequencerLoops();
        }
    }

    /// <summary>
    /// Each spawned object starts active only if its data says so. Players are registered with
    /// PlayerController as they are created.
    /// </summary>
    private void OnLevelObjectCreated(LevelObject levelObject) {
        levelObject.gameObject.SetActive(levelObject.Data.Enabled);

        if (levelObject.ObjectType == LevelObjectData.Type.Player) {
            PlayerLevelObject player = (PlayerLevelObject)levelObject;
            PlayerController.Instance.AddPlayer(player);
        }
    }

    /// <summary>
    /// Registers the ground sprite with the ground batch and records its handle and Animator at
    /// index x + y * GridSize before applying the enabled flag.
    /// </summary>
    private void OnGroundObjectCreated(Vector2I pos, SpriteRenderer spriteRenderer, bool groundEnabled) {
        int index = pos.x + pos.y * GridSize;
        m_groundBatchHandles[index] = m_groundBatch.Add(spriteRenderer);

        GameObject groundObj = spriteRenderer.gameObject;
        m_groundAnimators[index] = groundObj.GetComponent<Animator>();

        groundObj.SetActive(groundEnabled);
    }

    #endregion // Handlers

    #region Private Methods

    /// <summary>
    /// Order matters here. The batch renderer is emptied and hidden, old players and objects are
    /// cleared, and the level is spawned. Targets are then cached, and every object gets
    /// OnPreBuildMeshes before the meshes are built and shown.
    /// </summary>
    private void SpawnEverything() {
        // The level's tempo is applied before anything spawns.
        Sequencer.Instance.Bpm = LevelData.Bpm;

        BatchRenderer batchRenderer = BatchRenderer.Instance;

        batchRenderer.RemoveAll();
        batchRenderer.SetVisible(false);
        PlayerController.Instance.ClearPlayers();
        m_runtimeLevel.Clear(false);

        Debug.Assert(m_groundAnimators.Length == NumGridCells);
        // Cleared so a cell without ground in this level keeps no animator from the previous one.
        System.Array.Clear(m_groundAnimators, 0, m_groundAnimators.Length);

        // Generates the level objects.
        m_runtimeLevel.Spawn(false);

        PlayerController.Instance.OnObjectsCreated();

        int numTargets = 0;
        // Counts every ITarget, the same set the array is filled with below.
        for (int i = 0; i < NumGridCells; ++i) {
            List<LevelObject> objects = m_runtimeLevel.GetObjects(i);
            for (int j = 0; j < objects.Count; ++j) {
                LevelObject obj = objects[j];
                if (obj is ITarget) {
                    ++numTargets;
                }
            }
        }

        // Cache the targets so as we don't have to keep querying all level objects to get the targets ...
        m_targets = new ITarget[numTargets];
        int index = 0;
        for (int i = 0; i < NumGridCells; ++i) {
            List<LevelObject> objects = m_runtimeLevel.GetObjects(i);
            for (int j = 0; j < objects.Count; ++j) {
                ITarget target = objects[j] as ITarget;
                if (target != null) {
                    m_targets[index++] = target;
                }
            }
        }

        // Primes m_lastTargetsComplete and the HUD bar from the freshly cached targets.
        UpdateTargetsComplete();

        // Tell all level objects that they can pre-build their meshes as the BatchRenderer is about to lock down.
        // I.e. for ExtendedTargetLevelObjects they must create their child objects now
        for (int i = 0; i < NumGridCells; ++i) {
            List<LevelObject> objects = m_runtimeLevel.GetObjects(i);
            for (int j = 0; j < objects.Count; ++j) {
                objects[j].OnPreBuildMeshes();
            }
        }

        // Meshes are built here...
        batchRenderer.BuildMeshes();
        batchRenderer.SetVisible(true);
    }

    /// <summary>
    /// Only the first player's starting cell triggers activators. HasGameStarted is set before
    /// GameStarted is broadcast, so listeners already see the game as running.
    /// </summary>
    private void OnGameStarted() {
        PlayerController playerController = PlayerController.Instance;
        if (playerController.HasPlayers) {
            // Trigger activators on starting position
            PlayerLevelObject player = playerController.GetPlayer(0);
            TriggerActivators(player.Position);
        }
        HasGameStarted = true;
        EventManager.Instance.BroadcastEvent(EventManager.Event.GameStarted);
    }

    /// <summary>
    /// Completes the HUD bars for any par that was met, then reads TotalStars before and after
    /// broadcasting GameOver. If the stored total changed, or the level has no pack, the progress
    /// animation runs from the old total.
    /// </summary>
    private void OnGameOver() {
        HudManager hudManager = HudManager.Instance;

        if (LevelData.ShowMovesProgress && LevelData.IsUnderParMoves(m_numMoves)) {
            hudManager.SetMovesProgressComplete();
        }

        if (LevelData.ShowLoopsProgress && LevelData.IsUnderParSequencerLoops(m_numSequencerLoops)) {
            hudManager.SetLoopsProgressComplete();
        }

        if (LevelData.ShowCompletionProgress) {
            hudManager.SetCompletionProgressComplete();
        }

        SaveController saveController = SaveController.Instance;

        int preTotalStars = saveController.GetInt(SaveController.Keys.TotalStars);

        SoundPlayer.Instance.PlaySuccess();
        hudManager.SetHudInteractable(false);
        GameIsOver = true;

        EventManager.Instance.BroadcastEvent(EventManager.Event.GameOver);

        int totalStars = saveController.GetInt(SaveController.Keys.TotalStars);
        if (preTotalStars != totalStars || LevelData.Pack == null) {
            ProgressController.Instance.AnimateGameOver(preTotalStars);
        }

        // Splash levels stop here, with no tap wait and no analytics event.
        if (LevelData.IsSplash) {
            return;
        }

        StartCoroutine(WaitForGameOverTap());

        // Onboarding levels still wait for the tap but send no analytics event.
        if (LevelData.IsOnboardingLevel) {
            return;
        }

        m_gameOverEventData["pack"] = LevelData.Pack != null ? LevelData.Pack.Name : "<no pack>";
        m_gameOverEventData["name"] = LevelData.name;
        m_gameOverEventData["totalStars"] = totalStars;
        AnalyticsManager.Instance.LogEvent("levelComplete", m_gameOverEventData);
    }

    /// <summary>
    /// Shows 4, the first value DoCountdown will display.
    /// </summary>
    private void ResetCountdownText() {
        HudManager.Instance.SetCountdownText("4");
    }

    /// <summary>
    /// Without a countdown, the HUD becomes interactable and the game starts at once. With one,
    /// OnSequencerSteppedDelay is subscribed before the sequencer resets, so the first scheduled
    /// steps already drive the count.
    /// </summary>
    private void StartCountdown() {
        Sequencer sequencer = Sequencer.Instance;
        HudManager hudManager = HudManager.Instance;

        if (!LevelData.HasCountdown) {
            hudManager.SetHudInteractable(true);
            hudManager.SetCountdownEnabled(false);
            OnGameStarted();
            sequencer.Reset();
            return;
        }

        ResetCountdownText();
        hudManager.SetHudInteractable(false);
        m_countdown = 5;
        sequencer.SequencerSteppedDelay += OnSequencerSteppedDelay;
        sequencer.Reset();
    }

    /// <summary>
    /// Every fourth step (0, 4, 8, ...) schedules one count after delay seconds. The clip plays
    /// while m_countdown is above 1 at that moment, so it sounds for the first four beats only.
    /// </summary>
    private void OnSequencerSteppedDelay(int nextx, float delay) {
        if (nextx % 4 == 0) {
            if (m_countdown > 1) {
                SoundPlayer.Instance.Play(m_countdownClip, delay, 1f, 0f, 1f, false);
            }
            StartCoroutine(DoCountdown(delay));
        }

        // The game start is timed a quarter of a sixteenth before step GridSize - 1 is due.
        if (nextx == GridSize - 1 && !HasGameStarted) {
            delay -= Sequencer.Instance.SixteenthDuration * 0.25f;
            StartCoroutine(StartGame(delay));
        }
    }

    private IEnumerator StartGame(float delay) {
        yield return new WaitForSeconds(delay);
        OnGameStarted();
    }

    /// <summary>
    /// After delay, decrements the count and shows it. Reaching -1 unsubscribes from the sequencer,
    /// hides the countdown and makes the HUD interactable.
    /// </summary>
    private IEnumerator DoCountdown(float delay) {
        yield return new WaitForSeconds(delay);

        --m_countdown;
        HudManager hudManager = HudManager.Instance;

        if (m_countdown == -1) {
            Sequencer.Instance.SequencerSteppedDelay -= OnSequencerSteppedDelay;
            hudManager.SetCountdownEnabled(false);
            hudManager.SetHudInteractable(true);
        }
        else {
            hudManager.SetCountdownEnabled(true);
            hudManager.SetCountdownText(m_countdown.ToString());

            // Don't wanna shake on last count
            if (m_countdown > 0) {
                CameraShakeController.Instance.Play(CameraShakeController.Intensity.Low);
            }
        }
    }

    /// <summary>
    /// Waits for the progress UI to hide and for m_gameOverInputDelay seconds, then for a key press
    /// and its release. Splash levels skip the game-over animation while waiting.
    /// </summary>
    private IEnumerator WaitForGameOverTap() {
        // Wait for progress controller UI to disappear
        while (ProgressController.Instance.Hiding) {
            yield return null;
        }

        float timer = m_gameOverInputDelay;
        while (timer >= 0f) {
            timer -= Time.deltaTime;
            yield return null;
        }

        HudManager hudManager = HudManager.Instance;
        if (LevelData.IsSplash) {
            while (!Input.anyKeyDown) {
                yield return null;
            }
        }
        else {
            hudManager.PlayGameOverAnim();
            while (!Input.anyKeyDown) {
                yield return null;
            }
        }

        // Waiting for the release keeps the same press from being read again by whatever runs
        // next.
        while (Input.anyKey) {
            yield return null;
        }

        hudManager.SetGameOverEnabled(false);

        EventManager.Instance.BroadcastEvent(EventManager.Event.UIClick);

        // Update(0) applies the Play call immediately, so the clip info read below already belongs
        // to WhiteFlash. The first event's time, or 0 if the clip has none, goes to
        // Sequencer.FadeOut.
        m_whiteFlash.Play("WhiteFlash");
        m_whiteFlash.Update(0);
        float switchProgress = 0f;
        AnimatorClipInfo animInfo = m_whiteFlash.GetCurrentAnimatorClipInfo(0)[0];
        AnimationEvent[] events = animInfo.clip.events;
        switchProgress = events.Length > 0 ? events[0].time : 0f;
        Sequencer.Instance.FadeOut(switchProgress);
    }

    /// <summary>
    /// Restarts the level from scratch. Faders are reactivated, counters cleared, everything
    /// respawned and GameReset broadcast; then the HUD bars are reset and the intro started. For a
    /// level already completed, the HUD bars are then drawn as finished.
    /// </summary>
    private void Reset() {
        for (int i = 0; i < m_fadeUI.Length; i++) {
            // Need to make sure the ui is enabled as they are implemented with Doe fade tweens that need to complete
            m_fadeUI[i].gameObject.SetActive(true);

            m_fadeUI[i].CanvasGroup.blocksRaycasts = true;
        }

        // Zeroed so targets already complete at spawn count as a rise in the first update.
        m_lastTargetsComplete = 0;

        GameIsOver = false;
        m_numMoves = 0;
        m_numSequencerLoops = 0;
        m_loopStarted = false;
        m_inFailState = false;
        HasGameStarted = false;

        HudManager hudManager = HudManager.Instance;
        hudManager.SetCountdownEnabled(false);

        SpawnEverything();

        EventManager.Instance.BroadcastEvent(EventManager.Event.GameReset);

        // This needs to happen after the GameReset event,
        // Because the SlitherLevelObject modifies position
        SetMoves(0, false);
        SetSequencerLoops(0, false);

        // Starts from a full bar; UpdateTargetsComplete then lowers it for any targets already
        // complete.
        hudManager.SetCompletionProgress(1f);
        UpdateTargetsComplete();

        StartCoroutine(PlayIntro());
        hudManager.StopResetAnim();

        if (LevelData.IsComplete) {
            hudManager.SetCompletionProgress(0f, false, true);
            if (LevelData.IsUnderParMoves()) {
                hudManager.SetMovesProgress(0f, false, true);
            }
            if (LevelData.IsUnderParSequencerLoops()) {
                hudManager.SetLoopsProgress(0f, false, true);
            }
        }
    }

    /// <summary>
    /// The HUD stays non-interactable through the intro. The countdown starts only after the intro
    /// coroutine finishes, or at once when the intro type is None.
    /// </summary>
    private IEnumerator PlayIntro() {
        HudManager.Instance.SetHudInteractable(false);
        ResetCountdownText();

        if (m_introAnimType != AnimationType.None) {
            yield return StartCoroutine(PlayAnimsImp(m_introAnimType, "Intro"));
        }

        StartCountdown();
    }

    /// <summary>
    /// Any anim name other than Intro is treated as an outro, so UI and sequencer alpha start at 1
    /// instead of 0. Animating is true only while this runs.
    /// </summary>
    private IEnumerator PlayAnimsImp(AnimationType animType, string anim) {
        bool intro = anim == "Intro";

        Animating = true;

        SoundPlayer soundPlayer = SoundPlayer.Instance;
        if (intro && m_introClip) {
            soundPlayer.Play(m_introClip, 0f, 1f, 0f, 1f, false);
        }
        else if (!intro && m_outroClip) {
            soundPlayer.Play(m_outroClip, 0f, 1f, 0f, 1f, false);
        }

        float initAlpha = intro ? 0f : 1f;
        for (int i = 0; i < m_fadeUI.Length; i++) {
            m_fadeUI[i].CanvasGroup.alpha = initAlpha;
        }
        Sequencer.Instance.SetAlpha(initAlpha);

        yield return StartCoroutine(PlayAnims(animType, anim, StartStop, m_groundAnimators, null, false));

        Animating = false;
    }

    /// <summary>
    /// Fades UI and sequencer in step with animation progress. At normalised time 0.25, the intro
    /// alpha is 0.25 and the outro alpha is 0.75.
    /// </summary>
    private void Timer(bool intro, float normalisedTime) {
        float alpha = intro ? normalisedTime : 1f - normalisedTime;
        for (int i = 0; i < m_fadeUI.Length; i++) {
            m_fadeUI[i].CanvasGroup.alpha = alpha;
        }
        Sequencer.Instance.SetAlpha(alpha);
    }

    /// <summary>
    /// Passed to PlayIndices as the per-cell play step. Reaching the reveal's last cell ends
    /// RevealingObjects.
    /// </summary>
    private void Play(int index, string anim) {
        if (CurrentAnimIsReveal && m_lastRevealIndex == index) {
            RevealingObjects = false;
        }

        bool intro = anim == "Intro";
        List<LevelObject> objs = m_runtimeLevel.GetObjects(index);
        for (int j = 0; j < objs.Count; ++j) {
            if (
                objs[j].ObjectType == LevelObjectData.Type.Player &&
                m_introAnimType == AnimationType.PinWipeFromPlayer && intro
            ) {
                // Delayed so that the player doesn't momentarily appear in the wrong place
            }
            else {
                objs[j].PlayIntroOutroAnim(anim);
            }
        }
    }

    /// <summary>
    /// Starts, or when start is false stops, each object's animation at the cell. The ground's
    /// batch sprite is shown only when an intro stops; it is hidden at the start of both intro and
    /// outro, and an outro stop also deactivates the ground.
    /// </summary>
    private void StartStop(bool start, string anim, int index) {
        bool intro = anim == "Intro";
        List<LevelObject> objs = m_runtimeLevel.GetObjects(index);
        for (int j = 0; j < objs.Count; ++j) {
            LevelObject obj = objs[j];
            if (
                objs[j].ObjectType == LevelObjectData.Type.Player &&
                m_introAnimType == AnimationType.PinWipeFromPlayer && intro
            ) {
                // Delayed so that the player doesn't momentarily appear in the wrong place
            }
            else {
                if (start) {
                    obj.StartIntroOutroAnim(anim);
                }
                else {
                    obj.StopIntroOutroAnim(intro);
                }
            }
        }

        GameObject ground = m_runtimeLevel.GetGround(index);
        if (ground != null) {
            // Must toggle the visibility, we also can't deactivate the gameobject
            // as it's shared with the batch.
            int groundBatchHandle = m_groundBatchHandles[index];
            // Example: an intro start gives false, an intro stop gives true, and an outro stop
            // gives false.
            bool groundVisible = intro && !start;
            m_groundBatch.SetVisible(groundBatchHandle, groundVisible);

            if (!intro && !start) {
                ground.SetActive(false);
            }
        }

        if (!start) {
            RevealingObjects = false;
        }
    }

    /// <summary>
    /// Plays the cells in the given order over the intro or outro time. A reveal gets no fade
    /// callback and leaves UI alpha alone. Other animations set alpha to its final value, 1 or 0,
    /// once playback ends.
    /// </summary>
    private IEnumerator PlayImp(List<int> indices, string anim, List<Vector2I> positions = null) {
        bool intro = anim == "Intro";
        float time = intro ? m_introTime : m_outroTime;

        TimerCallback timer = CurrentAnimIsReveal ? null : Timer;

        // The reveal ends when the last cell in the list plays.
        m_lastRevealIndex = CurrentAnimIsReveal ? indices[indices.Count - 1] : -1;

        if (indices.Count > 0) {
            yield return StartCoroutine(PlayIndices(indices, anim, time, Play, StartStop, timer, m_groundAnimators, positions));
        }
        else {
            yield return new WaitForSeconds(time);
        }

        if (!CurrentAnimIsReveal) {
            float targetAlpha = intro ? 1f : 0f;
            for (int i = 0; i < m_fadeUI.Length; i++) {
                m_fadeUI[i].CanvasGroup.alpha = targetAlpha;
            }
            Sequencer.Instance.SetAlpha(targetAlpha);
        }
    }

    /// <summary>
    /// Only cells with active ground take part.
    /// </summary>
    protected override IEnumerator PlayRandom(string anim) {
        List<int> indices = new List<int>(NumGridCells);
        for (int i = 0; i < NumGridCells; ++i) {
            GameObject ground = m_runtimeLevel.GetGround(i);
            if (ground == null || !ground.activeSelf) {
                continue;
            }
            indices.Add(i);
        }

        // Ordering by a random key for each index gives a shuffle.
        indices = indices.OrderBy(index => Random.value).ToList();
        yield return StartCoroutine(PlayImp(indices, anim));
    }

    /// <summary>
    /// Visits column by column, and each column from row 0 down. With leftToRight false, the first
    /// column visited is GridSize - 1.
    /// </summary>
    protected override IEnumerator PlaySweepHorizontal(bool leftToRight, string anim) {
        List<int> indices = new List<int>(NumGridCells);
        for (int j = 0; j < GridSize; ++j) {
            for (int k = 0; k < GridSize; ++k) {
                int col = leftToRight ? j : (GridSize - j - 1);
                int index = col + k * GridSize;
                GameObject ground = m_runtimeLevel.GetGround(index);
                if (ground == null || !ground.activeSelf) {
                    continue;
                }
                indices.Add(index);
            }
        }

        yield return StartCoroutine(PlayImp(indices, anim));
    }

    /// <summary>
    /// Visits row by row, and each row from column 0 across. With topToBottom false, the first row
    /// visited is GridSize - 1.
    /// </summary>
    protected override IEnumerator PlaySweepVertical(bool topToBottom, string anim) {
        List<int> indices = new List<int>(NumGridCells);
        for (int j = 0; j < GridSize; ++j) {
            for (int k = 0; k < GridSize; ++k) {
                int row = topToBottom ? j : (GridSize - j - 1);
                int index = k + row * GridSize;
                GameObject ground = m_runtimeLevel.GetGround(index);
                if (ground == null || !ground.activeSelf) {
                    continue;
                }
                indices.Add(index);
            }
        }

        yield return StartCoroutine(PlayImp(indices, anim));
    }

    /// <summary>
    /// Returns the cells with active ground as (x, y), in x-major order: (0,0), (0,1), and so on.
    /// </summary>
    private List<Vector2I> GetPositions() {
        List<Vector2I> positions = new List<Vector2I>();
        for (int j = 0; j < GridSize; ++j) {
            for (int k = 0; k < GridSize; ++k) {
                Vector2I pos = new Vector2I(j, k);
                int index = j + k * GridSize;
                GameObject ground = m_runtimeLevel.GetGround(index);
                if (ground == null || !ground.activeSelf) {
                    continue;
                }
                positions.Add(pos);
            }
        }

        return positions;
    }

    /// <summary>
    /// Converts positions back to cell indices; on a grid of 16, position (2, 1) becomes 18.
    /// </summary>
    private List<int> MakeIndices(List<Vector2I> positions) {
        List<int> indices = new List<int>();
        for (int i = 0; i < positions.Count; ++i) {
            Vector2I pos = positions[i];
            indices.Add(pos.x + pos.y * GridSize);
        }
        return indices;
    }

    /// <summary>
    /// Sorts cells by the Length of their offset from the top-right corner, or from the bottom-left
    /// when leftRight is false, farthest first, so the sweep starts at the opposite corner.
    /// </summary>
    protected override IEnumerator PlaySweepDiagonal(bool leftRight, string anim) {
        List<Vector2I> positions = GetPositions();

        // 16 x 16
        Vector2I topRight = new Vector2I(GridSize - 1, 0);
        Vector2I bottomLeft = new Vector2I(0, GridSize - 1);

        positions.Sort(delegate (Vector2I a, Vector2I b) {
            Vector2I d1 = (leftRight ? topRight : bottomLeft) - a;
            Vector2I d2 = (leftRight ? topRight : bottomLeft) - b;

            return d1.Length > d2.Length ? -1 : 1;
        });

        List<int> indices = MakeIndices(positions);

        yield return StartCoroutine(PlayImp(indices, anim));
    }

    /// <summary>
    /// Cells nearest the point (8, 8) play first, so the animation grows outward from there. The
    /// positions list is passed on to PlayImp only for a reveal.
    /// </summary>
    protected override IEnumerator PlayRadial(string anim, List<Vector2I> positions = null) {
        if (positions == null) {
            positions = GetPositions();
        }

        Vector2 centre = new Vector2(8f, 8f);
        positions.Sort(delegate (Vector2I a, Vector2I b) {
            Vector2 d1 = centre - a.ToVector2();
            Vector2 d2 = centre - b.ToVector2();

            return d1.magnitude < d2.magnitude ? -1 : 1;
        });

        List<int> indices = MakeIndices(positions);

        yield return StartCoroutine(PlayImp(indices, anim, CurrentAnimIsReveal ? positions : null));
    }

    /// <summary>
    /// Cells nearest the first player play first. Without players, the wipe spreads from cell (0,
    /// 0).
    /// </summary>
    protected override IEnumerator PlayPinWipe(string anim, List<Vector2I> positions = null) {
        if (positions == null) {
            positions = GetPositions();
        }

        PlayerController playerController = PlayerController.Instance;

        Vector2 playerPos = Vector2.zero;

        if (playerController.HasPlayers) {
            PlayerLevelObject player = playerController.GetPlayer(0);
            playerPos = player.Position.ToVector2();
        }

        positions.Sort(delegate (Vector2I a, Vector2I b) {
            Vector2 d1 = playerPos - a.ToVector2();
            Vector2 d2 = playerPos - b.ToVector2();

            return d1.magnitude < d2.magnitude ? -1 : 1;
        });

        // For a normal intro, each player's Position is assigned its own value, then the wipe
        // holds for m_pinwipePlayerHoldTime before starting.
        if (anim == "Intro" && !CurrentAnimIsReveal) {
            for (int i = 0, numPlayers = playerController.NumPlayers; i < numPlayers; ++i) {
                PlayerLevelObject player = playerController.GetPlayer(i);
                player.Position = player.Position;
            }
            yield return new WaitForSeconds(m_pinwipePlayerHoldTime);
        }

        List<int> indices = MakeIndices(positions);
        yield return StartCoroutine(PlayImp(indices, anim, CurrentAnimIsReveal ? positions : null));
    }

    /// <summary>
    /// Steps run in this order: save, disable, block HUD input, optionally wait, stop pings and
    /// effects, run the outro, clear activators, hide and empty the batch renderer, unload the
    /// level scene, and finally broadcast ReturnToMainMenu.
    /// </summary>
    private IEnumerator ReturnToMainMenuDelay(bool wait) {
        if (LevelData.SaveLevel) {
            SaveController.Instance.SavePackData(LevelData.Pack);
        }

        // We don't call this in EndGame, as the success clip would be cut off.
        enabled = false;

        HudManager.Instance.SetHudInteractable(false);

        if (wait) {
            float successClipLength = SoundPlayer.Instance.SuccessClipLength;
            yield return new WaitForSeconds(successClipLength);
        }

        ReturningToMainMenu = true;

        yield return StartCoroutine(NotePlayer.Instance.StopPings());

        FxManager.Instance.Stop();

        // Succes animation on ground is done in BatchRendererBehaviour.Update
        // Which will only continue if ReturningToMainMenu is true.
        if (GameIsOver && !LevelData.IsSplash) {
            // After a win, every cell's outro is stopped at once: objects stop and ground is
            // hidden and deactivated.
            for (int i = 0; i < NumGridCells; ++i) {
                StartStop(false, "Outro", i);
            }
        }
        else if (m_outroAnimType != AnimationType.None) {
            yield return StartCoroutine(PlayAnimsImp(m_outroAnimType, "Outro"));
        }

        // So we don't toggle the targets again
        m_activators = null;
        ReturningToMainMenu = false;
        HasGameStarted = false;

        // Emptied before the unload, so no batched ground from this level stays on screen.
        BatchRenderer batchRenderer = BatchRenderer.Instance;
        batchRenderer.SetVisible(false);
        batchRenderer.RemoveAll();

        // Unload complete, go back to the main menu
        yield return SceneManager.UnloadSceneAsync(LevelData.Scene);

        EventManager.Instance.BroadcastEvent(EventManager.Event.ReturnToMainMenu);
    }

    /// <summary>
    /// HUD input is blocked, the sequencer and effects are stopped and pings are awaited before the
    /// outro. Reset then respawns the level and runs the intro and countdown again.
    /// </summary>
    private IEnumerator AnimateAndResetLevel() {
        HudManager.Instance.SetHudInteractable(false);
        Sequencer.Instance.Stop();
        FxManager.Instance.Stop();
        yield return StartCoroutine(NotePlayer.Instance.StopPings());

        yield return StartCoroutine(PlayAnimsImp(m_outroAnimType, "Outro"));

        Reset();
    }

    /// <summary>
    /// A crate is not stuck when it and every crate in its chord group sit on targets. Otherwise it
    /// is stuck exactly when CanBePushed returns false. Example: in a group of two where only one
    /// is on a target, the crate still goes to the push test.
    /// </summary>
    private bool CheckFailState(CrateLevelObject crate) {
        if (crate == null) {
            return false;
        }

        if (crate.HasTarget) {
            CrateLevelObject[] chordCrates = crate.ChordCrates;
            bool allInTargets = true;
            for (int i = 0; i < chordCrates.Length; ++i) {
                CrateLevelObject chordCrate = chordCrates[i];
                allInTargets &= chordCrate.HasTarget;
            }

            if (allInTargets) {
                return false;
            }
        }

        return !CanBePushed(crate);
    }

    /// <summary>
    /// A direction counts as free when the cell ahead does not block and the player could stand on
    /// the opposite side to push. A lone crate needs one free direction. A chord group can move if
    /// some member has a free direction in which no other member collides.
    /// </summary>
    private bool CanBePushed(CrateLevelObject crate) {
        Vector2I pos = crate.Position;

        Vector2I left = pos + Vector2I.left;
        Vector2I right = pos + Vector2I.right;
        Vector2I up = pos + Vector2I.up;
        Vector2I down = pos + Vector2I.down;

        // Stays true when the crate or its chord group is already being checked further up the
        // recursion.
        bool canMove = true;

        CrateLevelObject[] chordCrates = crate.ChordCrates;
        int numChordCrates = chordCrates.Length;
        // More than one crate means a chord group, which must move together.
        if (numChordCrates > 1) {
            if (!m_checkingChords.Contains(chordCrates)) {
                m_checkingChords.Add(chordCrates);

                // Firstly we check if anyone can move ...
                for (int i = 0; i < numChordCrates; ++i) {
                    CrateLevelObject chordCrate = chordCrates[i];

                    if (!m_checkingCrates.Contains(chordCrate)) {
                        m_checkingCrates.Add(chordCrate);

                        Vector2I chordCratePos = chordCrate.Position;

                        left = chordCratePos + Vector2I.left;
                        right = chordCratePos + Vector2I.right;
                        up = chordCratePos + Vector2I.up;
                        down = chordCratePos + Vector2I.down;

                        bool leftFree = !CheckCollision(left) && PlayerCanMove(right);
                        bool rightFree = !CheckCollision(right) && PlayerCanMove(left);
                        bool upFree = !CheckCollision(up) && PlayerCanMove(down);
                        bool downFree = !CheckCollision(down) && PlayerCanMove(up);

                        // Default condition is no matching chord crate free ...
                        canMove = false;

                        if (leftFree) {
                            // Set canMove in case we find out other crates can move anyway ...
                            canMove = true;

                            // ... then say it can move only if chord crates don't prevent it ...
                            if (CheckChordCollision(chordCrate, chordCrates, Vector2I.left)) {
                                canMove = false;
                            }
                        }

                        if (!canMove && rightFree) {
                            // Set canMove in case we find out other crates can move anyway ...
                            canMove = true;

                            // ... then say it can move only if chord crates don't prevent it ...
                            if (CheckChordCollision(chordCrate, chordCrates, Vector2I.right)) {
                                canMove = false;
                            }
                        }

                        if (!canMove && upFree) {
                            // Set canMove in case we find out other crates can move anyway ...
                            canMove = true;

                            // ... then say it can move only if chord crates don't prevent it ...
                            if (CheckChordCollision(chordCrate, chordCrates, Vector2I.up)) {
                                canMove = false;
                            }
                        }

                        if (!canMove && downFree) {
                            // Set canMove in case we find out other crates can move anyway ...
                            canMove = true;

                            // ... then say it can move only if chord crates don't prevent it ...
                            if (CheckChordCollision(chordCrate, chordCrates, Vector2I.down)) {
                                canMove = false;
                            }
                        }

                        // Removed per member, so collision checks for later members may search
                        // into this one.
                        m_checkingCrates.Remove(chordCrate);

                        // One movable member is enough for the whole group.
                        if (canMove) {
                            break;
                        }
                    }
                }

                m_checkingChords.Remove(chordCrates);
            }
        }
        else {
            if (!m_checkingCrates.Contains(crate)) {
                m_checkingCrates.Add(crate);

                bool leftFree = !CheckCollision(left) && PlayerCanMove(right);
                bool rightFree = !CheckCollision(right) && PlayerCanMove(left);
                bool upFree = !CheckCollision(up) && PlayerCanMove(down);
                bool downFree = !CheckCollision(down) && PlayerCanMove(up);

                canMove = leftFree || rightFree || upFree || downFree;

                m_checkingCrates.Remove(crate);
            }
        }

        return canMove;
    }

    /// <summary>
    /// Returns whether any other group member would be blocked moving by delta. Members on the
    /// search path are skipped. Members already judged this pass block exactly when flagged stuck,
    /// with no further search. Any other member is tested with CheckCollision while it is marked,
    /// so the nested search does not start over on it.
    /// </summary>
    private bool CheckChordCollision(CrateLevelObject currentCrate, CrateLevelObject[] chordCrates, Vector2I delta) {
        bool collides = false;

        for (int i = 0, count = chordCrates.Length; i < count; ++i) {
            CrateLevelObject chordCrate = chordCrates[i];

            if (chordCrate == currentCrate || m_checkingCrates.Contains(chordCrate)) {
                continue;
            }

            if (m_checkedCrates.Contains(chordCrate)) {
                if (!chordCrate.IsInFailState) {
                    continue;
                }
                collides = true;
                break;
            }

            Vector2I pos = chordCrate.Position + delta;

            m_checkingCrates.Add(chordCrate);

            collides = CheckCollision(pos);

            m_checkingCrates.Remove(chordCrate);

            if (collides) {
                collides = true;
                break;
            }
        }

        return collides;
    }

    /// <summary>
    /// True if the pivot could turn 90 degrees either way about the view axis, using CheckCollision
    /// as the blocking test.
    /// </summary>
    private bool CanPivotRotate(PivotLevelObject pivot) {
        Quaternion rotation = pivot.transform.rotation * Quaternion.AngleAxis(90f, Vector3.back);

        bool unused = false;
        bool canRotate = pivot.CanPushPivot(90f, rotation, Vector2I.zero, ref unused, CheckCollision);

        rotation = pivot.transform.rotation * Quaternion.AngleAxis(-90f, Vector3.back);
        canRotate |= pivot.CanPushPivot(-90f, rotation, Vector2I.zero, ref unused, CheckCollision);

        return canRotate;
    }

    /// <summary>
    /// True when the player could stand at this cell to push. It must be inside the grid and not
    /// collide, unless the colliding thing is a crate that could be pushed away. A judged crate
    /// frees the cell only if it is not stuck. An attached pivot not already on the path decides
    /// alone: the cell is free if the pivot can rotate.
    /// </summary>
    private bool PlayerCanMove(Vector2I position) {
        if (position.x >= GridSize || position.x < 0 || position.y >= GridSize || position.y < 0) {
            return false;
        }

        bool result = m_runtimeLevel.HasCollision(position, LevelObjectData.Type.None, false, true, null);

        CrateLevelObject crate = result ? m_runtimeLevel.GetObjectOfType(position, LevelObjectData.Type.Crate) as CrateLevelObject : null;

        if (crate != null && !m_checkingCrates.Contains(crate)) {
            if (m_checkedCrates.Contains(crate)) {
                result = crate.IsInFailState;
            }
            else if (CanBePushed(crate)) {
                result = false;
            }
        }

        List<LevelObject> objects = m_runtimeLevel.GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i) {
            PivotAttachmentLevelObject attachment = objects[i] as PivotAttachmentLevelObject;

            if (attachment) {
                PivotLevelObject pivot = attachment.ParentPivot;

                if (!m_checkingPivots.Contains(pivot)) {
                    m_checkingPivots.Add(pivot);
                    result = !CanPivotRotate(pivot);
                    m_checkingPivots.Remove(pivot);
                    break;
                }
            }
        }

        return !result;
    }

    /// <summary>
    /// Follows the same steps as PlayerCanMove, but answers whether the cell blocks. Out of the
    /// grid counts as blocked. A crate blocks unless it can be pushed, or, if already judged this
    /// pass, unless it is not stuck. An attached pivot blocks exactly when it cannot rotate.
    /// </summary>
    private bool CheckCollision(Vector2I position) {
        if (position.x < 0 || position.x >= GridSize || position.y < 0 || position.y >= GridSize) {
            return true;
        }

        bool result = m_runtimeLevel.HasCollision(position, LevelObjectData.Type.None, true, true, null);

        CrateLevelObject crate = result ? m_runtimeLevel.GetObjectOfType(position, LevelObjectData.Type.Crate) as CrateLevelObject : null;

        if (crate != null && !m_checkingCrates.Contains(crate)) {
            if (m_checkedCrates.Contains(crate)) {
                result = crate.IsInFailState;
            }
            else if (CanBePushed(crate)) {
                result = false;
            }
        }

        List<LevelObject> objects = m_runtimeLevel.GetObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i) {
            PivotAttachmentLevelObject attachment = objects[i] as PivotAttachmentLevelObject;

            if (attachment) {
                PivotLevelObject pivot = attachment.ParentPivot;

                if (!m_checkingPivots.Contains(pivot)) {
                    m_checkingPivots.Add(pivot);
                    result = !CanPivotRotate(pivot);
                    m_checkingPivots.Remove(pivot);
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Crates given a verdict during the current UpdateFailState pass; it is empty between passes.
    /// </summary>
    private readonly HashSet<CrateLevelObject> m_checkedCrates = new HashSet<CrateLevelObject>();

    /// <summary>
    /// Crates on the current search path. A crate found here is not searched again.
    /// </summary>
    private readonly HashSet<CrateLevelObject> m_checkingCrates = new HashSet<CrateLevelObject>();

    /// <summary>
    /// Pivots on the current search path, so a rotation test cannot recurse into the same pivot.
    /// </summary>
    private readonly HashSet<PivotLevelObject> m_checkingPivots = new HashSet<PivotLevelObject>();

    /// <summary>
    /// Chord groups on the search path. HashSet compares arrays by reference, so only the same
    /// array instance matches.
    /// </summary>
    private readonly HashSet<CrateLevelObject[]> m_checkingChords = new HashSet<CrateLevelObject[]>();

    #endregion // Private Methods

}
