/*
 * Holds two public static lists of package identifiers: 48 names in the NuGet list and a single
 * name in the Wepkg list.
 */
using Evergine.Project.Models;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.ProjectModel;
using NuGet.Versioning;

namespace Evergine.Project;

internal class EvergineCoreDependencies
{
	/// <summary>
	/// The declared size has to match the number of initializer entries exactly, or the array
	/// creation does not compile. Adding a name therefore means raising the 48 as well.
	/// </summary>
	public static string[] NuGetWhiteList = new string[48]
	{
		"Evergine.AndroidView", "Evergine.ARMobile", "Evergine.Assets", "Evergine.Bullet", "Evergine.BulletSharpPInvoke", "Evergine.CodeScenes", "Evergine.Common", "Evergine.Components", "Evergine.DirectX11", "Evergine.DirectX12",
		"Evergine.Editor.Extension", "Evergine.Forms", "Evergine.Framework", "Evergine.GTK", "Evergine.HLSLEverywhere", "Evergine.ImGui", "Evergine.iOSView", "Evergine.Mathematics", "Evergine.Metal", "Evergine.MixedReality",
		"Evergine.Networking", "Evergine.OpenAL", "Evergine.OpenGL", "Evergine.OpenGL.Common", "Evergine.OpenGLES", "Evergine.OpenVR", "Evergine.OpenXR", "Evergine.Platform", "Evergine.SDL", "Evergine.Targets",
		"Evergine.Targets.Android", "Evergine.Targets.iOS", "Evergine.Targets.Linux", "Evergine.Targets.Mac", "Evergine.Targets.Maui", "Evergine.Targets.NetCore", "Evergine.Targets.UWP", "Evergine.Targets.Web", "Evergine.Targets.Windows", "Evergine.UWPView",
		"Evergine.Vuforia", "Evergine.VuforiaSharp", "Evergine.Vulkan", "Evergine.WPF", "Evergine.Web", "Evergine.WebGL", "Evergine.WinUI", "Evergine.XAudio2"
	};

	/// <summary>
	/// A one-element array, so matching against it works like a single equality check written as a
	/// list lookup.
	/// </summary>
	public static string[] WepkgWhiteList = new string[1] { "Evergine.Core" };
}
