/*
 * Converts glTF schema enums into engine graphics values: image mime types into file extensions,
 * sampler wrap modes into texture address modes, and primitive modes into topologies. Both
 * wrap-mode enums are cast to their raw GL integer and share one mapping.
 */
using Evergine.Common.Graphics;
using glTFLoader.Schema;

namespace Evergine.Assets.GltfModel
{
    /// <summary>
    /// Conversions from glTF schema values to engine values.
    /// </summary>
    public static class GltfSchemaExtensions
    {
        /// <summary>
        /// A missing mime type gives no extension.
        /// </summary>
        public static string ToFileExtension(this Image.MimeTypeEnum? mimeType)
        {
            // A null mime type and any value other than JPEG or PNG both fall to the default and
            // give an empty string.
            switch (mimeType)
            {
                case Image.MimeTypeEnum.image_jpeg:
                    return ".jpg";
                case Image.MimeTypeEnum.image_png:
                    return ".png";
                default:
                    return string.Empty;
            }
        }

        public static TextureAddressMode ToEvergine(this Sampler.WrapSEnum wrap)
        {
            // The enum is cast to its underlying GL integer so that the S and T overloads share
            // ToAddressMode.
            return ToAddressMode((int)wrap);
        }

        public static TextureAddressMode ToEvergine(this Sampler.WrapTEnum wrap)
        {
            return ToAddressMode((int)wrap);
        }

        /// <summary>
        /// Line loops and triangle fans have no engine topology and return false.
        /// </summary>
        public static bool ToEverginePrimitive(this MeshPrimitive.ModeEnum mode, out PrimitiveTopology topology)
        {
            switch (mode)
            {
                case MeshPrimitive.ModeEnum.POINTS:
                    topology = PrimitiveTopology.PointList;
                    return true;
                case MeshPrimitive.ModeEnum.LINES:
                    topology = PrimitiveTopology.LineList;
                    return true;
                case MeshPrimitive.ModeEnum.LINE_STRIP:
                    topology = PrimitiveTopology.LineStrip;
                    return true;
                case MeshPrimitive.ModeEnum.TRIANGLES:
                    topology = PrimitiveTopology.TriangleList;
                    return true;
                case MeshPrimitive.ModeEnum.TRIANGLE_STRIP:
                    topology = PrimitiveTopology.TriangleStrip;
                    return true;
                // An out parameter must be assigned on every path, so TriangleList is set here as
                // well; the value is only meaningful when the method returns true.
                default:
                    topology = PrimitiveTopology.TriangleList;
                    return false;
            }
        }

        /// <summary>
        /// Both wrap enums share the GL values: 33071 clamp to edge, 33648 mirrored repeat, and
        /// 10497 repeat.
        /// </summary>
        private static TextureAddressMode ToAddressMode(int glWrap)
        {
            // Any value other than the clamp and mirror codes, including the repeat code, returns
            // Wrap.
            switch (glWrap)
            {
                case 33071:
                    return TextureAddressMode.Clamp;
                case 33648:
                    return TextureAddressMode.Mirror;
                default:
                    return TextureAddressMode.Wrap;
            }
        }
    }
}
