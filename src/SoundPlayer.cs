/*
 * Plays clips through a fixed pool of disabled AudioSources. Play takes the first pooled source,
 * configures it and moves it to the active list. Update fades listed sources and returns finished
 * ones to the pool. Pitch follows the Sequencer: while it is reversed, sounds start at their last
 * sample and play backwards. Pause events ramp every active source's pitch down or back up, and
 * level, menu and quit events switch mixer snapshots.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

public class SoundPlayer : Singleton< SoundPlayer >
{
    /// <summary>
    /// A value type, so Update has to write each changed copy back into the list.
    /// </summary>
    struct FadeOut
    {
        public AudioSource Source;
        public float Duration; 
        public float Timer;
        public float InitVolume;
    }

    [Header("Mixers and groups")]
    [SerializeField] private AudioMixerGroup m_mixer;
    [SerializeField] private AudioMixerSnapshot m_inGameSnapshot;
    [SerializeField] private AudioMixerSnapshot m_levelSelectSnapshot;
    [SerializeField] private AudioMixerSnapshot m_fadeOutSnapshot;

    [Header( "UI clips" )]
    [SerializeField] private AudioClip m_uiTapAudioClip;
    [SerializeField] private AudioClip m_uiRattleAudioClip;

    [Header( "Misc clips" )]
    [SerializeField] private AudioClip m_successClip;

    public List< AudioSource > ActiveSources
    {
        get { return m_activeSources; }
    }

    public int NumFadingSources
    {
        get
        {
            // Returns 0 for reads made before CreatePool has built the list.
            if( m_fadingSources == null )
            {
                return 0;
            }
            return m_fadingSources.Count;
        }
    }
    
    public int PoolSize
    {
        get { return m_poolSize; }
    }

    /// <summary>
    /// The highest number of sources active at once since the pool was created.
    /// </summary>
    public int MaxActiveSources
    {
        get;
        private set;
    }

    public float SuccessClipLength
    {
        get
        {
            if( !m_successClip )
            {
                return 0;
            }
            // Adds one second to the clip's length; returns 0 when no clip is set.
            return m_successClip.length + 1;
        }
    }

    public bool EnableUIAudio
    {
        get;
        set;
    }

    [SerializeField] private int m_poolSize = 128;
    private List< AudioSource > m_sourcePool;
    private List< AudioSource > m_activeSources;
    private List< FadeOut > m_fadingSources;

    private AudioSource m_uiAudioSource;

    // The running pause or unpause ramp; a new one stops it so the two never run together.
    private Coroutine m_pauseRamp;
    // Each playing source's own pitch (reverse or custom) from before the pause, restored on resume.
    private Dictionary< AudioSource, float > m_pausedPitches = new Dictionary< AudioSource, float >();

    public void PlayDenied()
    {
        SampleSet sampleSet = Singleton<SampleSet>.Instance;

        // Picks a pitch between the x and y components of the sample set's range.
        float pitch = Random.Range( sampleSet.FailStatePitchRange.x, sampleSet.FailStatePitchRange.y );
        Play( sampleSet.FailState, 0.0f, 1, 0.0f, pitch, true );
    }

    public void Pause()
    {
        // Starts a ramp down to a full pause, with the same effect as a Pause event that finds the
        // level paused.
        m_pauseRamp = StartCoroutine( Pause( true ) );
    }

    public void PlayUIAudio( AudioClip clip )
    {
        // Only this method checks EnableUIAudio; OnUIClick plays its clips regardless.
        if( !EnableUIAudio || clip == null )
        {
            return;
        }
        m_uiAudioSource.PlayOneShot( clip );
    }

    public void Reverse()
    {
        for( int i = 0; i < m_activeSources.Count; i++ )
        {
            // Negating each active source's pitch makes sounds already playing run the other way
            // from their current position.
            m_activeSources[ i ].pitch *= -1;
        }
    }

    public void PlaySuccess()
    {
        Play( m_successClip, 0.0f, 1, 0.0f, 1, true );
    }

    public AudioSource Play( AudioClip clip, float delay = 0.0f,
            float volume = 1, float fadeOutTime = 0.0f, float pitch = 1.0f, bool ui = false )
    {
        if( clip == null )
        {
            Debug.LogWarning( "Tried to play null AudioClip!" );
            return null;
        }

        if( m_sourcePool.Count == 0 )
        {
            Debug.LogWarning("No more AudioSources found in pool. Clip will not be played!");
            // Callers get null both for a null clip and for an empty pool, and must handle it.
            return null;
        }

        AudioSource src = m_sourcePool[0];
        m_sourcePool.RemoveAt( 0 );
        m_activeSources.Add( src );

        // Only a positive fade time registers a fade; the fade runs from the given volume down to
        // 0.
        if( fadeOutTime > 0 )
        {
            FadeOut f;
            f.Source = src;
            f.Timer = 0;
            f.InitVolume = volume;
            f.Duration = fadeOutTime;
            m_fadingSources.Add( f );
        }

        Sequencer sequencer = Sequencer.Instance;
        bool isReverse = sequencer.Reverse;

        // In reverse with pitch 1.2 and Sequencer.Pitch 1, the source pitch is -1.2.
        src.pitch = isReverse ? -pitch * sequencer.Pitch : pitch;
        src.volume = volume;
        src.enabled = true;
        src.loop = false;
        // UI sounds get no mixer group, so the snapshot transitions do not act on them.
        src.outputAudioMixerGroup = ui ? null : m_mixer;

        if( isReverse ) 
        {
            // A backwards play has to start at the last sample, or it would have nothing to play.
            src.timeSamples = clip.samples - 1;
        }
        else
        {
            src.time = 0;
        }

        src.clip = clip;
        src.PlayDelayed(delay);

        // Updates the high-water mark read through MaxActiveSources.
        MaxActiveSources = Mathf.Max( m_activeSources.Count, MaxActiveSources );

        return src;
    }

    protected override void Awake()
    {
        base.Awake();

        // The pool must exist before Start's callbacks or any Play call use the lists.
        CreatePool();

        EnableUIAudio = true;

        m_uiAudioSource = gameObject.AddComponent<AudioSource>();
        m_uiAudioSource.spatialBlend = 0;
    }

    private void Start()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;

        eventManager.RegisterEventCallback(EventManager.Event.UIClick, OnUIClick );
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset );
        eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded );
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel );
        eventManager.RegisterEventCallback(EventManager.Event.Pause, OnPause );
        eventManager.RegisterEventCallback(EventManager.Event.Quit, OnQuit );
    }

    private void OnQuit( object userdata )
    {
        // The event data must be a boxed float; any other type makes this cast throw.
        float fadeTime = ( float )userdata ;

        m_mixer.audioMixer.TransitionToSnapshots( new AudioMixerSnapshot[]{ m_fadeOutSnapshot }, 
                new float[] { 1.0f }, fadeTime);
    }

    private void OnPause( object userdata )
    {
        bool paused = LevelController.Instance.Paused;
        if( m_pauseRamp != null )
        {
            StopCoroutine( m_pauseRamp );
        }
        // Stops the running ramp first so a pause ramp and a resume ramp never both write pitches.
        m_pauseRamp = StartCoroutine( Pause( paused ) );
    }

    //Pause 
    private IEnumerator Pause( bool paused )
    {
        if( !paused )
        {
            for( int i = 0; i < m_activeSources.Count; i++ )
            {
                AudioSource src = m_activeSources[ i ];
                src.UnPause();
            }
        }
        else
        {
            for( int i = 0; i < m_activeSources.Count; i++ )
            {
                // TryAdd keeps the first recorded pitch, so a second pause before a resume does
                // not record a pitch that has already been ramped down.
                m_pausedPitches.TryAdd( m_activeSources[ i ], m_activeSources[ i ].pitch );
            }
        }

        float timer = 0.0f;
        while( timer < 0.5f )
        {
            // The ramp always lasts 0.5 s; when pausing, p runs from 1 down to 0.
            float p = timer / 0.5f;
            if( paused )
            {
                p = 1.0f - p;
            }

            for( int i = 0; i < m_activeSources.Count; i++ )
            {
                AudioSource src = m_activeSources[ i ];
                // Sources with no recorded pitch, such as ones started during the pause, scale
                // from 1.
                src.pitch = p * m_pausedPitches.GetValueOrDefault( src, 1.0f );
            }

            timer += Time.deltaTime;
            yield return null;
        }

        for( int i = 0; i < m_activeSources.Count; i++ )
        {
            AudioSource src = m_activeSources[ i ];

            if( paused )
            {
                src.Pause();
                // A paused source stays in the active list with pitch 0 until it is resumed.
                src.pitch = 0;
            }
            else
            {
                src.pitch = m_pausedPitches.GetValueOrDefault( src, 1.0f );
            }
        }
        if( !paused )
        {
            // Cleared only after a resume, so that recorded pitches survive until they are
            // restored.
            m_pausedPitches.Clear();
        }
    }

    private void OnLoadLevel( object userdata )
    {
        m_mixer.audioMixer.TransitionToSnapshots( new AudioMixerSnapshot[]{ m_inGameSnapshot }, 
                new float[] { 1.0f }, 1.0f);
    }

    private void OnMainMenuLoaded( object userdata )
    {
        m_mixer.audioMixer.TransitionToSnapshots( new AudioMixerSnapshot[]{ m_levelSelectSnapshot }, 
                new float[] { 1.0f }, 1.0f);
    }

    private void Reset()
    {
        m_fadingSources.Clear();
        m_pausedPitches.Clear();
        // Walks backwards so that RemoveAt does not shift entries not yet visited.
        for( int i = m_activeSources.Count - 1; i >= 0; i-- )
        {
            AudioSource source = m_activeSources[ i ];
            source.Stop();
            source.enabled = false;
            source.clip = null;
            m_sourcePool.Add( source );
            m_activeSources.RemoveAt( i );
        }
    }

    private void OnGameReset( object userdata )
    {
        Reset();
    }

    private void OnUIClick( object userdata )
    {
        UIClickEventInfo clickInfo = userdata as UIClickEventInfo;
        AudioClip clip  = ( clickInfo == null || clickInfo.Type == UIClickEventInfo.AudioType.Tap ) ? 
                    m_uiTapAudioClip : m_uiRattleAudioClip;
        m_uiAudioSource.PlayOneShot( clip );
    }

    void Update()
    {
        if( LevelController.Instance.Paused )
        {
            // A paused AudioSource reports isPlaying as false, so skipping this frame keeps paused
            // sources from being recycled and keeps fades frozen.
            return;
        }

        for( int i = m_fadingSources.Count - 1; i >= 0; i-- )
        {
            FadeOut f = m_fadingSources[ i ];

            f.Timer += Time.deltaTime;
            m_fadingSources[ i ] = f;
            if( f.Timer > f.Duration )
            {
                f.Source.Stop();
                m_fadingSources.RemoveAt( i );
            }
            // Mathf.Lerp clamps its fraction, so the volume ends at 0. With InitVolume 1, Duration
            // 2 and Timer 0.5, the volume is 0.75.
            f.Source.volume = Mathf.Lerp( f.InitVolume, 0, f.Timer / f.Duration  );
        }

        //scan for any AudioSource that finished play and recycle them
        for( int i = m_activeSources.Count - 1; i >= 0; i-- )
        {
            AudioSource src = m_activeSources[ i ];
            // A finished source is disabled and its clip cleared before it returns to the pool.
            if( ! src.isPlaying )
            {
                // A fade still listed for it would reach the next sound that takes this source.
                m_fadingSources.RemoveAll( f => f.Source == src );
                src.enabled = false;
                src.clip = null;
                m_sourcePool.Add( src );
                m_activeSources.RemoveAt( i );
            }
        }
    }

    private void CreatePool()
    {
        m_sourcePool = new List< AudioSource >( m_poolSize );
        m_activeSources = new List< AudioSource >( m_poolSize );
        m_fadingSources = new List< FadeOut >( m_poolSize );

        // All pooled sources live on one child object, created once in Awake.
        GameObject holder = new GameObject("SourcePool");
        holder.transform.parent = transform;
        for( int i = 0; i < m_poolSize; i++ )
        {
            AudioSource a = holder.AddComponent<AudioSource>();
            m_sourcePool.Add( a );

            a.spatialBlend = 0;
            a.enabled = false;
            a.playOnAwake = false;
            // Each source starts disabled and routed to the main mixer group; Play enables it and
            // sets its group per call.
            a.outputAudioMixerGroup = m_mixer;
        }

        MaxActiveSources = 0;
    }
}
