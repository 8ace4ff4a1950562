/*
 * Serialisable beat data. Both constructors set ObjectType to Beat, and one passes the parent id
 * to the pivot-attachment base.
 */
using Newtonsoft.Json;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class BeatLevelObjectData : PivotAttachmentLevelObjectData
{
    public BeatLevelObjectData() : base()
    {
        ObjectType = Type.Beat;
    }

    public BeatLevelObjectData(string parentId)
        : base(parentId)
    {
        ObjectType = Type.Beat;
    }
}
