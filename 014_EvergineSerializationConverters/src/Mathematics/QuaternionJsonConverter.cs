/*
 * Round-trips a Quaternion through Vector4, so its JSON is whatever the options produce for a
 * Vector4 holding X, Y, Z and W.
 */
using Evergine.Mathematics;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evergine.Serialization.Converters.Mathematics
{
    [AutoRegister]
    public class QuaternionJsonConverter : JsonConverter<Quaternion>
    {
        public override Quaternion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            Vector4 quat = JsonSerializer.Deserialize<Vector4>(ref reader, options);

            // W becomes the scalar part, matching Write, which stores value.W in the Vector4's W.
            return new Quaternion(quat.ToVector3(), quat.W);
        }

        public override void Write(Utf8JsonWriter writer, Quaternion value, JsonSerializerOptions options)
        {
            Vector4 quat = new(value.X, value.Y, value.Z, value.W);

            JsonSerializer.Serialize(writer, quat, options);
        }
    }
}
