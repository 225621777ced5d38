/*
 * Serializes an effect's description: the graphics backend its shaders target, whether it is
 * exported as source or compiled, and a file count. For compiled effects it also carries the
 * directive groups, the precompiled passes and the resource layout. Read and Write walk the fields
 * in the same order: Guid, backend, export type, file count, then the three compiled-only
 * sections, each an int count followed by its entries. The element types read and write their own
 * bytes, while this class frames them with counts and, for layouts, a type tag.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Graphics.Effects.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class EffectInfoPart : AssetPart
    {
        /// <summary>
        /// Stored as an int; Read casts it back directly to the enum.
        /// </summary>
        public GraphicsBackend ShaderLanguage;
        public EffectExportTypes EffectType;
        public DirectivesGroup[] DirectivesGroups;
        public int FileCount;
        public List<PrecompiledPass> PrecompiledPasses;
        public GraphicsResourceInfo[] PrecompiledResourceLayoutInfo;

        public static EffectInfoPart Read(BinaryReader reader)
        {
            // Read Properties
            var info = new EffectInfoPart();
            info.Id = new Guid(reader.ReadBytes(16));
            info.ShaderLanguage = (GraphicsBackend)reader.ReadInt32();
            info.EffectType = (EffectExportTypes)reader.ReadInt32();
            info.FileCount = reader.ReadInt32();

            // Only compiled effects carry the three sections below, so after reading a source
            // effect DirectivesGroups, PrecompiledPasses and PrecompiledResourceLayoutInfo stay
            // null.
            if (info.EffectType == EffectExportTypes.Compiled)
            {
                // Directives Groups
                int directivesCount = reader.ReadInt32();
                info.DirectivesGroups = new DirectivesGroup[directivesCount];

                for (int i = 0; i < directivesCount; i++)
                {
                    info.DirectivesGroups[i] = DirectivesGroup.Read(reader);
                }

                // PrecompiledPasses
                int passCount = reader.ReadInt32();
                info.PrecompiledPasses = new List<PrecompiledPass>(passCount);
                for (int i = 0; i < passCount; i++)
                {
                    info.PrecompiledPasses.Add(PrecompiledPass.Read(reader));
                }

                // Resource layout
                int resourceLayoutCount = reader.ReadInt32();
                info.PrecompiledResourceLayoutInfo = new GraphicsResourceInfo[resourceLayoutCount];
                for (int i = 0; i < resourceLayoutCount; i++)
                {
                    // Each layout entry starts with an int tag that picks which concrete info type
                    // parses the bytes after it; a tag outside the five handled kinds aborts the
                    // whole read with an exception.
                    var resourceType = (GraphicsResourceInfo.ResourceTypes)reader.ReadInt32();
                    GraphicsResourceInfo resourceLayout;
                    switch (resourceType)
                    {
                        case GraphicsResourceInfo.ResourceTypes.ConstantBuffer:
                            resourceLayout = ConstantBufferInfo.Read(reader);
                            break;
                        case GraphicsResourceInfo.ResourceTypes.Texture:
                            resourceLayout = TextureInfo.Read(reader);
                            break;
                        case GraphicsResourceInfo.ResourceTypes.Sampler:
                            resourceLayout = SamplerInfo.Read(reader);
                            break;
                        case GraphicsResourceInfo.ResourceTypes.StructuredBuffer:
                            resourceLayout = StructuredBufferInfo.Read(reader);
                            break;
                        case GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer:
                            resourceLayout = UnorderedAccessBufferInfo.Read(reader);
                            break;
                        default:
                            throw new Exception("Shader resource type no supported");
                    }

                    info.PrecompiledResourceLayoutInfo[i] = resourceLayout;
                }
            }

            return info;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write((int)this.ShaderLanguage);
            writer.Write((int)this.EffectType);
            writer.Write(this.FileCount);

            // A null section is written as a zero count, so after a round trip it comes back as an
            // empty array or list rather than null.
            if (this.EffectType == EffectExportTypes.Compiled)
            {
                // Directive Groups
                if (this.DirectivesGroups == null)
                {
                    writer.Write(0);
                }
                else
                {
                    writer.Write(this.DirectivesGroups.Length);
                    for (int i = 0; i < this.DirectivesGroups.Length; i++)
                    {
                        DirectivesGroup directiveGroup = this.DirectivesGroups[i];
                        directiveGroup.Write(writer);
                    }
                }

                // Precompiled Passes
                if (this.PrecompiledPasses == null)
                {
                    writer.Write(0);
                }
                else
                {
                    writer.Write(this.PrecompiledPasses.Count);
                    foreach (PrecompiledPass pass in this.PrecompiledPasses)
                    {
                        pass.Write(writer);
                    }
                }

                // Write layout
                if (this.PrecompiledResourceLayoutInfo == null)
                {
                    writer.Write(0);
                }
                else
                {
                    // No tag is written here, so for Read to dispatch correctly, the bytes each
                    // layout writes must begin with the resource-type int that Read consumes
                    // first.
                    writer.Write(this.PrecompiledResourceLayoutInfo.Length);
                    foreach (GraphicsResourceInfo layout in this.PrecompiledResourceLayoutInfo)
                    {
                        layout.Write(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Stored as its int value: Source is 0 and Compiled is 1.
        /// </summary>
        public enum EffectExportTypes
        {
            Source,
            Compiled
        }
    }
}
