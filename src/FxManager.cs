/*
 * Emits particle effects for level objects, picking the effect set whose entry matches the
 * object's type. It also emits a repeating completion effect at each target position after game
 * over. Awake initialises every FxMap, reads the completion emission rate and fx level, and
 * subscribes to EventManager events. GameReset records target positions, GameOver turns on timed
 * emission in Update, and ReturnToMainMenu or LoadLevel turn it off. Update also deactivates
 * fail-state and knob-drag objects once their particles are gone, and Pause freezes or resumes
 * particle simulation speed.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
public class FxManager : Singleton<FxManager>{
    [Serializable]
    public class FxMap
    {
        public LevelObjectData.Type ObjectType;
        public ParticleSystem Fx;
        public ParticleSystem DesktopFx;
        /// <summary>
        /// An assigned DesktopFx takes precedence over Fx.
        /// </summary>
        public ParticleSystem PlatformFx{ get{ return (DesktopFx != null) ? DesktopFx : Fx; } }
        [NonSerialized]public ParticleSystem[] AllFx;
        /// <summary>
        /// Number of particles each system in AllFx emits per play call.
        /// </summary>
        public int EmitCount = 1;
        
        public void Init(){
            // Only the chosen variant stays active; Unity objects test false when unassigned or
            // destroyed.
            if (DesktopFx){ Fx.gameObject.SetActive(false); }
            // GetComponentsInChildren includes the root system itself. Stop, Clear, Pause and
            // PlayFx iterate AllFx, so Init must run before any of them.
            AllFx = PlatformFx.GetComponentsInChildren<ParticleSystem>();
        }
    }
    
    [SerializeField][FormerlySerializedAs("m_targetFx")] private FxMap[] m_targetCompleteFx;
    [SerializeField] private FxMap[] m_pingFx;
    [SerializeField] private FxMap[] m_gotTargetFx;
    [SerializeField] private FxMap[] m_failStateFx;
    
    [Header("Completion fx")]
    [SerializeField] private ParticleSystem m_completeFx;

    // EXTENDED FX
    [Header("Extendeds")]
[SerializeField] private ParticleSystem m_knobDragFx;
    [SerializeField] private FxMap m_extendedEndPing;

    /// <summary>
    /// Used as the alpha of every emitted colour; it is read from SaveController in Awake and again
    /// on each LoadLevel.
    /// </summary>
    private float m_fxLevel = 1;
    
    /// <summary>
    /// Filled by OnGameReset with one entry per grid cell that holds a target, and read by Update;
    /// its capacity is set to 256 in Awake.
    /// </summary>
    private Vector3[] m_emitPositions;
    private int m_numEmitPositions;
    private bool m_emitCompleteFx;
    private float m_completeEmitRate;
    private float m_timer;
    
    public void Stop(){
        Stop(m_targetCompleteFx);
        Stop(m_pingFx);
        Stop(m_gotTargetFx);
        Stop(m_failStateFx);
        // A single map, so the FxMap overload handles it directly.
        Stop(m_extendedEndPing);
        m_completeFx.Stop();
        m_knobDragFx.Stop();
    }

    public void Clear(){
        Clear(m_targetCompleteFx);
        Clear(m_pingFx);
        Clear(m_gotTargetFx);
        Clear(m_failStateFx);
        Clear(m_extendedEndPing);
        m_completeFx.Clear();
        m_knobDragFx.Clear();
    }

    public void PlayTargetFx(LevelObjectData.Type type, Vector3 position, bool updateColour, Color startColour){
        PlayFx(m_targetCompleteFx, type, position, updateColour, startColour);
    }
    public void PlayPingFx(LevelObjectData.Type type, Vector3 position, bool updateColour, Color startColour){
        PlayFx(m_pingFx, type, position, updateColour, startColour);
    }
    public void PlayGotTargetFx(LevelObjectData.Type type, Vector3 position, bool updateColour, Color startColour){
        PlayFx(m_gotTargetFx, type, position, updateColour, startColour);
    }
    public void PlayFailStateFx(LevelObjectData.Type type, Vector3 position, bool updateColour, Color startColour){
        for (int i = 0; i < m_failStateFx.Length; i ++){
            var map = m_failStateFx[i];
            if (map.ObjectType == type){
                // The fail-state object is switched on here and switched off again by Update once
                // its particles have died; only the first entry of a matching type is activated.
                map.PlatformFx.gameObject.SetActive(true);
                break;
            }
        }
        PlayFx(m_failStateFx, type, position, updateColour, startColour);
    }
    
    public void PlayKnobDragFx(Vector3 position, Color startColour)
    {
        // Update deactivates this object once its particles die, so each play reactivates it.
        if (!m_knobDragFx.gameObject.activeSelf)
        {
            m_knobDragFx.gameObject.SetActive(true);
        }
        // Always recolours and emits one particle, whatever the map settings.
        PlayFx(m_knobDragFx, position, true, startColour, 1);
    }

    public void PlayKnobPingFx(Vector3 position, Color startColour)
    {
        PlayFx(m_extendedEndPing, position, true, startColour);
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        m_emitPositions = new Vector3[256];
        InitFx(m_targetCompleteFx);
        InitFx(m_pingFx);
        InitFx(m_gotTargetFx);
        InitFx(m_failStateFx);
        m_extendedEndPing.Init();

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);
        eventManager.RegisterEventCallback(EventManager.Event.GameOver, OnGameOver);
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel);
        eventManager.RegisterEventCallback(EventManager.Event.Pause, OnPause);
        // The completion effect is emitted by hand in Update at this rate. With a rate of 0 the
        // interval is infinite, so the timer never exceeds it and nothing is emitted.
        m_completeEmitRate = m_completeFx.emission.rateOverTime.constant;
        m_fxLevel = Singleton<SaveController>.Instance.CurrentFxLevelPercent;
    }

    private void InitFx(FxMap[] fxMap){
        for (int i = 0; i < fxMap.Length; i ++){
            fxMap[i].Init();
        }
    }
    
    private void Stop(FxMap[] fxMap){
        foreach (var it in fxMap){ Stop(it); }
    }
    
    private void Stop(FxMap fx){
        foreach (var it in fx.AllFx){ it.Stop(); }
    }
    
    private void Pause(FxMap[] fxMap, bool paused){
        foreach (var it in fxMap){ Pause(it, paused); }
    }

    private void Pause(FxMap fx, bool paused){
        foreach (var it in fx.AllFx){ Pause(it, paused); }
    }

    /// <summary>
    /// Speed 0 freezes particles in place, and unpausing sets the speed to 1 whatever it was
    /// before.
    /// </summary>
    private void Pause(ParticleSystem ps, bool paused){
        var main = ps.main;
        if (paused){
            main.simulationSpeed = 0;
        } else {
            main.simulationSpeed = 1;
        }
    }

    private void Clear(FxMap[] fxMap){
        foreach (var it in fxMap){ Clear(it); }
    }
    
    private void Clear(FxMap fx){
        foreach (var it in fx.AllFx){ it.Clear(); }
    }
    
    /// <summary>
    /// Only the first entry whose type matches plays; with no match nothing is emitted.
    /// </summary>
    private void PlayFx(FxManager.FxMap[] fxMap, LevelObjectData.Type type, Vector3 position, bool updateColour, Color startColour){
        for (int i = 0; i < fxMap.Length; i ++){
            var map = fxMap[i];
            if (map.ObjectType == type){
                PlayFx(map, position, updateColour, startColour);
                break;
            }
        }
    }
    
    private void PlayFx(FxMap fx, Vector3 position, bool updateColour, Color startColour){
        foreach (var system in fx.AllFx){
            PlayFx(system, position, updateColour, startColour, fx.EmitCount);
        }
    }
    
    private void PlayFx(ParticleSystem system, Vector3 position, bool updateColour, Color startColour, int count){
        // Alpha is replaced by the fx level, e.g. 0.5 gives half-transparent particles; the colour
        // is only applied when updateColour is set.
        startColour.a = m_fxLevel;
        var emitPos = position;
        // Keeps the system's own depth and takes only x and y from the caller.
        emitPos.z = system.transform.position.z;
        var emitParams = new ParticleSystem.EmitParams();
        emitParams.position = emitPos;
        if (updateColour){
            emitParams.startColor = startColour;
        }
		// Offsets each particle by the system's shape module around the given position.
		emitParams.applyShapeToPosition = true;
        system.Emit(emitParams, count);
    }

    private void OnGameReset(object userdata){
        var levelData = LevelController.Instance.LevelData;
        if (levelData.IsSplash || levelData.IsOnboardingLevel){ return; }
        var runtimeLevel = LevelController.Instance.RuntimeLevel;
        
        m_numEmitPositions = 0;
        for (int x = 0; x < LevelData.X_SIZE; x ++){
            for (int y = 0; y < LevelData.Y_SIZE; y ++){
                var objects = runtimeLevel.GetObjects(x, y);
                if (objects == null){ continue; }
                
                for (int i = 0; i < objects.Count; i ++){
                    var it = objects[i];
                    var type = it.ObjectType;
                    // At most one position is stored per cell, taken from the first object of
                    // either target type.
                    if (type == LevelObjectData.Type.Target || type == LevelObjectData.Type.BeatTarget) {
                        m_emitPositions[m_numEmitPositions ++] = it.transform.position;
                        break;
                    }
                }
            }
        }
        m_emitCompleteFx = false;
    }

    private void OnGameOver(object userdata)
    {
        var levelData = LevelController.Instance.LevelData;
        if (levelData.IsSplash || levelData.IsOnboardingLevel){ return; }
        m_emitCompleteFx = true;
        // Re-enables the component so Update runs, and restarts the emission interval.
        enabled = true;
        m_timer = 0;
    }
    
    private void OnReturnToMainMenu(object userdata){
        m_numEmitPositions = 0;
        m_emitCompleteFx = false;
        // Disables Update, which also stops the culling of fail-state and knob-drag objects.
        enabled = false;
    }
    
    private void OnLoadLevel(object userdata){
        enabled = true;
        m_emitCompleteFx = false;
        m_fxLevel = Singleton<SaveController>.Instance.CurrentFxLevelPercent;
    }

    private void OnPause(object userdata){
        var paused = LevelController.Instance.Paused;
        Pause(m_targetCompleteFx, paused);
        Pause(m_pingFx, paused);
        Pause(m_gotTargetFx, paused);
        Pause(m_failStateFx, paused);
        Pause(m_extendedEndPing, paused);
        Pause(m_knobDragFx, paused);
    }
    
    void Update()
    {
        // While paused nothing is culled, and the completion timer does not advance.
        if (LevelController.Instance.Paused){
            return;
        }
        // Manually cull the FailState FX
        for (int i = 0; i < m_failStateFx.Length; i ++){
            var ps = m_failStateFx[i].PlatformFx;
            // IsAlive is false once the system, including its children, has no live particles.
            if (ps.gameObject.activeSelf && !ps.IsAlive()){
                ps.gameObject.SetActive(false);
            }
        }
        
        if (m_knobDragFx.gameObject.activeSelf && !m_knobDragFx.IsAlive())
        {
            m_knobDragFx.gameObject.SetActive(false);
        }
        
        // Win status
        if (!m_emitCompleteFx || m_numEmitPositions == 0){ return; }
        var colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        m_timer += Time.deltaTime;
        // A rate of 4 gives a 0.25 s interval. Subtracting the interval keeps the remainder, but
        // at most one batch is emitted per frame.
        var emitTime = 1.0f / m_completeEmitRate;
        if (m_timer > emitTime){
            m_timer -= emitTime;
            for (int i = 0; i < m_numEmitPositions; i ++){
                var pos = m_emitPositions[i];
                var emitParams = new ParticleSystem.EmitParams();
                
                emitParams.position = pos;
                // The colour index comes from the negated, rounded y position, so y = -3.2 picks
                // colour 3.
                emitParams.startColor = colourSet.GetColour(-Mathf.RoundToInt(pos.y));
				emitParams.applyShapeToPosition = true;
                
                m_completeFx.Emit(emitParams, 1);
            }
        }
    }
}
