/*
 * Drives a 16-step loop whose clock is a silent looping AudioClip. The AudioSource's playback
 * time, scaled to 0..16, gives the current step, so tempo, pause and reverse all work by changing
 * the clip length or the source pitch. Update reads that clock each frame and moves the playhead
 * with an eased jump between columns. It raises SequencerSteppedDelay about half a step before
 * each step, raises SequencerStepped when the step changes, and fires the loop effect on returns
 * to step 0. Awake must fetch the source before Bpm builds the clip, and Reset starts playback.
 */
using UnityEngine;
using System.Collections;
using Prime31.ZestKit;

[RequireComponent(typeof(AudioSource))]
public class Sequencer : Singleton< Sequencer >
{
    [SerializeField] private MeshRenderer m_levelEditorQuad;
    /// <summary>
    /// Exposed through TriggerExtendedTargetFxOn; this class does not read it itself.
    /// </summary>
    [SerializeField] private int m_triggerExtendedTargetFxOn = 16;

    /// <summary>
    /// Both the sixteenths per beat and the beats per loop equal this value, so one loop is 16
    /// sixteenths.
    /// </summary>
    private const float NUM_BEATS = 4;

    //the transport direction to play the clip in
    private bool m_reverse;

    public float Bpm
    {
        set
        {
            // Clamped before the clip is rebuilt, so the loop length stays between 4 × 60 / 10 =
            // 24 s and 4 × 60 / 180 ≈ 1.33 s.
            m_bpm = Mathf.Clamp(value, 10, 180);
            InitBpm();
        }
    }

    //how long a 16th note is
    public float SixteenthDuration
    {
        // At 80 bpm this is 60 / 80 / 4 = 0.1875 s.
        get { return 60 / m_bpm / NUM_BEATS; }
    }

    public float Pitch
    {
        get;
        set;
    }

    public bool Reverse
    {
        get { return m_reverse; }
        set
        {
            m_reverse = value;
            // A negative pitch plays the source backwards, so the clock counts down. Turning
            // reverse off sets the pitch to 1, not to Pitch.
            m_source.pitch = Reverse ? -Pitch : 1;

            //snap current time to the nearest 16th
            if (value)
            {
                // Cleared so that the first reverse pre-step notice can fire from the current
                // step.
                m_nextStepTriggered = false;
                // The destination is where Update switches reverse off again: one step back from
                // the upper half of a step, otherwise two. For t = 5.7, tf = 5 and the target is
                // 4; for t = 5.3 the target is 3; for t = 0.3 it is -2, which wraps to 14.
                float t = CurrentTime;
                int tf = Mathf.FloorToInt(t);
                if (t - tf > 0.5f)
                {
                    m_reverseDestStep = tf - 1;
                }
                else
                {
                    m_reverseDestStep = tf - 2;
                }
                if (m_reverseDestStep < 0)
                {
                    m_reverseDestStep += 16;
                }
            }
        }
    }

    //normalised time of the audiolooper
    public float NormalisedTime
    {
        get
        {
            // Returns 0 for reads that happen before Awake has fetched the source.
            if (m_source == null)
            {
                return 0;
            }

            // Dividing by the clip length maps one pass of the loop to 0..1 at any tempo.
            return m_source.time / m_clip.length;
        }
    }

    public float CurrentTime
    {
        // Runs from 0 up to 16. The integer part is the step index and the fraction is the
        // progress through that step.
        get { return NormalisedTime * 16; }
    }

    //Relevant for the animations
    public float BoardLengthSeconds
    {
        // At 80 bpm this is 4 / 80 × 60 = 3 s, the same as 16 × SixteenthDuration.
        get 
        { 
            //how long 4 beats takes in seconds at the current bpm
            return NUM_BEATS / m_bpm * 60;
        }
    }

    public int LastStep
    {
        get { return m_lastStep; }
    }

	/// <summary>
	/// nextx is the step about to start; delay is the number of seconds from now until half a
	/// sixteenth past that step's start.
	/// </summary>
	public delegate void SequencerSteppedDelayHandler( int nextx, float delay );
	public event SequencerSteppedDelayHandler SequencerSteppedDelay;

	/// <summary>
	/// x is the step just entered.
	/// </summary>
	public delegate void SequencerSteppedHandler( int x );
	public event SequencerSteppedHandler SequencerStepped;

    public int TriggerExtendedTargetFxOn
    {
        get { return m_triggerExtendedTargetFxOn; }
    }

