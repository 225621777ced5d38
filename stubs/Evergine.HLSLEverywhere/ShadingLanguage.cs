// Plain stand-in: the target languages of the native shader translator, as its callers name them.
namespace Evergine.HLSLEverywhere
{
    /// <summary>
    /// Shading languages an HLSL source can be translated to.
    /// </summary>
    public enum ShadingLanguage
    {
        HLSL3,
        GLSL,
        GLSLES,
        ESSL,
        MSL_MAC,
        Metal,
    }
}
