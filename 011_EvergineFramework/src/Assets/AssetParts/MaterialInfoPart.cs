/*
 * Captures a material as plain data for an asset stream and reads it back. FromMaterial snapshots
 * a live Material: its effect and layer ids, each typed constant-buffer parameter, the texture and
 * sampler bound to each slot, and its directives, instancing flag and order bias. Write lays these
 * out as three Guids, three counted arrays, a space-joined directives string, a bool and an int.
 * Read consumes the same order and tolerates streams that end before the last two fields.
 */
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Assets.AssetParts
{
    public class MaterialInfoPart : AssetPart
    {
        public Guid EffectID;

        public Guid Layer;

        public MaterialParameter[] Parameters;

        public TextureLink[] Textures;

        public SamplerLink[] Samplers;

        public string[] ActiveDirectives;

        public bool AllowInstancing;

        public int OrderBias;

        public static MaterialInfoPart FromMaterial(Material material)
        {
            MaterialInfoPart materialInfoPart = new MaterialInfoPart();
            materialInfoPart.EffectID = material.Effect.Id;
            materialInfoPart.Layer = material.LayerDescription.Id;

            // Parameters
            List<MaterialParameter> parameters = new List<MaterialParameter>();

            if (material.CBuffers != null && material.CBuffers.Length > 0)
            {
                for (int i = 0; i < material.CBuffers.Length; i++)
                {
                    ConstantBuffer cbuffer = material.CBuffers[i];

                    foreach (Graphics.Effects.Analyzer.ParameterInfo param in cbuffer.CBufferInfo.Parameters)
                    {
                        // Parameters without a type are skipped, so the result can hold fewer
                        // entries than the buffers declare.
                        if (param.Type != null)
                        {
                            // The parameter type is known only at run time, so the generic
                            // GetBufferData<T> is closed over param.Type by reflection and called
                            // with the parameter's byte offset. The boxed result is then passed
                            // the same way to MaterialParameter.ReadType<T>, which builds the
                            // typed parameter.
                            var method = typeof(ConstantBuffer).GetMethod("GetBufferData").MakeGenericMethod(param.Type);
                            object value = method.Invoke(cbuffer, new object[] { param.Offset });
                            var parameter = (MaterialParameter)(typeof(MaterialParameter).GetMethod("ReadType").MakeGenericMethod(param.Type).Invoke(null, new object[] { param.Name, value }));
                            parameters.Add(parameter);
                        }
                    }
                }

                // Parameters is assigned only when the material has at least one constant buffer;
                // otherwise it stays null and Write records a count of 0.
                materialInfoPart.Parameters = parameters.ToArray();
            }

            // Textures
            if (material.TextureSlots != null && material.TextureSlots.Length > 0)
            {
                // The array keeps one entry per slot, in slot order; a slot with no texture leaves
                // a null at its index.
                TextureLink[] textures = new TextureLink[material.TextureSlots.Length];
                for (int i = 0; i < textures.Length; i++)
                {
                    var info = material.TextureSlots[i].TextureInfo;
                    var texture = material.TextureSlots[i].Texture;
                    if (texture != null)
                    {
                        textures[i] = new TextureLink(texture.Id, info.Name);
                    }
                }

                materialInfoPart.Textures = textures;
            }

            // Samplers
            if (material.SamplerSlots != null && material.SamplerSlots.Length > 0)
            {
                // Uses the same slot-aligned layout as the textures: an empty sampler slot leaves
                // a null at its index.
                SamplerLink[] samplers = new SamplerLink[material.SamplerSlots.Length];
                for (int i = 0; i < samplers.Length; i++)
                {
                    var info = material.SamplerSlots[i].SamplerInfo;
                    var sampler = material.SamplerSlots[i].Sampler;
                    if (sampler != null)
                    {
                        samplers[i] = new SamplerLink(sampler.Id, info.Name);
                    }
                }

                materialInfoPart.Samplers = samplers;
            }

            materialInfoPart.ActiveDirectives = material.ActiveDirectivesNames;
            materialInfoPart.AllowInstancing = material.AllowInstancing;
            materialInfoPart.OrderBias = material.OrderBias;

            return materialInfoPart;
        }

        public static MaterialInfoPart Read(BinaryReader reader)
        {
            MaterialInfoPart part = new MaterialInfoPart()
            {
                Id = new Guid(reader.ReadBytes(16)),
                EffectID = new Guid(reader.ReadBytes(16)),
                Layer = new Guid(reader.ReadBytes(16))
            };

            // Parameters
            int parameterCount = reader.ReadInt32();
            part.Parameters = new MaterialParameter[parameterCount];
            for (int i = 0; i < parameterCount; i++)
            {
                part.Parameters[i] = MaterialParameter.Read(reader);
            }

            // Texture slots
            int textureCount = reader.ReadInt32();
            part.Textures = new TextureLink[textureCount];
            for (int i = 0; i < textureCount; i++)
            {
                part.Textures[i] = TextureLink.Read(reader);
            }

            // Sampler slots
            int samplerCount = reader.ReadInt32();
            part.Samplers = new SamplerLink[samplerCount];
            for (int i = 0; i < samplerCount; i++)
            {
                part.Samplers[i] = SamplerLink.Read(reader);
            }

            string directivesString = reader.ReadString();
            // Directives travel as one space-separated string, so "A B" splits into ["A", "B"]. An
            // empty string becomes an empty array, so a null ActiveDirectives written by Write
            // reads back as an empty array.
            part.ActiveDirectives = string.IsNullOrEmpty(directivesString) ? new string[0] : directivesString.Split(' ');

            // In assets built from an older format maybe this part is not added.
            try
            {
                // If the stream ends here, the catch keeps the defaults false and 0. If it ends
                // after the bool, AllowInstancing keeps the value just read and only OrderBias
                // stays 0.
                part.AllowInstancing = reader.ReadBoolean();
                part.OrderBias = reader.ReadInt32();
            }
            catch (Exception)
            {
            }

            return part;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write(this.EffectID.ToByteArray());
            writer.Write(this.Layer.ToByteArray());

            // Paramters
            if (this.Parameters == null || this.Parameters.Length == 0)
            {
                // Null and empty are both written as 0, and Read turns 0 into an empty array, so a
                // null Parameters never survives a round trip.
                writer.Write(0);
            }
            else
            {
                writer.Write(this.Parameters.Length);
                foreach (MaterialParameter parameter in this.Parameters)
                {
                    parameter.Write(writer);
                }
            }

            // Texture slots
            if ((this.Textures?.Length ?? 0) == 0)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.Textures.Length);
                foreach (TextureLink texture in this.Textures)
                {
                    texture.Write(writer);
                }
            }

            if ((this.Samplers?.Length ?? 0) == 0)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.Samplers.Length);
                foreach (SamplerLink sampler in this.Samplers)
                {
                    sampler.Write(writer);
                }
            }

            // Joining with a single space mirrors Split(' ') in Read; a directive name containing
            // a space would come back as two names.
            string activeDirectives = this.ActiveDirectives != null ? string.Join(" ", this.ActiveDirectives) : string.Empty;
            writer.Write(activeDirectives);

            // These two fields come last so that Read, which wraps them in a try, can still load
            // streams that end before them.
            writer.Write(this.AllowInstancing);
            writer.Write(this.OrderBias);
        }
    }
}
