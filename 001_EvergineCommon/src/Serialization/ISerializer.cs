using System.IO;

namespace Evergine.Common.Serialization
{
    /// <summary>
    /// Defines a serializer.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="stream">The stream to write the object.</param>
        /// <param name="obj">The object to serialize.</param>
        void Serialize(Stream stream, object obj);

        /// <summary>
        /// Deserializes an object.
        /// </summary>
        /// <param name="stream">The stream of the object.</param>
        /// <returns>The object deserialized.</returns>
        object Deserialize(Stream stream);

        /// <summary>
        /// Deserializes an object and sets the deserialization into an existed object.
        /// </summary>
        /// <param name="stream">The stream of the object.</param>
        /// <param name="existingObject">The existing object where the deserialization will be set.</param>
        /// <returns>The existed object with the deserialization set.</returns>
        T DeserializeInto<T>(Stream stream, T existingObject);
    }
}
