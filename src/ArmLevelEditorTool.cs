/// <summary>
/// Pivot attachment editor tool whose only override sets AttachmentType to Arm.
/// </summary>
public class ArmLevelEditorTool : PivotAttachmentLevelEditorTool
{
    protected override LevelObjectData.Type AttachmentType
    {
        get { return LevelObjectData.Type.Arm; }
    }
}
