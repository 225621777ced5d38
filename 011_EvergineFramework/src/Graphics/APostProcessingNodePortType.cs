/*
 * Exposes the values of post-processing graph ports and writes and reads them in binary form. When
 * a port's owning node has a compute task, each subclass's Value reads and writes that task
 * directly: active directive names for directive ports, texture or sampler slots for loadable
 * ports. Without a task it uses locally held data instead. Write emits the type name followed by a
 * length-prefixed payload. The Read methods do not read that type name: they start at the size
 * field and take SType from the C# type instead.
 */
using Evergine.Common.Attributes;
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Framework.Graphics.Effects.Analyzer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Base for port value kinds: it holds the owning port, where the value binds on the compute
    /// task (resource type, slot, offset) and the raw payload that a Read method fills in.
    /// </summary>
    public abstract class APostProcessingNodePortType
    {
        [IgnoreEvergine]
        public PostProcessingNodePort PortOwner { get; set; }
        public GraphicsResourceInfo.ResourceTypes ResourceType { get; set; }
        public int Slot { get; set; }
        public int Offset { get; set; }
        [IgnoreEvergine]
        internal string SType { get; set; }
        [IgnoreEvergine]
        internal uint ValueSize { get; set; }
        [IgnoreEvergine]
        internal byte[] ValueByteArray { get; set; }

        /// <summary>
        /// Each override writes the type name first, then its own payload in the layout that the
        /// matching static Read expects.
        /// </summary>
        public abstract void Write(BinaryWriter writer);
    }

    public class PostProcessingNodePortDirectiveType : APostProcessingNodePortType
    {
        [IgnoreEvergine]
        private string serializedValue;

        /// <summary>
        /// Looks up the directive group on the compute task's effect whose Name equals the port's
        /// Name and returns that group's options. Returns an empty array when no compute task is
        /// reachable, and null when the effect has no group of that name.
        /// </summary>
        [IgnoreEvergine]
        public string[] Directives
        {
            get
            {
                var shader = this.PortOwner?.OwnerNode?.ComputeTask;
                if (shader == null)
                {
                    return Array.Empty<string>();
                }

                DirectivesGroup[] groups = shader.Effect.Directives;

                for (int i = 0; i < groups.Length; i++)
                {
                    // The directive port name must be similar to the directive group name.
                    if (groups[i].Name == this.PortOwner.Name)
                    {
                        return groups[i].Directives;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The port stands for one directive group, and its value is the first group option found
        /// among the task's active directive names. For example, with group {"LOW","HIGH"} and
        /// active {"FOO","HIGH"} it returns "HIGH". If no option is active, it falls back to the
        /// group's first option. Without a task it returns the locally stored value.
        /// </summary>
        public string Value
        {
            get
            {
                var shader = this.PortOwner?.OwnerNode?.ComputeTask;
                if (shader == null)
                {
                    return this.serializedValue;
                }

                if (shader.ActiveDirectivesNames != null &&
                    shader.ActiveDirectivesNames.Length > 0)
                {
                    var current = Directives ?? Array.Empty<string>();
                    for (int i = 0; i < current.Length; i++)
                    {
                        int index = Array.IndexOf(shader.ActiveDirectivesNames, current[i]);
                        if (index >= 0)
                        {
                            return shader.ActiveDirectivesNames[index];
                        }
                    }
                }

                return Directives?[0];
            }

            // With no task, the value is only stored locally. With a task, a value outside the
            // group is silently ignored. Otherwise every group option is removed from the active
            // names and the new value is appended, so one option stays active. For example,
            // {"FOO","LOW"} set to "HIGH" becomes {"FOO","HIGH"}. Except also collapses any
            // duplicate active names.
            set
            {
                var shader = this.PortOwner?.OwnerNode?.ComputeTask;
                if (shader == null)
                {
                    this.serializedValue = value;
                    return;
                }

                if (Directives?.Contains(value) == true)
                {
                    if (shader.ActiveDirectivesNames != null)
                    {
                        List<string> newDirectives = shader.ActiveDirectivesNames.Except(Directives).ToList();
                        newDirectives.Add(value);

                        shader.ActiveDirectivesNames = newDirectives.ToArray();
                    }
                    else
                    {
                        shader.ActiveDirectivesNames = new string[] { value };
                    }
                }
            }
        }

        public PostProcessingNodePortDirectiveType()
        {
        }

        /// <summary>
        /// Reads an Int32 byte count and then that many bytes into ValueByteArray; a count of zero
        /// gives an empty array. The bytes are not decoded into Value here.
        /// </summary>
        public static PostProcessingNodePortDirectiveType Read(BinaryReader reader)
        {
            var portType = new PostProcessingNodePortDirectiveType();
            portType.SType = typeof(string).GetSimpleAssemblyQualifiedName();
            portType.ValueSize = (uint)reader.ReadInt32();
            if (portType.ValueSize > 0)
            {
                portType.ValueByteArray = reader.ReadBytes((int)portType.ValueSize);
            }
            else
            {
                portType.ValueByteArray = new byte[] { };
            }

            return portType;
        }

        public override void Write(BinaryWriter writer)
        {
            string type = typeof(string).GetSimpleAssemblyQualifiedName();
            writer.Write(type);

            // A null or empty value is written as size 0 with no bytes, which matches Read's
            // zero-size branch. Otherwise the size is the UTF-8 byte count, not the character
            // count: "é" is one character but two bytes.
            if (string.IsNullOrEmpty(this.Value))
            {
                writer.Write(0);
            }
            else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(this.Value);
                int size = bytes.Length;

                writer.Write(size);
                writer.Write(bytes);
            }
        }
    }

    /// <summary>
    /// Port whose value is a loadable resource bound to a texture or sampler slot of the compute
    /// task. ValueID keeps its identity for serialization.
    /// </summary>
    public class PostProcessingNodePortLoadableType<T> : APostProcessingNodePortType where T : ILoadable
    {
        public Guid ValueID { get; set; }

        [IgnoreEvergine]
        public T Value
        {
            // Reads live from the task's slot array at Slot, choosing the array by ResourceType.
            // It returns default when there is no task or the resource type is neither texture nor
            // sampler.
            get
            {
                var shader = this.PortOwner?.OwnerNode?.ComputeTask;
                if (shader == null)
                {
                    return default;
                }

                switch (ResourceType)
                {
                    case GraphicsResourceInfo.ResourceTypes.Texture:
                        return (T)(ILoadable)shader.TextureSlots[Slot].Texture;
                    case GraphicsResourceInfo.ResourceTypes.Sampler:
                        return (T)(ILoadable)shader.SamplerSlots[Slot].Sampler;

                    default:
                        return default;
                }
            }
            // Records the asset Id first, so ValueID follows each non-null assignment. A null
            // value leaves ValueID as it was but still passes null to the task. The as-cast turns
            // a value of the wrong type into null before binding.
            set
            {
                var shader = this.PortOwner?.OwnerNode?.ComputeTask;
                if (value != null)
                {
                    this.ValueID = value.Id;
                }

                switch (ResourceType)
                {
                    case GraphicsResourceInfo.ResourceTypes.Texture:
                        shader.SetTexture(value as Texture, Slot);
                        break;

                    case GraphicsResourceInfo.ResourceTypes.Sampler:
                        shader.SetSampler(value as SamplerState, Slot);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ResourceType is inferred from T; any other T keeps the enum's default value.
        /// </summary>
        public PostProcessingNodePortLoadableType()
        {
            if (typeof(T) == typeof(Texture))
            {
                this.ResourceType = GraphicsResourceInfo.ResourceTypes.Texture;
            }
            else if (typeof(T) == typeof(SamplerState))
            {
                this.ResourceType = GraphicsResourceInfo.ResourceTypes.Sampler;
            }
        }

        /// <summary>
        /// Payload layout is Int32 size, size bytes of Guid, Int32 resource type, Int32 slot, Int32
        /// offset. new Guid(byte[]) throws ArgumentException unless exactly 16 bytes were read.
        /// </summary>
        public static PostProcessingNodePortLoadableType<T> Read(BinaryReader reader)
        {
            var portType = new PostProcessingNodePortLoadableType<T>();
            portType.SType = typeof(T).GetSimpleAssemblyQualifiedName();
            portType.ValueSize = (uint)reader.ReadInt32();
            portType.ValueByteArray = reader.ReadBytes((int)portType.ValueSize);
            portType.ValueID = new Guid(portType.ValueByteArray);
            portType.ResourceType = (GraphicsResourceInfo.ResourceTypes)reader.ReadInt32();
            portType.Slot = reader.ReadInt32();
            portType.Offset = reader.ReadInt32();

            return portType;
        }

        /// <summary>
        /// The size field is sizeof(Guid), which is 16; taking sizeof of a struct like Guid needs
        /// the unsafe context. The fields after the type name appear in the same order Read
        /// consumes them.
        /// </summary>
        public unsafe override void Write(BinaryWriter writer)
        {
            _ = this.Value;
            string type = typeof(T).GetSimpleAssemblyQualifiedName();
            writer.Write(type);
            writer.Write(sizeof(Guid));
            writer.Write(this.ValueID.ToByteArray());
            writer.Write((int)this.ResourceType);
            writer.Write(this.Slot);
            writer.Write(this.Offset);
        }
    }
}
