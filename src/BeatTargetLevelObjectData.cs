/*
 * Beat target level object data. Its only constructor sets ObjectType to BeatTarget.
 */
using Newtonsoft.Json;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class BeatTargetLevelObjectData : LevelObjectData
{
    public BeatTargetLevelObjectData() : base()
    {
        ObjectType = Type.BeatTarget;
    }
}
