/*
 * Shows a centred ImGui modal with a message and two buttons, and reports the choice through
 * OnResult. The behavior stays disabled until Show stores the texts, enables it and flags a
 * pending open. While enabled, each Update redraws the modal. Either button closes the popup,
 * disables the behavior and raises OnResult: true for accept, false for cancel.
 */
using Evergine.Framework;
using Evergine.Bindings.Imgui;
using System;
using Evergine.Mathematics;

namespace Typhoon.Features.UI
{
    public class AcceptCancelBehavior : Behavior
    {
        public event EventHandler<bool> OnResult;

        private string title;

        private string message;

        private string acceptString;

        private string cancelString;

        /// <summary>
        /// Show sets this flag and the next Update clears it, so igOpenPopup_Str runs once per Show
        /// call instead of every frame.
        /// </summary>
        private bool requestOpenPopUp;

        public AcceptCancelBehavior()
        {
            this.IsEnabled = false;
        }

        public void Show(string message, string title,string acceptString, string cancelString)
        {
            this.message = message;
            // A null or empty title falls back to a label starting with "##". ImGui hides such a
            // label but still uses it as the popup id, so the modal shows no title text.
            this.title = string.IsNullOrEmpty(title) ? "##AcceptCancelPopUp" : title;
            this.acceptString = acceptString;
            this.cancelString = cancelString;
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
                ImguiNative.igOpenPopup_Str(this.title, 0);
                this.requestOpenPopUp = false;
            }

            ImGuiViewport* viewport = ImguiNative.igGetMainViewport();
            // Pivot (0.5, 0.5) places the window's centre on the viewport centre.
            // ImGuiCond.Appearing applies this position only when the popup appears, not on every
            // frame.
            ImguiNative.igSetNextWindowPos(viewport->GetCenter(), ImGuiCond.Appearing, Vector2.One / 2);

            if (ImguiNative.igBeginPopupModal(this.title, null, ImGuiWindowFlags.AlwaysAutoResize))
            {
                // Wraps the message at local x 280 so long text cannot stretch the auto-resizing
                // window indefinitely.
                ImguiNative.igPushTextWrapPos(280);
                ImguiNative.igText(this.message);
                ImguiNative.igPopTextWrapPos();

                ImguiNative.igSeparator();

                if (ImguiNative.igButton(this.acceptString, Vector2.Zero))
                {
                    ImguiNative.igCloseCurrentPopup();
                    // Disabling stops Update, so the modal is not drawn again until the next Show.
                    this.IsEnabled = false;
                    this.OnResult?.Invoke(this, true);
                }

                ImguiNative.igSameLine(0, 10);

                if (ImguiNative.igButton(this.cancelString, Vector2.Zero))
                {
                    ImguiNative.igCloseCurrentPopup();
                    this.IsEnabled = false;
                    this.OnResult?.Invoke(this, false);
                }

                // Called only inside the if, because ImGui expects igEndPopup only when
                // igBeginPopupModal returned true.
                ImguiNative.igEndPopup();
            }
        }
    }
}
