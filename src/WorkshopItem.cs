using UnityEngine;

/// <summary>
/// One entry of the workshop list; the workshop browser has no behaviour in this build.
/// </summary>
public class WorkshopItem : MonoBehaviour
{
}
