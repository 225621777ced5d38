/*
 * Draws the plug-in status section of the editor UI. It reads the activated plug-in from the
 * management component and shows a progress bar when that plug-in reports a percentage, or a text
 * line when it does not. A spinner is added while work runs, and a fallback line appears when
 * nothing is in progress.
 */
using Evergine.Bindings.Imgui;
using Evergine.Framework;
using Evergine.Mathematics;
using Typhoon.Features.UI;
namespace Typhoon.Features.PlugIns;

/// <summary>
/// UI for showing active plug-in state.
/// </summary>
public class PlugInStatusUIComponent : Component
{
    /// <summary>
    /// Resolved from this entity's children by name, so a management component must exist there
    /// before Show is called.
    /// </summary>
    [BindComponent(true, true, BindComponentSource.Children, EditorConstants.PlugInsComponentName)]
    private PlugInsManagementComponent plugInsManagementComponent;

    /// <summary>
    /// Shows plug-in info.
    /// </summary>
    public void Show()
    {
        if (ImguiNative.igCollapsingHeader_TreeNodeFlags("Plug-ins", ImGuiTreeNodeFlags.DefaultOpen))
        {
            var plugin = this.plugInsManagementComponent.ActivatedPlugIn;

            if (plugin is not null && plugin.Status.IsInProgress)
            {
                // A plug-in is in progress and providing a percentage, show progress bar
                if (plugin.Status.Percentage is not null)
                {
                    // Percentage is on a 0–100 scale while igProgressBar expects 0–1, so 40
                    // becomes 0.4.
                    float progress = plugin.Status.Percentage.Value / 100f;
                    var buttonSize = ImguiNative.igGetContentRegionAvail();
                    ImguiNative.igProgressBar(progress, Vector2.UnitX * (buttonSize.X * .95f), null);
                }
                else
                {
                    ImguiNative.igText("In progress...");
                }

                // Keeps the spinner on the same row as the bar or text, 10 pixels to its right.
                ImguiNative.igSameLine(0, 10);
                ImGuiUtils.Spinner(string.Empty);
            }
            else
            {
                ImguiNative.igText("No plug-in in progress.");
            }
        }
    }
}
