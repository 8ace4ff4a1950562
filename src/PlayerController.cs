using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// Turns input directions into player moves. Each frame it samples the input controllers, and while
/// a level is running it starts one step for every player, plays it over the move duration through
/// the players' move methods, then counts it, records it for undo and checks the level. A step is
/// refused when a player would leave the grid, step off the ground or into another player.
/// </summary>
public class PlayerController : Singleton<PlayerController>
{
    public enum Direction
    {
        None,
        Left,
        Right,
        Up,
        Down,
    }

    private const int GridSize = LevelData.X_SIZE;

    // Time a single step takes, in seconds
    [SerializeField]
    private float m_moveDuration = 0.15f;

    // Easing of the player position during a step
    [SerializeField]
    private EaseType m_playerEasing = EaseType.QuadOut;

    // Easing of a pivot's quarter turn during a step
    [SerializeField]
    private EaseType m_pivotEasing = EaseType.QuadInOut;

    private List<PlayerLevelObject> m_players = new List<PlayerLevelObject>();

    private KeyboardController m_keyboardController;
    private SwipeController m_swipeController;
    private IInputController[] m_inputControllers;

    // The step in flight, one move for each player that moves
    private List<UndoController.Move> m_moves = new List<UndoController.Move>();
    private bool m_moving;
    private float m_moveTime;

    // Input was taken last frame; a change to true picks up a direction that is already held
    private bool m_acceptingInput;

    // The last step came from a swipe that is still held
    private bool m_swipeHeld;

    /// <summary>
    /// Number of players in the level, active or not.
    /// </summary>
    public int NumPlayers
    {
        get { return m_players.Count; }
    }

    public bool HasPlayers
    {
        get { return m_players.Count > 0; }
    }

    /// <summary>
    /// True in normal play. The EnableInput event turns it off and on, and the undo turns it off
    /// while it plays a move backwards, which is what makes a pivot turn the other way.
    /// </summary>
    public bool IsInputEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// True while a step is being played.
    /// </summary>
    public bool IsMoving
    {
        get { return m_moving; }
    }

    /// <summary>
    /// The touch input; a SwipeArea registers itself with it.
    /// </summary>
    public SwipeController SwipeController
    {
        get { return m_swipeController; }
    }

    public void AddPlayer(PlayerLevelObject player)
    {
        Debug.Assert(player != null);
        player.PlayerEasing = m_playerEasing;
        player.PivotEasing = m_pivotEasing;
        m_players.Add(player);
    }

    /// <summary>
    /// Called before the level's objects are destroyed, so a step in flight is dropped with them.
    /// </summary>
    public void ClearPlayers()
    {
        m_players.Clear();
        m_moves.Clear();
        m_moving = false;
        m_swipeHeld = false;
        ResetInput();
    }

    /// <summary>
    /// Called once the whole level has spawned. On a linked duet level the upper player draws the
    /// links down to the lower one, and follows it with them.
    /// </summary>
    public void OnObjectsCreated()
    {
        LevelData levelData = LevelController.Instance.LevelData;
        if (levelData.IsDuetLinked && m_players.Count == 2)
        {
            PlayerLevelObject upper = m_players[0];
            PlayerLevelObject lower = m_players[1];
            if (upper.Position.y > lower.Position.y)
            {
                upper = m_players[1];
                lower = m_players[0];
            }

            Debug.Assert(upper.Position.x == lower.Position.x, "Linked duet players are not in the same column");
            upper.MakeLinks(lower.Position.y - upper.Position.y - 1);
        }
    }

    public PlayerLevelObject GetPlayer(int index)
    {
        return m_players[index];
    }

    /// <summary>
    /// Called for every state exit on a player's animator, in the level editor too, so it must stay
    /// cheap. Each player ends its own failed-move and ping states, and steps are timed here rather
    /// than by their animation, so a state exit needs nothing more from the controller.
    /// </summary>
    public void OnAnimationFinished(AnimatorStateInfo stateInfo)
    {
    }

