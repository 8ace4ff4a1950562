/*
 * Declares a MonoBehaviour with no members, so adding it gives an object no behaviour.
 */
using UnityEngine;

public class RemoveOnBuild : MonoBehaviour
{
}
