/*
 * Crate level object data. Construction sets ObjectType to Crate.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class CrateLevelObjectData : LevelObjectData
{
    public CrateLevelObjectData() : base()
    {
        ObjectType = Type.Crate;
    }
}
