// Plain stand-in: the native shader translator is not available here; no translation is done.
namespace Evergine.HLSLEverywhere
{
    using System.Text;
    using Evergine.Common.Graphics;

    /// <summary>
    /// Entry points of the shader translator. This stand-in hands the HLSL source back unchanged
    /// (as text, or as its UTF-8 bytes for SPIR-V) so that callers can go on.
    /// </summary>
    public static class HLSLTranslator
    {
        /// <summary>
        /// Returns the HLSL source unchanged; no translation to the target language is done.
        /// </summary>
        public static string HLSLTo(string hlslCode, ShaderStages stage, GraphicsProfile profile, string entryPoint, ShadingLanguage shadingLanguage, int version)
        {
            return hlslCode;
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the HLSL source; no SPIR-V is produced.
        /// </summary>
        public static byte[] HLSLToBinarySPIRV(string hlslCode, ShaderStages stage, GraphicsProfile profile, string entryPoint, bool debug = false)
        {
            return Encoding.UTF8.GetBytes(hlslCode);
        }
    }
}
