/*
 * Translates a requested native library name into the file name used on Android or iOS, for two
 * libraries found by substring match. Any other platform or library name returns false with a null
 * name.
 */
namespace Evergine.HLSLEverywhere
{
    using System;
    using System.Runtime.InteropServices;

    internal class DllImporterResolver : Evergine.Platform.INativeLibraryRegisterMapping
    {
        public bool TryGetLibraryNameFor(
            string libraryName,
            Evergine.Common.PlatformType platform,
            out string platformLibraryName)
        {
            // Contains matches anywhere in the name, so "ShaderConductorWrapper.dll" is handled
            // here too.
            if (libraryName.Contains("ShaderConductorWrapper"))
            {
               platformLibraryName = platform switch
               {
                   Evergine.Common.PlatformType.Android => "libShaderConductorWrapper.so",
                   Evergine.Common.PlatformType.iOS => "libShaderConductorWrapper.dylib",
                   _ => null,
               };
               // For example, Windows falls to the default arm, giving null and false.
               return platformLibraryName != null;
            }

            if (libraryName.Contains("naga_to_csharp"))
            {
                platformLibraryName = platform switch
                {
                    Evergine.Common.PlatformType.Android => "libnaga_to_csharp.so",
                    Evergine.Common.PlatformType.iOS => "libnaga_to_csharp.dylib",
                    _ => null,
                };
                return platformLibraryName != null;
            }

            // The out parameter must be assigned on every return path.
            platformLibraryName = null;
            return false;
        }
    }
}
