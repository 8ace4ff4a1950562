using System.Collections;
using UnityEngine;

public class NotePlayer : Singleton<NotePlayer>
{
    public IEnumerator StopPings() { yield return null; }
}
