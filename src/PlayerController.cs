using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns input directions into player moves.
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

    public int NumPlayers
    {
        get { return m_players.Count; }
    }

    public bool HasPlayers
    {
        get { return m_players.Count > 0; }
    }

    public bool IsInputEnabled
    {
        get;
        set;
    }

    private List<PlayerLevelObject> m_players = new List<PlayerLevelObject>();

    public void AddPlayer(PlayerLevelObject player)
    {
        m_players.Add(player);
    }

    public void ClearPlayers()
    {
        m_players.Clear();
    }

    public void OnObjectsCreated()
    {
    }

    public PlayerLevelObject GetPlayer(int index)
    {
        return m_players[index];
    }

    public void OnAnimationFinished(AnimatorStateInfo stateInfo)
    {
    }
}
