/*
 * Newtonsoft converter step that instantiates the LevelObjectData subclass named by a JSON
 * object's ObjectType field, falling back to the requested type when that field is absent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class LevelDataJsonConverter : JsonReadWriteConverter<LevelObjectData>
{
    protected override LevelObjectData Create(Type objectType, JObject jsonObject)
    {
        JToken typeIdToken = jsonObject["ObjectType"];
        if(typeIdToken != null)
        {
            objectType = LevelObjectData.GetTypeFromId(typeIdToken.ToObject<LevelObjectData.Type>());
        }
        return (LevelObjectData)Activator.CreateInstance(objectType);
    }
}
