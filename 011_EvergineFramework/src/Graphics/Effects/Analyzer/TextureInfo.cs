using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// A texture of a shader resource layout, with the engine texture it is bound to, written as
    /// "[SemanticN]" after its declaration.
    /// </summary>
    public class TextureInfo : GraphicsResourceInfo
    {
        public TextureSemantic Semantic;
        public int SemanticIndex;

        /// <summary>
        /// Engine textures a shader texture can be bound to. None (the first) means the texture is
        /// set by user code.
        /// </summary>
        public enum TextureSemantic
        {
            None,
            FrameBuffer,
            DFGLut,
            Translucency,
            GBufferNormalsPass,
            GBufferMotionVectorsPass,
            GBufferDistortionPass,
            IBLRadiance,
            IBLIrradiance,
            TemporalHistory,
            DirectionalShadowMap,
            SpotShadowMap,
            PunctualShadowMap,
        }

        /// <summary>
        /// Reads a texture declaration: its name, HLSL type, register slot and space, and the
        /// annotation naming its semantic and index ("DirectionalShadowMap1").
        /// </summary>
        public TextureInfo(string name, string type, string slot, string space, string annotation)
            : base(name, slot, space, ResourceTypes.Texture)
        {
            var m = Regex.Match(annotation ?? string.Empty, @"^\s*([A-Za-z_]\w*?)(\d*)\s*$");
            if (m.Success && Enum.TryParse(m.Groups[1].Value, out TextureSemantic semantic))
            {
                this.Semantic = semantic;
                this.SemanticIndex = string.IsNullOrEmpty(m.Groups[2].Value) ? 0 : int.Parse(m.Groups[2].Value);
            }
        }

        public TextureInfo(string name, int slot, int space, TextureSemantic semantic, int semanticIndex)
            : base(name, slot, space, ResourceTypes.Texture)
        {
            this.Semantic = semantic;
            this.SemanticIndex = semanticIndex;
        }

        public override bool Equals(GraphicsResourceInfo other) =>
            base.Equals(other) &&
            other is TextureInfo texture &&
            this.Semantic == texture.Semantic &&
            this.SemanticIndex == texture.SemanticIndex;

        public override int GetHashCode() => (base.GetHashCode() * 397) ^ (int)this.Semantic;

        /// <summary>
        /// Reads the layout that Write produces, except for the leading type int.
        /// </summary>
        public static TextureInfo Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            int slot = reader.ReadInt32();
            int space = reader.ReadInt32();
            var semantic = (TextureSemantic)reader.ReadInt32();
            int semanticIndex = reader.ReadInt32();
            return new TextureInfo(name, slot, space, semantic, semanticIndex);
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((int)this.Type);
            writer.Write(this.Name);
            writer.Write(this.Slot);
            writer.Write(this.Space);
            writer.Write((int)this.Semantic);
            writer.Write(this.SemanticIndex);
        }
    }
}
