using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evergine.Common.Attributes;
using Evergine.Common.Serialization.YAML;
using SharpYaml.Serialization;

namespace Evergine.Common.Serialization
{
    /// <summary>
    /// YAML serializer of the engine files (project, scenes, prefabs, metadata). The root object is
    /// written with its short type tag, e.g. "!Evergine.Common.ProjectModel,Evergine.Common".
    /// </summary>
    public class SerializerYaml : ISerializer
    {
        private readonly Type type;
        private readonly SerializerSettings settings;

        private SerializerYaml(Type type)
        {
            this.type = type;
            this.settings = new SerializerSettings()
            {
                EmitShortTypeName = true,
            };

            // The engine attributes work as their YAML counterparts.
            this.settings.Attributes.AttributeRemap = attribute => attribute switch
            {
                IgnoreEvergineAttribute => new YamlIgnoreAttribute(),
                EvergineMemberAttribute member => member.Order.HasValue ? new YamlMemberAttribute(member.Order.Value) : new YamlMemberAttribute(),
                _ => attribute,
            };

            // Tags are resolved only for the registered assemblies: this one, the root type's and
            // those built on this one. The custom serializers are new instances for each
            // serializer.
            var commonAssembly = typeof(SerializerYaml).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic &&
                     (a == commonAssembly || a == type.Assembly || a.GetReferencedAssemblies().Any(r => r.Name == commonAssembly.GetName().Name))))
            {
                this.settings.RegisterAssembly(assembly);
                foreach (var serializerType in GetLoadableTypes(assembly).Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null &&
                         (typeof(CustomYamlObjectSerializer).IsAssignableFrom(t) || typeof(CustomYamlCollectionSerializer).IsAssignableFrom(t))))
                {
                    var serializer = (IYamlSerializableFactory)Activator.CreateInstance(serializerType);
                    var (handledType, isFactory) = serializer is CustomYamlObjectSerializer objectSerializer
                        ? (objectSerializer.Type, objectSerializer.IsFactory)
                        : (((CustomYamlCollectionSerializer)serializer).Type, ((CustomYamlCollectionSerializer)serializer).IsFactory);
                    if (isFactory)
                    {
                        this.settings.RegisterSerializerFactory(serializer);
                    }
                    else
                    {
                        this.settings.RegisterSerializer(handledType, (IYamlSerializable)serializer);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a serializer for objects of the given type.
        /// </summary>
        /// <typeparam name="T">The root type.</typeparam>
        /// <returns>The serializer.</returns>
        public static ISerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        /// <summary>
        /// Gets a serializer for objects of the given type.
        /// </summary>
        /// <param name="type">The root type.</param>
        /// <returns>The serializer.</returns>
        public static SerializerYaml GetSerializer(Type type)
        {
            return new SerializerYaml(type);
        }

        /// <inheritdoc />
        public void Serialize(Stream stream, object obj)
        {
            new Serializer(this.settings).Serialize(stream, obj);
        }

        /// <inheritdoc />
        public object Deserialize(Stream stream)
        {
            return this.Deserialize(stream, this.type);
        }

        /// <summary>
        /// Deserializes an object of the given type.
        /// </summary>
        /// <param name="stream">The stream of the object.</param>
        /// <param name="type">The expected type.</param>
        /// <returns>The object deserialized.</returns>
        public object Deserialize(Stream stream, Type type)
        {
            return new Serializer(this.settings).Deserialize(stream, type, null);
        }

        /// <inheritdoc />
        public T DeserializeInto<T>(Stream stream, T existingObject)
        {
            return (T)new Serializer(this.settings).Deserialize(new StreamReader(stream), typeof(T), existingObject, new InitialInstanceContextSettings { InitialInstance = existingObject });
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
