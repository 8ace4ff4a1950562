/*
 * Serialisable arm data. Both constructors set ObjectType to Arm, and one passes the parent id to
 * the pivot-attachment base.
 */
using Newtonsoft.Json;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class ArmLevelObjectData : PivotAttachmentLevelObjectData
{
    public ArmLevelObjectData() : base()
    {
        ObjectType = Type.Arm;
    }

    public ArmLevelObjectData(string parentId)
        : base(parentId)
    {
        ObjectType = Type.Arm;
    }
}
