/*
 * Drives the row of progress bars shown during a level and the star counter beside it. Level
 * events decide which bars are visible and pack the visible ones into ordered slots. Hiding a bar
 * slides each later bar one slot to the left. The game-over sequence slides every remaining bar to
 * a single target and turns each into a star with sound, particles and camera shake. All movement
 * runs through one queue that UpdateHiding plays in order from Update, each step lasting
 * m_hideTime, and a game-over request made during a hide waits until the queue is empty.
 */
using System;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

public class ProgressController : Singleton<ProgressController>
{
    [SerializeField]
    private float m_hideTime = 0.25f;

    [SerializeField]
    private AnimationCurve m_flashCurve;

    [SerializeField]
    private ProgressBar[] m_progressBars;

    [SerializeField]
    private CanvasGroup m_stars;

    [SerializeField]
    private RectTransform m_animDestination;

    [SerializeField]
    private Text m_starsText;

    [SerializeField]
    private ParticleSystem m_pingFx;

    [SerializeField]
    private Animator m_pingStar;
    
    /// <summary>
    /// Seconds into the animation at the head of the queue; reset to zero whenever one finishes so
    /// the next one starts from the beginning.
    /// </summary>
    private float m_timer;

    private int m_starCount;

    /// <summary>
    /// One slot per bar that was active at level start, in m_progressBars order; rebuilt by
    /// OnPreGameReset.
    /// </summary>
    private ProgressSlot[] m_progressSlots;

    private bool m_hiding;

    /// <summary>
    /// Set when AnimateGameOver is called during a hide, so UpdateHiding calls it again once the
    /// queue is empty.
    /// </summary>
    private bool m_doGameOverAnim;

    /// <summary>
    /// Star total shown during the game-over sequence; it counts up by one for each bar that
    /// reaches the destination.
    /// </summary>
    private int m_previousStars;

    /// <summary>
    /// Queued moves, played strictly in order; only the first entry advances.
    /// </summary>
    private List<ProgressAnim> m_anims;

    /// <summary>
    /// Bar fading out in the current hide, which UpdateHiding feeds with progress; null during the
    /// game-over sequence.
    /// </summary>
    private ProgressBar m_currentHiding;

    private Action m_pingStarCallback;



    public bool Hiding
    {
        get { return m_hiding; }
    }

    public AnimationCurve FlashCurve
    {
        get { return m_flashCurve; }
    }

    /// <summary>
    /// Activates the star animator and plays its state. The callback runs when the animator's
    /// finish behaviour fires, and the object is then switched off again.
    /// </summary>
    public void PlayPingStar(Action callback)
    {
        m_pingStar.gameObject.SetActive(true);

        OnAnimationFinishedBehaviour behaviour = m_pingStar.GetBehaviour<OnAnimationFinishedBehaviour>();
        // Removing the handler before adding it keeps a single subscription when this is called
        // repeatedly on the same animator.
        behaviour.AnimationFinished -= OnPingStarAnimationFinished;
        behaviour.AnimationFinished += OnPingStarAnimationFinished;
        m_pingStar.Play("PackCompleteStar");

        m_pingStarCallback = callback;
    }

    /// <summary>
    /// Plays the ping particles, if assigned, and a star sound chosen by index from the sample set.
    /// </summary>
    public void Ping(int starClip)
    {
        if (m_pingFx)
        {
            m_pingFx.gameObject.SetActive(true);
            m_pingFx.Play();
        }

        SampleSet sampleSet = Singleton<SampleSet>.Instance;
        AudioClip[] clips = sampleSet.StarClips;
        // Indices past the end reuse the last clip: with 5 clips, index 7 plays clip 4.
        starClip = Mathf.Min(clips.Length - 1, starClip);
        AudioClip clip = clips[starClip];
        Singleton<SoundPlayer>.Instance.Play(clip, 0f, 1f, 0f, 1f, true);
    }

    /// <summary>
    /// Starts the game-over sequence with the star counter at previousStars; it does nothing when
    /// the level has no slots.
    /// </summary>
    public void AnimateGameOver(int previousStars)
    {
        int numBars = m_progressSlots.Length;

        if (numBars == 0)
            return;
        
        m_starsText.text = previousStars.ToString();
        m_previousStars = previousStars;

        // A hide is still animating, so the request is remembered and UpdateHiding restarts it
        // afterwards.
        if (m_hiding)
        {
            m_doGameOverAnim = true;
            return;
        }

        m_doGameOverAnim = false;
        m_hiding = true;
        m_timer = 0f;
        m_starCount = 0;

        // Empty slots are skipped, and every occupied slot queues a move toward m_animDestination,
        // marked by destination index -1.
        for (int i = 0; i < numBars; i++)
        {
            ProgressSlot slot = m_progressSlots[i];

            if (slot.Current)
                AddAnim(slot.Current, i, -1);
        }
    }

