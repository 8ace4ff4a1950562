using UnityEngine;

/// <summary>
/// The workshop list; the workshop browser has no behaviour in this build.
/// </summary>
public class WorkshopItemList : MonoBehaviour
{
}
