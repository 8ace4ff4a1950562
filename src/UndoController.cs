using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the steps played in the current level and plays them back in reverse. Holding the undo
/// button (or the Undo key) runs the sequencer backwards one step at a time and takes back one
/// step each time, until it is released or nothing is left. A scene object in the HUD.
/// </summary>
public class UndoController : Singleton<UndoController>
{
    /// <summary>
    /// One player's part of a step: everything needed to play it, and to play it back.
    /// PlayerLevelObject.SetupMove fills it in.
    /// </summary>
    public struct Move
    {
        public bool IsValid;
        public Vector2I Delta;
        public PlayerLevelObject Player;
        public Vector2I PlayerPrevPos;
        public Vector2I PlayerDestPos;
        public CrateLevelObject Crate;
        public PivotLevelObject DrumPivot;
        public bool DrumPivotClockwise;
        public Quaternion DrumPivotInitialOrientation;
        public Quaternion DrumPivotDestOrientation;
        public bool PivotPushesPlayer;
        public TargetLevelObject AttachedExtendedTarget;
        public bool AttachedExtendedTargetWasInPosition;
        public string Animation;

        public Move(PlayerLevelObject player, Vector2I dest)
        {
            IsValid = false;
            Delta = Vector2I.zero;
            Player = player;
            PlayerPrevPos = player.Position;
            PlayerDestPos = dest;
            Crate = null;
            DrumPivot = null;
            DrumPivotClockwise = false;
            DrumPivotInitialOrientation = Quaternion.identity;
            DrumPivotDestOrientation = Quaternion.identity;
            PivotPushesPlayer = false;
            AttachedExtendedTarget = null;
            AttachedExtendedTargetWasInPosition = false;
            Animation = GetAnimation(dest - player.Position);
        }

        /// <summary>
        /// The player's animator state for a step. Any delta that is not left, right or up plays
        /// as a step down, as crates do.
        /// </summary>
        public static string GetAnimation(Vector2I delta)
        {
            if (delta.Equals(Vector2I.left))
            {
                return "PlayerMoveLeft";
            }
            if (delta.Equals(Vector2I.right))
            {
                return "PlayerMoveRight";
            }
            if (delta.Equals(Vector2I.up))
            {
                return "PlayerMoveUp";
            }
            return "PlayerMoveDown";
        }
    }

    /// <summary>
    /// One step of the level: the moves of every player that moved, and the move count before it.
    /// </summary>
    private class Step
    {
        public Move[] Moves;
        public int NumMoves;
    }

    private List<Step> m_steps = new List<Step>();

    // The undo button or key is held
    private bool m_pointerDown;

    private Coroutine m_undoRoutine;

    /// <summary>
    /// True from the press until the last step taken back has finished, sequencer included.
    /// </summary>
    public bool IsUndoing
    {
        get;
        private set;
    }

    /// <summary>
    /// Adds a finished step to the history.
    /// </summary>
    public void Record(Move[] moves, int numMovesBefore)
    {
        Debug.Assert(moves.Length > 0);

        Step step = new Step();
        step.Moves = moves;
        step.NumMoves = numMovesBefore;
        m_steps.Add(step);

        HudManager.Instance.SetUndoButtonEnabled(true);
    }

    /// <summary>
    /// Starts taking steps back. With nothing to take back the press is refused with the denied
    /// sound. Ignored outside a running level or while input is off.
    /// </summary>
    public void OnPointerDown()
    {
        if (!IsLevelRunning() || !PlayerController.Instance.IsInputEnabled)
        {
            return;
        }

        m_pointerDown = true;

        if (IsUndoing)
        {
            return;
        }

        // A step still in flight is recorded when it ends, so it can be taken back.
        if (m_steps.Count == 0 && !PlayerController.Instance.IsMoving)
        {
            SoundPlayer.Instance.PlayDenied();
            return;
        }

        IsUndoing = true;
        m_undoRoutine = StartCoroutine(Undo());
    }

    /// <summary>
    /// Stops after the step being taken back.
    /// </summary>
    public void OnPointerUp()
    {
        m_pointerDown = false;
    }

    public void OnPointerExit()
    {
        m_pointerDown = false;
    }

