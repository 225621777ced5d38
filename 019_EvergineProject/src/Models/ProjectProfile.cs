/*
 * Profile settings kept as strings, with conversions to and from Evergine.Common.ProjectProfile,
 * whose platform, backend and compression formats are enums. MapFrom stores enum names with
 * ToString and MapTo reads them back with Enum.Parse, so the strings must hold exact member names.
 * GroupName and SolutionFilePath are skipped by YAML and carried by neither mapping nor CreateNew.
 */
using System;
using SharpYaml.Serialization;

namespace Evergine.Project.Models
{
    public class ProjectProfile
    {
        public string Name { get; set; }

        [YamlIgnore]
        public string GroupName { get; set; }

        public string Platform { get; set; }

        public string LauncherType { get; set; }

        public string GraphicsBackend { get; set; }

        public string AdditionalEffectTechniqueCombinations { get; set; }

        public bool CompileEffects { get; set; }

        public string AlphaCompressionFormat { get; set; }

        public string NonAlphaCompressionFormat { get; set; }

        /// <summary>
        /// Solution file path to the project that will be launch with this profile.
        /// </summary>
        [YamlIgnore]
        public string SolutionFilePath { get; set; }

        /// <summary>
        /// Copies every serialized setting except the name, which is replaced; GroupName and
        /// SolutionFilePath stay null.
        /// </summary>
        public ProjectProfile CreateNew(string name)
        {
            return new ProjectProfile
            {
                AlphaCompressionFormat = this.AlphaCompressionFormat,
                LauncherType = this.LauncherType,
                Platform = this.Platform,
                NonAlphaCompressionFormat = this.NonAlphaCompressionFormat,
                GraphicsBackend = this.GraphicsBackend,
                CompileEffects = this.CompileEffects,
                AdditionalEffectTechniqueCombinations = this.AdditionalEffectTechniqueCombinations,
                Name = name,
            };
        }

        /// <summary>
        /// Enum values become their names, for example a backend value named Vulkan becomes
        /// "Vulkan", which MapTo parses back.
        /// </summary>
        public static ProjectProfile MapFrom(Evergine.Common.ProjectProfile profile)
        {
            return new ProjectProfile
            {
                Name = profile.Name,
                AdditionalEffectTechniqueCombinations = profile.AdditionalEffectTechniqueCombinations,
                AlphaCompressionFormat = profile.AlphaCompressionFormat.ToString(),
                CompileEffects = profile.CompileEffects,
                GraphicsBackend = profile.GraphicsBackend.ToString(),
                LauncherType = profile.LauncherType,
                NonAlphaCompressionFormat = profile.NonAlphaCompressionFormat.ToString(),
                Platform = profile.Platform.ToString(),
            };
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on a null string or an unknown name, so an
        /// edited or empty format string stops the whole conversion.
        /// </summary>
        public static Evergine.Common.ProjectProfile MapTo(ProjectProfile profile)
        {
            return new Evergine.Common.ProjectProfile
            {
                Name = profile.Name,
                AdditionalEffectTechniqueCombinations = profile.AdditionalEffectTechniqueCombinations,
                AlphaCompressionFormat = (Evergine.Common.Graphics.PixelFormat)Enum.Parse(typeof(Evergine.Common.Graphics.PixelFormat), profile.AlphaCompressionFormat),
                CompileEffects = profile.CompileEffects,
                GraphicsBackend = (Evergine.Common.Graphics.GraphicsBackend)Enum.Parse(typeof(Evergine.Common.Graphics.GraphicsBackend), profile.GraphicsBackend),
                LauncherType = profile.LauncherType,
                NonAlphaCompressionFormat = (Evergine.Common.Graphics.PixelFormat)Enum.Parse(typeof(Evergine.Common.Graphics.PixelFormat), profile.NonAlphaCompressionFormat),
                Platform = (Evergine.Common.PlatformType)Enum.Parse(typeof(Evergine.Common.PlatformType), profile.Platform),
            };
        }
    }
}