    /// <summary>
    /// Set to -1 by Reset so that step 0 counts as a change on the first frame.
    /// </summary>
    private int m_lastStep;
    private float m_bpm;
    private AudioClip m_clip;
    private AudioSource m_source;
    private bool m_playing;
    private MeshRenderer m_renderer;
    /// <summary>
    /// Set by Reset so the first pass through step 0 does not fire the loop effect.
    /// </summary>
    private bool m_first;
    private LoopFx m_loopFx;

    /// <summary>
    /// Limits the pre-step notice to once per step; it is cleared whenever the step changes.
    /// </summary>
    private bool m_nextStepTriggered;

    /// <summary>
    /// The step at which a reverse run ends; set by the Reverse setter and checked in Update.
    /// </summary>
    private int m_reverseDestStep;

    // The running pause or unpause ramp; a new one stops it so the two never run together.
    private Coroutine m_pauseRamp;

    //Called on first attempt to play in the level
    public void Reset()
    {
        m_nextStepTriggered = false;
        m_playing = true;
        Pitch = 1;
        // Setting Reverse to false also sets the source pitch to 1.
        Reverse = false;
        // Stop followed by Play restarts the clip from time 0, so the clock begins at step 0.
        m_source.Stop();
        m_source.Play();
        //reserved for showing the first targetfx being shown early.
        m_first = true;
        // With -1, the first Update sees step 0 as new and raises SequencerStepped(0).
        m_lastStep = -1;
        Vector3 p = transform.position;
        // x = -1 is where Update places the playhead at the start of step 0.
        p.x = -1;
        transform.position = p;

        //fire an event so targets can prepare for the next step 
        OnSequencerSteppedDelay(0, SixteenthDuration * 0.5f);
    }

    //Stop the sequencer and the audio clock mechanism
    public void Stop()
    {
        // With m_playing false, Update returns at once, so no step events fire while stopped.
        m_playing = false;
        m_source.Stop();
        m_renderer.enabled = false;
    }

    public void SetAlpha( float alpha )
    {
        Color c = Singleton<PackManager>.Instance.CurrentColourSet.SequencerColour;
        // Multiplying a Color by a float scales all four channels, so alpha 0.5 halves both the
        // colour and its alpha.
        c *= alpha;
        m_renderer.material.color = c;
        m_levelEditorQuad.material.color = c;
    }

    public void FadeOut( float duration )
    {
        // The coroutine runs on the CoroutineManager's object, so it follows that object's
        // lifetime rather than this one's.
        Singleton<CoroutineManager>.Instance.StartCoroutine( FadeInOut(false, duration) );
    }

    public void FadeIn( float duration )
    {
        Singleton<CoroutineManager>.Instance.StartCoroutine( FadeInOut( true, duration ) );
    }

    public void SetLayer( int layer )
    {
        m_levelEditorQuad.gameObject.layer = layer;
        gameObject.layer = layer;
    }

    public void Pause()
    {
        // Starts a ramp down to a full pause, with the same effect as a Pause event that finds the
        // level paused.
        m_pauseRamp = StartCoroutine( Pause( true ) );
    }

    //Setup positioning etc
    public void Init()
    {
        //position etc
        Camera cam = Camera.main;
        // The view is 2 × orthographicSize high, so the factor 2.05 makes the playhead slightly
        // taller than the screen.
        float playheadHeight = cam.orthographicSize * 2.05f;
        transform.localScale = new Vector3( 1, playheadHeight, 1 );
        transform.position = new Vector3( -0.1f, cam.transform.position.y, -5 );

        if( m_loopFx )
        {
            m_loopFx.transform.localScale = new Vector3( 1, playheadHeight, 1 );
            // The effect sits at x = 16, one column past the last step. With orthographicSize 5
            // the height is 10.25, so y = -4.625.
            m_loopFx.transform.position = new Vector3( 16f, -( playheadHeight * 0.5f ) + 0.5f, 0 );
        }
    }

    public void SetUseLevelEditorQuad( bool enabled )
    {
        m_levelEditorQuad.gameObject.SetActive( enabled );
    }

    protected override void Awake()
    {
        base.Awake();

        Pitch = 1;
        m_reverse = false;
        // The source has to be fetched before Bpm is set, because InitBpm writes the new clip to
        // it.
        m_source = GetComponent<AudioSource>();
        m_renderer = GetComponent<MeshRenderer>();
        Bpm = 80;
        // Leaves the sequencer silent and hidden until Reset is called.
        Stop();
    }