    protected override void Awake()
    {
        base.Awake();

        EventManager eventManager = EventManager.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EventManager eventManager = EventManager.Instance;
        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.GameReset, OnGameReset);
            eventManager.DeregisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
        }
    }

    /// <summary>
    /// Each turn reverses the sequencer, which picks the step it stops reversing at, and plays the
    /// last step backwards over one sixteenth with input disabled, so pivots turn back. The move
    /// count is put back, and the loop the rewind may have counted while crossing the bar line is
    /// taken off again once the sequencer runs forward.
    /// </summary>
    private IEnumerator Undo()
    {
        PlayerController playerController = PlayerController.Instance;
        LevelController levelController = LevelController.Instance;
        Sequencer sequencer = Sequencer.Instance;
        SoundPlayer soundPlayer = SoundPlayer.Instance;

        while (playerController.IsMoving)
        {
            yield return null;
        }

        while (m_steps.Count > 0 && IsLevelRunning())
        {
            Step step = m_steps[m_steps.Count - 1];
            m_steps.RemoveAt(m_steps.Count - 1);

            int numLoops = levelController.NumSequencerLoops;
            bool reversing = true;
            sequencer.Reverse = true;
            soundPlayer.Reverse();

            Move[] moves = new Move[step.Moves.Length];
            for (int i = 0; i < moves.Length; ++i)
            {
                moves[i] = GetReversed(step.Moves[i]);
            }

            float duration = sequencer.SixteenthDuration;
            playerController.IsInputEnabled = false;
            for (int i = 0; i < moves.Length; ++i)
            {
                moves[i].Player.OnBeginMove(moves[i], duration);
            }

            float time = 0f;
            while (time < duration)
            {
                yield return null;
                time += Time.deltaTime;

                // The sequencer stops reversing by itself at the step it picked.
                if (reversing && !sequencer.Reverse)
                {
                    reversing = false;
                    OnReverseEnded(numLoops);
                }

                float t = Mathf.Clamp01(time / duration);
                for (int i = 0; i < moves.Length; ++i)
                {
                    moves[i].Player.OnMove(moves[i], t);
                }
            }

            for (int i = 0; i < moves.Length; ++i)
            {
                moves[i].Player.OnEndMove(moves[i]);
            }
            playerController.IsInputEnabled = true;

            levelController.SetMoves(step.NumMoves);
            levelController.CheckLevelComplete(false);
            HudManager.Instance.SetUndoButtonEnabled(m_steps.Count > 0);

            while (sequencer.Reverse)
            {
                yield return null;
            }
            if (reversing)
            {
                OnReverseEnded(numLoops);
            }

            if (!m_pointerDown)
            {
                break;
            }
        }

        m_undoRoutine = null;
        IsUndoing = false;
    }

    /// <summary>
    /// Sounds playing backwards play forwards again, and the loop count is put back to what it was
    /// before the rewind.
    /// </summary>
    private void OnReverseEnded(int numLoops)
    {
        SoundPlayer.Instance.Reverse();
        LevelController.Instance.SetSequencerLoops(numLoops, false);
    }

    /// <summary>
    /// The same step played from its end back to its start: the player and crates go the other
    /// way, the pivot turns from its end orientation back to its start (the sign of the turn flips
    /// because input is disabled during the playback), and the extended target the player had
    /// before the step is attached again with the state it had then.
    /// </summary>
    private static Move GetReversed(Move move)
    {
        Move reversed = move;
        reversed.Delta = Vector2I.zero - move.Delta;
        reversed.PlayerPrevPos = move.PlayerDestPos;
        reversed.PlayerDestPos = move.PlayerPrevPos;
        reversed.DrumPivotInitialOrientation = move.DrumPivotDestOrientation;
        reversed.DrumPivotDestOrientation = move.DrumPivotInitialOrientation;
        reversed.Animation = Move.GetAnimation(reversed.Delta);
        return reversed;
    }

    /// <summary>
    /// Undo is offered only in a running level that shows it: started, not over, not paused, not
    /// animating and not leaving.
    /// </summary>
    private bool IsLevelRunning()
    {
        LevelController levelController = LevelController.Instance;
        return GameStateManager.Instance.InGame &&
            levelController.HasGameStarted &&
            !levelController.GameIsOver &&
            !levelController.Paused &&
            !levelController.Animating &&
            !levelController.ReturningToMainMenu &&
            levelController.LevelData.ShowUndo;
    }

    /// <summary>
    /// Forgets the history, whose moves refer to objects about to go, and stops a playback. A
    /// reversed sequencer is turned forward again so pausing works.
    /// </summary>
    private void Clear()
    {
        if (m_undoRoutine != null)
        {
            StopCoroutine(m_undoRoutine);
            m_undoRoutine = null;
        }

        if (IsUndoing)
        {
            IsUndoing = false;
            PlayerController.Instance.IsInputEnabled = true;

            Sequencer sequencer = Sequencer.Instance;
            if (sequencer.Reverse)
            {
                sequencer.Reverse = false;
                SoundPlayer.Instance.Reverse();
            }
        }

        m_pointerDown = false;
        m_steps.Clear();
        HudManager.Instance.SetUndoButtonEnabled(false);
    }

    private void OnGameReset(object userdata)
    {
        Clear();
    }

    private void OnReturnToMainMenu(object userdata)
    {
        Clear();
    }
}
