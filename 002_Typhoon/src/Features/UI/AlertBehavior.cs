/*
 * Shows a centred ImGui modal with a message and a single OK button, following the same open-once
 * flow as AcceptCancelBehavior but with no result event. Show stores the texts, enables the
 * behavior and requests one open. Update then redraws the modal until OK closes it and disables
 * the behavior again.
 */
using System;
using Evergine.Framework;
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;

namespace Typhoon.Features.UI
{
    public class AlertBehavior : Behavior
    {
        private string title;

        private string message;

        private bool requestOpenPopUp;

        public AlertBehavior()
        {
            this.IsEnabled = false;
        }

        public void Show(string message, string title)
        {
            this.message = message;
            // Only null is replaced here. The "##" label gives the modal an id with no visible
            // title.
            this.title = title == null ? "##DialogTitle" : title;
            this.IsEnabled = true;
            this.requestOpenPopUp = true;
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.ShowModalPopUp();
        }

        private unsafe void ShowModalPopUp()
        {
            if (this.requestOpenPopUp)
            {
                // Cleared right after opening so the popup is opened once per Show, not on every
                // frame.
                ImguiNative.igOpenPopup_Str(this.title, 0);
                this.requestOpenPopUp = false;
            }

            ImGuiViewport* viewport = ImguiNative.igGetMainViewport();
            ImguiNative.igSetNextWindowPos(viewport->GetCenter(), ImGuiCond.Appearing, Vector2.One / 2);

            if (ImguiNative.igBeginPopupModal(this.title, null, ImGuiWindowFlags.AlwaysAutoResize))
            {
                ImguiNative.igText(this.message);

                if (ImguiNative.igButton("OK", Vector2.Zero))
                {
                    ImguiNative.igCloseCurrentPopup();
                    // No event is raised, so callers of Show are not told when the alert is
                    // dismissed.
                    this.IsEnabled = false;
                }

                ImguiNative.igEndPopup();
            }
        }
    }
}