    protected override void Awake()
    {
        base.Awake();

        IsInputEnabled = true;

        m_keyboardController = new KeyboardController();
        m_swipeController = GetComponent<SwipeController>();
        if (m_swipeController == null)
        {
            m_swipeController = gameObject.AddComponent<SwipeController>();
        }
        m_inputControllers = new IInputController[] { m_keyboardController, m_swipeController };

        EventManager eventManager = EventManager.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.EnableInput, OnEnableInput);
        eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel);
    }

    private void Update()
    {
        if (!GameStateManager.Instance.InGame)
        {
            return;
        }

        // Sampled every frame, so key edges are never missed and the Undo key always reaches the
        // undo controller.
        for (int i = 0; i < m_inputControllers.Length; ++i)
        {
            m_inputControllers[i].ManualUpdate();
        }

        if (m_swipeController.LastSwipe == Direction.None)
        {
            m_swipeHeld = false;
        }

        // Letting go of the direction lets a blocked player show its failed move again.
        if (GetHeldDirection() == Direction.None)
        {
            for (int i = 0; i < m_players.Count; ++i)
            {
                m_players[i].OnInputReset();
            }
        }

        if (m_moving)
        {
            UpdateMove();
        }

        bool acceptingInput = CanTakeInput();
        if (!acceptingInput)
        {
            // A direction pressed while the game cannot take it (menus, countdown, undo) is
            // dropped rather than played later.
            m_acceptingInput = false;
            ResetInput();
            return;
        }

        if (!m_acceptingInput)
        {
            m_acceptingInput = true;
            for (int i = 0; i < m_inputControllers.Length; ++i)
            {
                m_inputControllers[i].ManualUpdateCurrentlyDown();
            }
        }

        // A key pressed during a step waits for the step to end.
        if (m_moving)
        {
            return;
        }

        // The keyboard reports a press once and is reset when it is used. A swipe stays set while
        // the finger is held, so it repeats the step.
        bool fromSwipe = false;
        Direction direction = m_keyboardController.LastSwipe;
        if (direction != Direction.None)
        {
            m_keyboardController.Reset();
        }
        else
        {
            direction = m_swipeController.LastSwipe;
            fromSwipe = direction != Direction.None;
        }

        if (direction == Direction.None)
        {
            return;
        }

        if (TryMove(direction) && fromSwipe)
        {
            if (m_swipeHeld)
            {
                EventManager.Instance.BroadcastEvent(EventManager.Event.PlayerPerformedSwipeHold, PlayerPerformedSwipeHoldEventInfo.Instance);
            }
            m_swipeHeld = true;
        }
    }

    /// <summary>
    /// Moves may start only in a running level: started, not over, not paused, not animating or
    /// revealing, not leaving, not being undone, and with input enabled.
    /// </summary>
    private bool CanTakeInput()
    {
        LevelController levelController = LevelController.Instance;
        return IsInputEnabled &&
            levelController.HasGameStarted &&
            !levelController.GameIsOver &&
            !levelController.Paused &&
            !levelController.Animating &&
            !levelController.RevealingObjects &&
            !levelController.ReturningToMainMenu &&
            !UndoController.Instance.IsUndoing;
    }

    /// <summary>
    /// Sets up a step in the direction for every active player. On a linked duet level the players
    /// move together or not at all. Blocked players play their failed move. Returns true when a
    /// step started.
    /// </summary>
    private bool TryMove(Direction direction)
    {
        Vector2I delta = GetDelta(direction);
        RuntimeLevel runtimeLevel = LevelController.Instance.RuntimeLevel;

        List<PlayerLevelObject> players = new List<PlayerLevelObject>();
        List<UndoController.Move> moves = new List<UndoController.Move>();
        for (int i = 0; i < m_players.Count; ++i)
        {
            PlayerLevelObject player = m_players[i];
            if (!player.gameObject.activeInHierarchy)
            {
                continue;
            }

            UndoController.Move move = default(UndoController.Move);
            player.SetupMove(delta, ref move);
            if (move.IsValid && !CanStand(runtimeLevel, player, move))
            {
                move.IsValid = false;
            }

            players.Add(player);
            moves.Add(move);
        }

        ResolvePlayers(players, moves);

        bool allValid = true;
        bool anyValid = false;
        for (int i = 0; i < moves.Count; ++i)
        {
            allValid &= moves[i].IsValid;
            anyValid |= moves[i].IsValid;
        }

        if (LevelController.Instance.LevelData.IsDuetLinked && !allValid)
        {
            anyValid = false;
        }

        bool denied = false;
        for (int i = 0; i < moves.Count; ++i)
        {
            if (anyValid && moves[i].IsValid)
            {
                continue;
            }

            // The denied sound plays once per failed press, with the failed-move animation.
            PlayerLevelObject player = players[i];
            if (!player.MoveFailed)
            {
                player.OnMoveFailed();
                denied = true;
            }
        }

        if (denied)
        {
            SoundPlayer.Instance.PlayDenied();
        }

        if (!anyValid)
        {
            return false;
        }

        m_moves.Clear();
        for (int i = 0; i < moves.Count; ++i)
        {
            if (moves[i].IsValid)
            {
                m_moves.Add(moves[i]);
            }
        }

        for (int i = 0; i < m_moves.Count; ++i)
        {
            UndoController.Move move = m_moves[i];
            move.Player.OnBeginMove(move, m_moveDuration);
        }

        m_moveTime = 0f;
        m_moving = true;
        return true;
    }

    /// <summary>
    /// Plays the step in flight, and ends it once its time is up.
    /// </summary>
    private void UpdateMove()
    {
        m_moveTime += Time.deltaTime;
        float t = m_moveDuration > 0f ? Mathf.Clamp01(m_moveTime / m_moveDuration) : 1f;

        for (int i = 0; i < m_moves.Count; ++i)
        {
            UndoController.Move move = m_moves[i];
            move.Player.OnMove(move, t);
        }

        if (t < 1f)
        {
            return;
        }

        for (int i = 0; i < m_moves.Count; ++i)
        {
            UndoController.Move move = m_moves[i];
            move.Player.OnEndMove(move);
        }
        m_moving = false;

        LevelController levelController = LevelController.Instance;
        int numMovesBefore = levelController.NumMoves;

        // The count goes up before the completion check, because the game over reads it.
        levelController.IncMoves();
        UndoController.Instance.Record(m_moves.ToArray(), numMovesBefore);

        // Pulses the reset prompt if the level was already stuck before this step.
        levelController.OnPlayerMoved();
        levelController.CheckLevelComplete(false);

        m_moves.Clear();
    }

    /// <summary>
    /// SetupMove leaves the bounds and the ground to the caller. The player must end on the grid
    /// and on shown ground. A plain step, or the extra cell a pivot arm sweeps the player to, must
    /// also be free; a pushed crate or a turned arm clears the first cell itself. Other players are
    /// left to ResolvePlayers.
    /// </summary>
    private static bool CanStand(RuntimeLevel runtimeLevel, PlayerLevelObject player, UndoController.Move move)
    {
        Vector2I dest = move.PlayerDestPos;
        if (dest.x < 0 || dest.x >= GridSize || dest.y < 0 || dest.y >= GridSize)
        {
            return false;
        }

        if (!runtimeLevel.HasGround(dest) || !runtimeLevel.GetGround(dest).activeSelf)
        {
            return false;
        }

        if (move.Crate == null && (move.DrumPivot == null || move.PivotPushesPlayer))
        {
            return !runtimeLevel.HasCollision(dest, LevelObjectData.Type.None, true, true, player);
        }

        return true;
    }

    /// <summary>
    /// Settles the players against each other. A cell that a step claims (the player's end cell,
    /// the end cells of the crates it pushes, or of the arms it turns) may not hold a player that
    /// stays put, nor be claimed by an earlier player. A chord pushed by two players moves once,
    /// and a pivot turned by two players turns once. Runs until nothing changes, because a refused
    /// step leaves its player in the way.
    /// </summary>
    private static void ResolvePlayers(List<PlayerLevelObject> players, List<UndoController.Move> moves)
    {
        HashSet<CrateLevelObject[]> pushedChords = new HashSet<CrateLevelObject[]>();
        HashSet<PivotLevelObject> turnedPivots = new HashSet<PivotLevelObject>();
        for (int i = 0; i < moves.Count; ++i)
        {
            UndoController.Move move = moves[i];
            if (!move.IsValid)
            {
                continue;
            }

            if (move.Crate != null && !pushedChords.Add(move.Crate.ChordCrates))
            {
                move.Crate = null;
            }
            if (move.DrumPivot != null && !turnedPivots.Add(move.DrumPivot))
            {
                move.IsValid = false;
            }
            moves[i] = move;
        }

        bool changed = true;
        while (changed)
        {
            changed = false;
            List<Vector2I> claimed = new List<Vector2I>();
            for (int i = 0; i < moves.Count; ++i)
            {
                UndoController.Move move = moves[i];
                if (!move.IsValid)
                {
                    continue;
                }

                List<Vector2I> cells = GetClaimedCells(move);
                bool blocked = false;
                for (int c = 0; c < cells.Count && !blocked; ++c)
                {
                    blocked = claimed.Contains(cells[c]);
                    for (int j = 0; j < players.Count && !blocked; ++j)
                    {
                        blocked = j != i && !moves[j].IsValid && players[j].Position.Equals(cells[c]);
                    }
                }

                if (blocked)
                {
                    move.IsValid = false;
                    moves[i] = move;
                    changed = true;
                    break;
                }

                claimed.AddRange(cells);
            }
        }
    }

    private static List<Vector2I> GetClaimedCells(UndoController.Move move)
    {
        List<Vector2I> cells = new List<Vector2I>();
        cells.Add(move.PlayerDestPos);

        if (move.Crate != null)
        {
            CrateLevelObject[] chordCrates = move.Crate.ChordCrates;
            for (int i = 0; i < chordCrates.Length; ++i)
            {
                cells.Add(chordCrates[i].Position + move.Delta);
            }
        }
        else if (move.DrumPivot != null)
        {
            PivotLevelObject pivot = move.DrumPivot;
            PivotAttachmentLevelObject[] attachments = pivot.Attachments;
            for (int i = 0; i < attachments.Length; ++i)
            {
                Vector3 pos = move.DrumPivotDestOrientation * attachments[i].transform.localPosition + pivot.transform.position;
                cells.Add(Vector2I.FromWorld(pos));
            }
        }

        return cells;
    }

    /// <summary>
    /// Row 0 is at the top of the grid, so up is one row less.
    /// </summary>
    private static Vector2I GetDelta(Direction direction)
    {
        switch (direction)
        {
            case Direction.Left: return Vector2I.left;
            case Direction.Right: return Vector2I.right;
            case Direction.Up: return Vector2I.up;
            case Direction.Down: return Vector2I.down;
        }

        return Vector2I.zero;
    }

    /// <summary>
    /// The direction held now: a direction key, or a swipe whose finger is still down.
    /// </summary>
    private Direction GetHeldDirection()
    {
        Direction direction = KeyboardController.GetMoveDirection();
        if (direction == Direction.None)
        {
            direction = m_swipeController.LastSwipe;
        }
        return direction;
    }

    private void ResetInput()
    {
        for (int i = 0; i < m_inputControllers.Length; ++i)
        {
            m_inputControllers[i].Reset();
        }
    }

    private void OnEnableInput(object userdata)
    {
        IsInputEnabled = (bool)userdata;
    }

    /// <summary>
    /// A level scene may have turned input off; the next level starts with it on again.
    /// </summary>
    private void OnLoadLevel(object userdata)
    {
        IsInputEnabled = true;
    }
}
