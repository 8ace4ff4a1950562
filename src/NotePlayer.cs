using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music of the level: each time the sequencer is about to reach a column, every object
/// in that column plays its note (scheduled for when the step is heard) and pings when it is heard.
/// It plays the level in the editor while the editor is open, otherwise the game's level (also
/// behind the menus).
/// </summary>
public class NotePlayer : Singleton<NotePlayer>
{
    private bool m_stopped;         // Set by StopPings until the next level, reset or menu.
    private int m_pingGeneration;   // Advanced by StopPings, which cancels the pings still waiting.
    private HashSet<LevelObject> m_pingedObjects = new HashSet<LevelObject>();

    /// <summary>
    /// Stops issuing notes and pings, cancels the pings still to come and stops the objects'
    /// pulses, so an outro can play undisturbed. Notes start again with the next level, reset or
    /// menu.
    /// </summary>
    public IEnumerator StopPings()
    {
        m_stopped = true;
        ++m_pingGeneration;

        foreach (LevelObject levelObject in m_pingedObjects)
        {
            if (levelObject != null)
            {
                levelObject.StopPing();
            }
        }
        m_pingedObjects.Clear();

        yield return null;
    }

    protected override void Awake()
    {
        base.Awake();

        Singleton<Sequencer>.Instance.SequencerSteppedDelay += OnSequencerSteppedDelay;

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, OnRestart);
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnRestart);
        eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnRestart);
    }

    protected override void OnDestroy()
    {
        if (Singleton<Sequencer>.Instance != null)
        {
            Singleton<Sequencer>.Instance.SequencerSteppedDelay -= OnSequencerSteppedDelay;
        }

        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.GameReset, OnRestart);
            eventManager.DeregisterEventCallback(EventManager.Event.LoadLevel, OnRestart);
            eventManager.DeregisterEventCallback(EventManager.Event.MainMenuLoaded, OnRestart);
        }

        base.OnDestroy();
    }

    private void OnRestart(object userdata)
    {
        m_stopped = false;
    }

    /// <summary>
    /// The sequencer announces column nextx; delay is the time until it is heard.
    /// </summary>
    private void OnSequencerSteppedDelay(int nextx, float delay)
    {
        if (m_stopped)
        {
            return;
        }

        LevelController levelController = LevelController.Instance;
        if (levelController.Paused || levelController.ReturningToMainMenu)
        {
            return;
        }

        RuntimeLevel runtimeLevel = GetRuntimeLevel();
        if (runtimeLevel == null || runtimeLevel.LevelData == null)
        {
            return;
        }

        List<LevelObject> column = new List<LevelObject>();
        for (int y = 0; y < LevelData.Y_SIZE; ++y)
        {
            List<LevelObject> objects = runtimeLevel.GetObjects(nextx, y);
            for (int i = 0; i < objects.Count; ++i)
            {
                LevelObject levelObject = objects[i];
                // Hidden objects (not yet revealed, outro'd, or the editor's while it is closed)
                // stay silent.
                if (!levelObject.gameObject.activeInHierarchy)
                {
                    continue;
                }
                levelObject.Play(delay);
                column.Add(levelObject);
            }
        }

        if (column.Count > 0)
        {
            StartCoroutine(PingColumn(column, delay, m_pingGeneration));
        }
    }

    /// <summary>
    /// Pings the column's objects once their notes are heard. Objects busy with an intro, outro or
    /// reveal are left alone, as the ping would take over their animator.
    /// </summary>
    private IEnumerator PingColumn(List<LevelObject> column, float delay, int generation)
    {
        yield return new WaitForSeconds(delay);

        if (generation != m_pingGeneration)
        {
            yield break;
        }

        // Objects of levels since cleared away are forgotten.
        m_pingedObjects.RemoveWhere((LevelObject pinged) => pinged == null);

        for (int i = 0; i < column.Count; ++i)
        {
            LevelObject levelObject = column[i];
            if (levelObject == null || !levelObject.gameObject.activeInHierarchy || levelObject.IsPlayingIntroOutroAnim)
            {
                continue;
            }
            levelObject.Ping(true);
            m_pingedObjects.Add(levelObject);
        }
    }

    private RuntimeLevel GetRuntimeLevel()
    {
        if (LevelEditorMenuScreen.IsActive)
        {
            LevelEditorMenuScreen levelEditor = MenuManager.Instance.GetMenuScreen<LevelEditorMenuScreen>();
            return levelEditor != null ? levelEditor.RuntimeLevel : null;
        }
        return LevelController.Instance.RuntimeLevel;
    }
}
