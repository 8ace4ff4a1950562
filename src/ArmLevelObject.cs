using UnityEngine;
using Prime31.ZestKit;

/// <summary>
/// Represents any single object inside of a level.
/// </summary>
public class ArmLevelObject : PivotAttachmentLevelObject {
}
