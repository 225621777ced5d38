/*
 * Hosts one plug-in's window as an entity behavior. It starts disabled, and the management
 * component's menu item enables it. Once enabled, it marks its plug-in as the activated one and
 * draws the plug-in's window every frame. The window closes itself only when the plug-in is idle.
 */
using Evergine.Bindings.Imgui;
using Evergine.Framework;
using Evergine.UI;
using Typhoon.Features.UI;
using Typhoon.PlugIns;
namespace Typhoon.Features.PlugIns;

/// <summary>
/// Behavior for plug-in's UI.
/// </summary>
internal class PlugInUIBehavior : Behavior
{
    private readonly IPlugIn plugIn;

    [BindComponent(true, true, BindComponentSource.Scene, EditorConstants.PlugInsComponentName)]
    private PlugInsManagementComponent plugInsManagementComponent;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlugInUIBehavior"/> class.
    /// </summary>
    /// <param name="plugIn">The plugin.</param>
    public PlugInUIBehavior(IPlugIn plugIn)
    {
        this.plugIn = plugIn;
        this.MenuItemName = plugIn.MenuItemName;
    }

    /// <summary>
    /// Gets the plug-in menu item name.
    /// </summary>
    public string MenuItemName { get; }

    /// <inheritdoc/>
    protected override bool OnAttached()
    {
        var result = base.OnAttached();
        // Disabling right after attach keeps Update from drawing the window until the user picks
        // the menu item.
        this.IsEnabled = false;
        return result;
    }

    /// <inheritdoc/>
    protected override void OnActivated()
    {
        base.OnActivated();
        // Lets the status UI find this plug-in's progress.
        this.plugInsManagementComponent.ActivatedPlugIn = this.plugIn;
    }

    /// <inheritdoc/>
    protected override void Update(TimeSpan gameTime)
    {
        this.DrawWindow();
    }

    private unsafe void DrawWindow()
    {
        ImGuiUtils.SetNextWindowPosCenter();

        var open = true;
        // Passing a pointer to open adds a close button, and ImGui sets open to false when it is
        // pressed.
        if (ImguiNative.igBegin(this.MenuItemName, ImGUIHelpers.Pointer(ref open), ImGuiWindowFlags.NoScrollbar))
        {
            // Closing is ignored while the plug-in reports work in progress, so the window stays
            // up until it finishes.
            if (!open && !this.plugIn.Status.IsInProgress)
            {
                this.IsEnabled = false;
            }

            this.plugIn.DrawWindow();
        }
        // Called whether or not igBegin returned true, as ImGui requires every Begin to be paired
        // with End.
        ImguiNative.igEnd();
    }
}