    private IEnumerator FadeInOut( bool fadeIn, float duration )
    {
        float src = fadeIn ? 0.0f : 1;
        float dst = fadeIn ? 1 : 0.0f;

        // A zero duration applies the end alpha at once and avoids dividing by zero.
        if( duration == 0 )
        {
            SetAlpha( dst );
            yield break;
        }

        float time = 0;

        while( time < duration )
        {
            float alpha = Mathf.Lerp( src, dst, ( time ) / duration );
            SetAlpha( alpha );

            time += Time.deltaTime;
            yield return null;
        }
        // The loop exits just short of time reaching duration, so this line sets the exact end
        // value.
        SetAlpha( dst );
    }

    //Cache and start listening for events
    private void Start()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset );
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu );
        eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded );
        eventManager.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
        // Both the preload and the load events stop the sequencer.
        eventManager.RegisterEventCallback(EventManager.Event.PreLoadLevel, OnLoadLevel );
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel );

        //Pause received later than LevelController so it gets the event before it sets it's Paused property
        eventManager.RegisterEventCallback(EventManager.Event.Pause, OnPause );

        //Do the rest of initialisation after the Boot sequence
        Boot.Instance.AddSystemInitialisedCallback( OnSystemInitialised );
    }

    //Setup environment stuff - doesn't really belong here
    private void OnSystemInitialised()
    {
        // The argument is ignored; this call only applies the current colour set.
        OnAnimateColours(0.0f);
        m_loopFx = LevelController.Instance.GetComponentInChildren<LoopFx>();
        // Init runs after m_loopFx has been found, so the effect is scaled and placed too.
        Init();
    }

    private void OnPause( object userdata )
    {
        // Stopping the running ramp keeps a pause ramp and an unpause ramp from both writing the
        // pitch.
        if( m_pauseRamp != null )
        {
            StopCoroutine( m_pauseRamp );
        }
        if( LevelController.Instance.Paused )
        {
            m_pauseRamp = StartCoroutine( Pause( true ) );
        }
        else
        {
            m_pauseRamp = StartCoroutine( Pause( false ) );
        }
    }

    //Pause 
    private IEnumerator Pause( bool paused )
    {
        if( !paused )
        {
            // Unpausing first lets the clock advance while the pitch ramps up from 0.
            m_source.UnPause();
            m_playing = true;
        }

        PauseMenu pauseMenu = MenuManager.Instance.GetMenuScreen< PauseMenu >();
        Debug.Assert( pauseMenu != null );
        // If PauseTime is 0 or less, the loop is skipped and the pitch jumps straight to its end
        // value.
        float pausetime = pauseMenu.PauseTime;
        float timer = 0.0f;
        while( timer < pausetime )
        {
            // p runs from 0 to 1 over pausetime. The pitch goes from 1 to 0 when pausing and from
            // 0 to 1 when resuming.
            float p = timer / pausetime;

            if( paused )
            {
                Pitch = 1 - p;
            }
            else
            {
                Pitch = p;
            }
            m_source.pitch = Pitch;

            timer += Time.deltaTime;
            yield return null;
        }

        if( paused )
        {
            // The source is paused only after the ramp, so the clock slows to a stop instead of
            // halting.
            m_source.Pause();
            m_playing = false;
            m_source.pitch = 0;
        }
        else
        {
            m_source.pitch = 1;
        }
    }

    //When a new level is starting
    private void OnLoadLevel( object userdata )
    {
        Stop();
    }

    //Change colours
    private void OnAnimateColours( object userdata )
    {
        ColourSet cs = Singleton<PackManager>.Instance.CurrentColourSet;
        m_renderer.material.color = cs.SequencerColour;
        m_levelEditorQuad.material.color = cs.SequencerColour;
    }

    private void OnReturnToMainMenu( object userdata )
    {
        m_loopFx.Stop();
        m_renderer.enabled = false;
    }

    private void OnMainMenuLoaded( object userdata )
    {
        // Restarts only when stopped, so a running loop keeps its tempo. Bpm is set before Reset
        // so the clip is rebuilt before playback restarts.
        if( ! m_playing )
        {
            Bpm = 80;
            Reset();
        }
    }

    private void OnPreGameReset( object userdata)
    {
        if( m_loopFx )
        {
            m_loopFx.IsEnabled = LevelController.Instance.LevelData.PlayLoopFx;
        }
    }

    private void InitBpm()
    {
        const int sampleRate = 44100;
        // At 80 bpm this is 3 s × 44100 = 132300 samples.
        int length = (int)(this.BoardLengthSeconds * sampleRate);

        // Destroys the previous clip so that each tempo change replaces it rather than adding
        // another.
        if( m_clip ) Destroy( m_clip );
        m_clip = AudioClip.Create( "loop", length, 1, sampleRate, false );
        // One mono channel of zeros: the clip is silent, and only its playback time is used.
        m_clip.SetData( new float [length], 0 );

        m_source.loop = true;
        m_source.spatialBlend = 0;
        m_source.clip = m_clip;
        m_source.pitch = Reverse ? -1 : 1;
    }

    //update the sequencer head (star), notify any listeners etc
    void Update()
    {
        if( !m_playing )
        {
            return;
        }

        //relative to audioclip time 
        float currentTime = this.CurrentTime;

        //The integer value currenttime
        int currentX = Mathf.FloorToInt(currentTime);
     
        if( Reverse )
        {
            // Once the clock falls into the lower half of the current step, the step below is
            // announced; step 0 wraps to 15. The delay is the time left down to the step boundary
            // plus half a sixteenth.
            if( ! m_nextStepTriggered && currentTime < currentX + 0.5f )
            {
                int belowX = currentX - 1;
                int wrappedBelowX = belowX < 0 ? 15 : belowX;
                m_nextStepTriggered = true;
                float time = ( currentTime - currentX ) / 16f * BoardLengthSeconds;
                time += SixteenthDuration * 0.5f;
                OnSequencerSteppedDelay( wrappedBelowX, time );
            }
        }
        else
        {
            int followingX = currentX + 1;
            // At 80 bpm with currentTime 6.6, followingX is 7 and 6.6 > 6.5, so step 7 is
            // announced with delay 0.4 / 16 × 3 + 0.09375 = 0.16875 s. Step 16 wraps to 0.
            if( ! m_nextStepTriggered && currentTime > followingX - 0.5f )
            {
                int wrappedFollowingX = followingX % 16;
                m_nextStepTriggered = true;
                float time = ( followingX - currentTime ) / 16f * BoardLengthSeconds;
                time += SixteenthDuration * 0.5f;
                OnSequencerSteppedDelay( wrappedFollowingX, time );
            }
        }

        //reposition the star
        Vector3 position = transform.position;
        float fracPart = currentTime - currentX;
        // ExpoInOut on the fraction keeps the playhead near a column at both ends of the step and
        // moves it quickly mid-step. The -1 below makes it travel from column currentX - 1 to
        // column currentX.
        float sequencerPosition = EaseHelper.ease( EaseType.ExpoInOut, fracPart, 1 );
        position.x = currentX + sequencerPosition - 1;
        transform.position = position;

        // Reverse ends when the clock reaches the step chosen in the Reverse setter.
        if( Reverse && currentX == m_reverseDestStep ) 
        {
            Reverse = false;
        }

        // A step change also fires in reverse, where the steps count down.
        if( currentX != m_lastStep )
        {
            m_lastStep = currentX ;

            //if at the initial step then do the wire animation stuff
            if( currentX == 0  )
            {
                // At each step 0, the playhead is shown only if the game has started.
                m_renderer.enabled = LevelController.Instance.HasGameStarted;

                // The first step 0 after Reset skips the loop effect.
                if( ! m_first )
                {
                    TriggerLoopFx();
                }
            }
            m_first = false;

            OnSequencerStepped( currentX );
            // Re-arms the pre-step notice for the new step.
            m_nextStepTriggered = false;
        }
    }

    private void OnSequencerSteppedDelay( int nextX, float delay )
    {
        // Copying the delegate first means that a handler removed between the check and the call
        // cannot leave a null to invoke.
        SequencerSteppedDelayHandler handler = SequencerSteppedDelay;
        if (handler != null)
            handler(nextX, delay);
    }


    private void OnSequencerStepped( int x )
    {
        SequencerSteppedHandler handler = SequencerStepped;
        if (handler != null)
            handler(x);
    }

    private void TriggerLoopFx()
    {
        LevelController levelController = LevelController.Instance;

        // If any condition fails, no effect fires this loop.
        if( m_loopFx == null || ! Singleton<GameStateManager>.Instance.InGame 
            || !levelController.IsUnderParSequencerLoops() || levelController.GameIsOver || ! LevelController.Instance.LevelData.PlayLoopFx )
        {
            if( m_loopFx )
            {
                // The effect is disabled only when it is not alive, so a run already in progress
                // is left to finish.
                if( !m_loopFx.IsAlive && m_loopFx.IsEnabled )
                {
                    m_loopFx.IsEnabled = false;
                }
            }
            return;
        }

        if( !m_loopFx.IsEnabled )
        {
            m_loopFx.IsEnabled = true;
        }
        m_loopFx.Trigger();
    }
}