    /// <summary>
    /// Hides a bar and closes the gap by queuing each bar in a later slot to move one slot left.
    /// With three slots and the first one hidden, moves 1→0 and then 2→1 are queued. With animate
    /// false, the whole sequence completes before this returns.
    /// </summary>
    public void Hide(ProgressBar progressBar, bool animate = true)
    {
        m_currentHiding = progressBar;

        progressBar.Hide(m_hideTime, animate);

        int numBars = m_progressSlots.Length;

        for (int i = 0; i < numBars; i++)
        {
            ProgressSlot slot = m_progressSlots[i];

            if (slot.Current == progressBar)
            {
                int index = i + 1;
                
                // i advances together with index, so each bar's destination is the slot just
                // before its own.
                while (index < numBars)
                {
                    ProgressBar bar = m_progressSlots[index].Current;
                    AddAnim(bar, index, i);
                    index++;
                    i++;
                }

                break;
            }
        }

        m_hiding = true;
        m_timer = 0f;

        // Forcing m_timer to the full duration makes each UpdateHiding call finish one queued
        // move. The loop ends when the queue is empty and UpdateHiding clears m_hiding.
        if (!animate)
        {
            while (m_hiding)
            {
                m_timer = m_hideTime;
                UpdateHiding();
            }

            m_hiding = false;
            m_currentHiding = null;
        }
    }

    /// <summary>
    /// Returns the first bar of the given type, or null when none matches.
    /// </summary>
    public ProgressBar GetBar(ProgressBar.ProgressTypeEnum type)
    {
        int numBars = m_progressBars.Length;

        for (int i = 0; i < numBars; i++)
        {
            ProgressBar bar = m_progressBars[i];

            if (bar.ProgressType == type)
                return bar;
        }

        return null;
    }

    /// <summary>
    /// Fades the star text between transparent and opaque. A zero fadeTime sets the end alpha at
    /// once instead of starting a tween from the opposite value.
    /// </summary>
    public void FadeScoreText(bool fadeIn, float fadeTime)
    {
        float fromOpacity = fadeIn ? 0f : 1f;
        float toOpacity = fadeIn ? 1f : 0f;
        
        if (fadeTime == 0f)
        {
            Color color = m_starsText.color;
            color.a = toOpacity;
            m_starsText.color = color;
        }
        else
        {
            m_starsText.ZKalphaTo(toOpacity, fadeTime)
            .setFrom(fromOpacity)
            .setEaseType(EaseType.Linear)
            .start();
        }
    }

    /// <summary>
    /// Registers the level and save event handlers, then shows the saved star total straight away.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        EventManager manager = Singleton<EventManager>.Instance;

