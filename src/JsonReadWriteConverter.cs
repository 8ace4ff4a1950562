/*
 * Base Json.NET converter for reading T. ReadJson loads the JSON object and lets the subclass's
 * Create choose and build an instance from it, then fills that instance's members from the same
 * JSON. CanWrite is false, so the serializer writes these types normally and never calls
 * WriteJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public abstract class JsonReadWriteConverter<T> : JsonConverter
{
    protected abstract T Create(Type objectType, JObject jsonObject);

    public override bool CanWrite
    {
        get
        {
            return false;
        }
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(T).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Buffering into a JObject lets Create inspect the fields, and CreateReader then replays
        // the same data for Populate.
        JObject jsonObject = JObject.Load(reader);

        T target = Create(objectType, jsonObject);

        serializer.Populate(jsonObject.CreateReader(), target);

        return target;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
    }
}
