/*
 * Resource subtype that adds no members to the inherited LauncherResource fields.
 */
namespace Evergine.Editor.Launcher.Models
{
    public class Support : LauncherResource
    {
    }
}
