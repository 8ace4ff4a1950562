using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records player moves and plays them back in reverse.
/// </summary>
public class UndoController : Singleton<UndoController>
{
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
            Delta = dest - player.Position;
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
            Animation = null;
        }
    }

    public void OnPointerDown()
    {
    }

    public void OnPointerUp()
    {
    }

    public void OnPointerExit()
    {
    }
}
