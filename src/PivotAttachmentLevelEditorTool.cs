/// <summary>
/// Editor tool that attaches a beat or an arm to a neighbouring pivot.
/// </summary>
public abstract class PivotAttachmentLevelEditorTool : LevelEditorTool
{
    protected abstract LevelObjectData.Type AttachmentType { get; }
}