        manager.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);
        manager.RegisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset);
        manager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded);
        manager.RegisterEventCallback(EventManager.Event.ResetSaveData, OnResetSaveData);
        manager.RegisterEventCallback(EventManager.Event.StarsUpdated, OnStarsUpdated);
        manager.RegisterEventCallback(EventManager.Event.PreLoadLevel, OnPreLoadLevel);

        m_anims = new List<ProgressAnim>();

        OnStarsUpdated(null);
    }

    /// <summary>
    /// Runs the stored callback first, then switches off the star animator object.
    /// </summary>
    private void OnPingStarAnimationFinished(AnimatorStateInfo stateInfo)
    {
        m_pingStarCallback();
        m_pingStar.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EventManager manager = Singleton<EventManager>.Instance;

        // The event manager singleton can already be gone when objects are torn down together, and
        // deregistering is skipped in that case.
        if (manager)
        {
            manager.DeregisterEventCallback(EventManager.Event.GameReset, OnGameReset);
            manager.DeregisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset);
            manager.DeregisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded);
            manager.DeregisterEventCallback(EventManager.Event.ResetSaveData, OnResetSaveData);
            manager.DeregisterEventCallback(EventManager.Event.StarsUpdated, OnStarsUpdated);
            manager.DeregisterEventCallback(EventManager.Event.PreLoadLevel, OnPreLoadLevel);
        }
    }

    private void OnStarsUpdated(object userdata)
    {
        Debug.Assert(m_starsText);

        SaveController save = Singleton<SaveController>.Instance;
        m_starsText.text = save.GetInt(SaveController.Keys.TotalStars).ToString();
    }

    /// <summary>
    /// userdata must be a boxed float holding the fade duration; the star group fades to fully
    /// transparent.
    /// </summary>
    private void OnResetSaveData(object userdata)
    {
        float fadeInTime = (float)userdata;

        m_stars.ZKalphaTo(0f, fadeInTime)
        .setEaseType(EaseType.Linear)
        .start();
    }

    /// <summary>
    /// Re-enables the component, which is switched off on the main menu, so Update runs again
    /// during play.
    /// </summary>
    private void OnPreLoadLevel(object userdata)
    {
        if (!enabled)
            enabled = true;
    }

    /// <summary>
    /// Shows the star group at full opacity, hides every bar and disables this component so its
    /// Update stops.
    /// </summary>
    private void OnMainMenuLoaded(object userdata)
    {
        m_stars.alpha = 1f;

        int numBars = m_progressBars.Length;

        for (int i = 0; i < numBars; i++)
            m_progressBars[i].SetVisible(false);

        enabled = false;
    }

    /// <summary>
    /// Shows only the bar types the level asks for and shows or hides the star group. It then
    /// builds one slot per bar left active, keeping array order.
    /// </summary>
    private void OnPreGameReset(object userdata)
    {
        LevelController controller = LevelController.Instance;
        LevelData level = controller.LevelData;

        bool showCompleteProgress = level.ShowCompletionProgress;
        bool showMovesProgress = level.ShowMovesProgress;
        bool showLoopsProgress = level.ShowLoopsProgress;
        int numBars = m_progressBars.Length;

        for (int i = 0; i < numBars; i++)
        {
            ProgressBar bar = m_progressBars[i];

            switch (bar.ProgressType)
            {
                case ProgressBar.ProgressTypeEnum.Completion:
                    bar.SetVisible(showCompleteProgress);
                    break;

                case ProgressBar.ProgressTypeEnum.Moves:
                    bar.SetVisible(showMovesProgress);
                    break;

                case ProgressBar.ProgressTypeEnum.Loops:
                    bar.SetVisible(showLoopsProgress);
                    break;
            }
        }

        m_stars.gameObject.SetActive(level.ShowStars);

        // Cannot do this earlier as it depends on gameObject.activeSelf actually being false
        // after the call to bar.SetVisible(false)

        int numActiveBars = 0;
        
        for (int i = 0; i < numBars; i++)
        {
            if (m_progressBars[i].gameObject.activeSelf)
                numActiveBars++;
        }

        m_progressSlots = new ProgressSlot[numActiveBars];
        int nextSlot = 0;

        for (int i = 0; i < numBars; i++)
        {
            ProgressBar bar = m_progressBars[i];

            if (bar.gameObject.activeSelf)
                m_progressSlots[nextSlot++] = new ProgressSlot(bar);
        }
    }

    /// <summary>
    /// Clears any queued or deferred animation and puts each active bar back in its own slot. This
    /// snaps each bar's root to its slot's x position and undoes earlier shifts. It expects
    /// m_progressSlots to match the same set of active bars.
    /// </summary>
    private void OnGameReset(object userdata)
    {
        m_anims.Clear();

        m_currentHiding = null;

        m_hiding = false;

        m_doGameOverAnim = false;

        int nextSlot = 0;
        int numBars = m_progressBars.Length;

        for (int i = 0; i < numBars; i++)
        {
            ProgressBar bar = m_progressBars[i];

            if (bar.gameObject.activeSelf)
                m_progressSlots[nextSlot++].SetCurrent(bar);
        }
    }

    /// <summary>
    /// Queues a move for a bar; null bars, such as those coming from empty slots, are ignored.
    /// </summary>
    private void AddAnim(ProgressBar bar, int sourceIndex, int destinationIndex)
    {
        if (bar == null)
            return;

        // Destination -1 means the game-over target; any other value means the x position recorded
        // for that slot.
        float destination = destinationIndex == -1 ? m_animDestination.anchoredPosition.x : m_progressSlots[destinationIndex].Position;

        ProgressAnim anim = new ProgressAnim(bar, destination, sourceIndex, destinationIndex);
        m_anims.Add(anim);
    }

    /// <summary>
    /// Switches the ping particles off once they have finished playing, then advances any hide in
    /// progress.
    /// </summary>
    private void Update()
    {
        if (m_pingFx != null 
            && m_pingFx.gameObject.activeSelf 
            && !m_pingFx.IsAlive())
        {
            m_pingFx.gameObject.SetActive(false);
        }

        UpdateHiding();
    }

    /// <summary>
    /// Advances the timer and the move at the head of the queue, but only while a hide or game-over
    /// sequence is running.
    /// </summary>
    private void UpdateHiding()
    {
        if (!m_hiding)
            return;

        m_timer += Time.deltaTime;

        bool done = m_timer >= m_hideTime;

        // Progress is passed as a fraction of m_hideTime, so 0.1 s into 0.25 s gives 0.4.
        if (m_currentHiding)
            m_currentHiding.UpdateHiding(m_timer / m_hideTime, done);

        // When nothing is left to move, the hide ends once the timer runs out. The slot still
        // holding the hidden bar is emptied, and any deferred game-over sequence then starts.
        if (m_anims.Count == 0)
        {
            if (!done)
                return;

            int numSlots = m_progressSlots.Length;

            // We set the current thing we were on to being off
            for (int i = 0; i < numSlots; i++)
            {
                if (m_progressSlots[i].Current == m_currentHiding)
                {
                    m_progressSlots[i].SetCurrent(null);
                    break;
                }
            }

            m_hiding = false;
            m_currentHiding = null;

            if (m_doGameOverAnim)
                AnimateGameOver(m_previousStars);
            
            return;
        }

        ProgressAnim anim = m_anims[0];

        // The eased value goes to LerpUnclamped, so values outside 0 to 1 move the bar past its
        // endpoints and are not clamped.
        float time = Easing.BackEaseIn(m_timer, 0f, 1f, m_hideTime);
        anim.Update(time);

        // When a move finishes, the slots are updated, the move is dropped from the queue and the
        // timer restarts for the next one.
        if (done)
        {
            // A slot-to-slot move empties its source slot and places the bar in the destination
            // slot, snapping it to that slot's x.
            if (anim.DestinationIndex != -1)
            {
                m_progressSlots[anim.SourceIndex].SetCurrent(null);
                m_progressSlots[anim.DestinationIndex].SetCurrent(anim.Bar);
            }
            else
            {
                anim.Bar.SetVisible(false);

                if (m_pingFx)
                {
                    m_pingFx.gameObject.SetActive(true);
                    m_pingFx.Play();
                }

                LevelController levelController = LevelController.Instance;

                // The shown star count rises only for levels that belong to a pack.
                if (levelController.LevelData.Pack != null)
                {
                    m_previousStars++;

                    if (m_starsText)
                        m_starsText.text = m_previousStars.ToString();
                }

                // Each successive star asks for the next clip index, which Ping clamps to the last
                // clip.
                Ping(m_starCount++);
                
                CameraShakeController.Instance.Play(CameraShakeController.Intensity.Low);
            }

            m_anims.RemoveAt(0);
            m_timer = 0f;
        }
    }

    /// <summary>
    /// One queued horizontal move of a bar's root, from its x when queued to a destination x,
    /// carrying the source slot and the destination slot, where -1 is the game-over target.
    /// </summary>
    private struct ProgressAnim
    {
        public ProgressAnim(ProgressBar bar, float destination, int sourceIndex, int destinationIndex)
        {
            Bar = bar;
            RectTransform rectTransform = bar.Root.transform as RectTransform;
            StartPosition = bar != null ? rectTransform.anchoredPosition.x : 0f;

            DestinationPosition = destination;
            SourceIndex = sourceIndex;
            DestinationIndex = destinationIndex;
        }

        public void Update(float time)
        {
            if (Bar == null)
                return;

            RectTransform rectTransform = Bar.Root.transform as RectTransform;
            Vector2 newPosition = rectTransform.anchoredPosition;
            // time 0 gives the start x and 1 gives the destination x.
            newPosition.x = Mathf.LerpUnclamped(StartPosition, DestinationPosition, time);
            rectTransform.anchoredPosition = newPosition;
        }

        public ProgressBar Bar { get; private set; }

        public float StartPosition { get; private set; }

        public float DestinationPosition { get; private set; }

        public int SourceIndex { get; private set; }

        public int DestinationIndex { get; private set; }
    }

    /// <summary>
    /// Pairs a fixed x position, taken from the bar present when the slot was created, with the bar
    /// that currently occupies the slot.
    /// </summary>
    private struct ProgressSlot
    {
        public ProgressSlot(ProgressBar bar)
        {
            Current = bar;
            RectTransform rectTransform = bar.transform as RectTransform;
            Position = rectTransform.anchoredPosition.x;
        }

        /// <summary>
        /// Assigns the bar and moves its root horizontally to the slot's x while keeping its y;
        /// null simply empties the slot.
        /// </summary>
        public void SetCurrent(ProgressBar bar)
        {
            Current = bar;

            if (bar)
            {
                RectTransform rectTransform = bar.Root.transform as RectTransform;
                Vector2 hiddenPosition = rectTransform.anchoredPosition;
                hiddenPosition.x = Position;
                rectTransform.anchoredPosition = hiddenPosition;
            }
        }

        public float Position { get; private set; }

        public ProgressBar Current { get; set; }
    }
}
