/// <summary>
/// Pivot attachment editor tool whose only override sets AttachmentType to Beat.
/// </summary>
public class BeatLevelEditorTool : PivotAttachmentLevelEditorTool
{
    protected override LevelObjectData.Type AttachmentType
    {
        get { return LevelObjectData.Type.Beat; }
    }
}
