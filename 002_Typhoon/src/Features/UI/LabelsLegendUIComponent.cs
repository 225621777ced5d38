/*
 * Draws an ImGui legend for a point cloud's labels, where each row has a visibility checkbox, a
 * color swatch and a control that depends on the current mode. `Show` is called each time the
 * legend is drawn: it stores the drawable, then draws the toolbar, the optional maximum-count
 * input and the grouped label rows, in that order. `currentState` picks the row control: a button
 * that selects the label's points through the selection system, a rename field in Edit mode, or
 * drag-and-drop merging in Merge mode. Color and label edits become undo commands only when the
 * edit ends, by comparing against values captured when it began, which are kept in per-label
 * dictionaries between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evergine.Bindings.Imgui;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.PointSelection;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI.Commands;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI
{
    public class LabelsLegendUIComponent : Component
    {
        /// <summary>
        /// Serves as the initial number of visible labels and as the label count below which the
        /// maximum-count input is hidden.
        /// </summary>
        private const int INITIALMAXLABELSTOSHOW = 100;
        private PointCloudDrawable? pointCloudDrawable;

        [BindComponent(true, true, BindComponentSource.Scene, "Selector", true)]
        private SelectionSystem selectionSystem;

        [BindService]
        private UndoService undoService;

        private int maxLabelsToShow;
        private LabelsUIState currentState;
        private bool canFinish = true;
        /// <summary>
        /// One 200-byte text buffer is shared by every rename field and refilled before each one is
        /// drawn.
        /// </summary>
        private byte[] labelAsBytes = new byte[200];
        private SelectRange selectRange = new SelectRange();
        /// <summary>
        /// Records whether each label's color picker was open on the previous pass, so that opening
        /// and closing can be detected.
        /// </summary>
        private Dictionary<int, bool> popupStates = new();
        /// <summary>
        /// Holds each label's color as it was when its picker opened.
        /// </summary>
        private Dictionary<int, Vector4> previousColors = new();
        /// <summary>
        /// Holds a label's text from before the current rename; the entry is removed on commit or
        /// Escape, so the next edit records a fresh original.
        /// </summary>
        private Dictionary<int, string> editOriginalLabels = new();

        public LabelsLegendUIComponent() : base()
        {
            maxLabelsToShow = INITIALMAXLABELSTOSHOW;
        }

        /// <summary>
        /// The toolbar reads `canFinish` before `ShowLabelsCheckBoxes` recomputes it, so the Finish
        /// button reflects empty labels found on the previous pass.
        /// </summary>
        public void Show(PointCloudDrawable pointCloudToShow)
        {
            pointCloudDrawable = pointCloudToShow;

            ShowRenderLabelsCheckBox();
            ShowMaxLabelInput();
            ShowLabelsCheckBoxes();
        }

        private unsafe void LabelComponent(int labelIndex)
        {
            var isVisible = pointCloudDrawable.LabelsVisibility[labelIndex] != 0;
            if (ImGuiUtils.Checkbox($"##{pointCloudDrawable.Labels[labelIndex]}", ref isVisible))
            {
                pointCloudDrawable.LabelsVisibility[labelIndex] = (uint)(isVisible ? 1 : 0);
            }

            ImGuiUtils.SameLine();

            var pickerName = $"##{pointCloudDrawable.Labels[labelIndex]}";

            // This is queried before the color editor draws, and it is compared with `popupStates`
            // to find the frame where the picker opens or closes.
            var currentPickerOpen = ImguiNative.igIsPopupOpen_Str($"{pickerName}_picker", ImGuiPopupFlags.AnyPopupId);
            bool wasPickerOpen;
            popupStates.TryGetValue(labelIndex, out wasPickerOpen);
            Vector4 previousColor;
            previousColors.TryGetValue(labelIndex, out previousColor);

            if (!wasPickerOpen && currentPickerOpen)
            {
                // Picker has just been shown, so record initial color to compare to when the color editor is no longer current
                previousColors[labelIndex] = pointCloudDrawable.LabelsColor[labelIndex];
            }

            ImGuiUtils.ColorEdit4(pickerName, ref pointCloudDrawable.LabelsColor[labelIndex], ImGuiColorEditFlags.NoInputs);

            // On the closing transition, a single undo command covers the whole picker session,
            // rather than one command per intermediate color.
            if (wasPickerOpen && !currentPickerOpen)
            {
                // Picker has been shown and is not current, by comparing previous to the most recent value
                // we can determine if anything changed
                var currentColor = pointCloudDrawable.LabelsColor[labelIndex];

                if (currentColor != previousColor)
                {
                    undoService.Do(new EditColorLabelCommand(pointCloudDrawable, labelIndex, currentColor, previousColor, pickerName));
                }
            }

            popupStates[labelIndex] = currentPickerOpen;

            ImguiNative.igSameLine(0, -1);

            // Label 0 is never renamed. When labels are first added it holds "unlabelled", and it
            // also cannot be dragged as a merge source.
            if (currentState == LabelsUIState.Edit && labelIndex > 0)
            {
                if (!editOriginalLabels.ContainsKey(labelIndex))
                {
                    // we only need to save the label, as the colours are catered for with their own controls
                    editOriginalLabels[labelIndex] = pointCloudDrawable.Labels[labelIndex];
                }

                // Clearing the buffer stops bytes from a longer label, drawn earlier, from leaking
                // into this one.
                for (int i = 0; i < 200; i++) labelAsBytes[i] = 0;
                Encoding.ASCII.GetBytes(pointCloudDrawable.Labels[labelIndex], 0, pointCloudDrawable.Labels[labelIndex].Length, labelAsBytes, 0);

                fixed (byte* p_label = labelAsBytes)
                {
                    var isLabelEmpty = pointCloudDrawable.Labels[labelIndex].Length == 0;
                    if (isLabelEmpty)
                    {
                        // An empty label gets a red frame and blocks Finish; each push here is
                        // matched by the pop after the input field.
                        ImguiNative.igPushStyleColor_Vec4(ImGuiCol.FrameBg, new Vector4(.7f, .2f, .2f, 1.0f));
                        canFinish = false;
                    }

                    var flags = ImGuiInputTextFlags.EnterReturnsTrue | ImGuiInputTextFlags.AutoSelectAll | ImGuiInputTextFlags.CharsNoBlank;
                    // A commit is either Enter, because of `EnterReturnsTrue`, or the field losing
                    // focus after an edit; `CharsNoBlank` rejects spaces and tabs.
                    var wasChanged = ImguiNative.igInputText("##label" + labelIndex.ToString(), p_label, 200, flags, null, null) || ImguiNative.igIsItemDeactivatedAfterEdit();

                    if (isLabelEmpty)
                    {
                        ImguiNative.igPopStyleColor(1);
                    }

                    if (ImguiNative.igIsKeyPressed_Bool(ImGuiKey.Escape, false))
                    {
                        pointCloudDrawable.Labels[labelIndex] = editOriginalLabels[labelIndex];
                        editOriginalLabels.Remove(labelIndex);
                    }
                    else if (wasChanged)
                    {
                        // Trimming removes the zero padding, so "Tree" followed by 196 zero bytes
                        // becomes "Tree".
                        var newLabel = Encoding.ASCII.GetString(labelAsBytes).Trim('\0');
                        var previousLabel = editOriginalLabels[labelIndex];

                        // Only a real, case-sensitive change creates an undo command; the saved
                        // original is dropped either way.
                        if (!newLabel.Equals(previousLabel, StringComparison.Ordinal))
                        {
                            undoService.Do(new EditLabelCommand(pointCloudDrawable, previousLabel, newLabel, labelIndex));
                        }

                        editOriginalLabels.Remove(labelIndex);
                    }
                }

                return;
            }
            else if (currentState == LabelsUIState.Merge)
            {
                // In Merge mode, the button serves only as a drag handle and drop target, and its
                // click is ignored.
                ImguiNative.igButton(pointCloudDrawable.Labels[labelIndex], new Vector2(128, 24));

                if (labelIndex > 0)
                {
                    var groupDragFlags = ImGuiDragDropFlags.None;

                    if (ImguiNative.igBeginDragDropSource(groupDragFlags))
                    {
                        unsafe
                        {
                            var index = labelIndex;
                            // The payload holds the source label's index as an `int`, and ImGui
                            // copies it, so the address of a local is enough.
                            ImguiNative.igSetDragDropPayload("Label", &index, sizeof(int), ImGuiCond.None);
                            ImguiNative.igText($"Merging {pointCloudDrawable.Labels[labelIndex]} to...");
                            ImguiNative.igEndDragDropSource();
                        }
                    }
                }

                if (ImguiNative.igBeginDragDropTarget())
                {
                    var dragDropFlags = ImGuiDragDropFlags.None;
                    var payload = ImguiNative.igAcceptDragDropPayload("Label", dragDropFlags);
                    if (payload != null)
                    {
                        unsafe
                        {
                            // Dropping a label merges the dragged source label into this row's
                            // label, and the drawable records an undo command for it.
                            var sourceIndex = *(int*)payload->Data;
                            pointCloudDrawable.MergeLabels(sourceIndex, labelIndex, generateUndoCommand: true);
                        }
                    }
                    ImguiNative.igEndDragDropTarget();
                }
            }
            else
            {
                if (ImguiNative.igButton(pointCloudDrawable.Labels[labelIndex], new Vector2(128, 24)))
                {
                    // The selection covers the drawable's whole point span; for example, an offset
                    // of 1000 with 500 points gives indices 1000 to 1500, filtered by `LabelId`.
                    selectRange.StartIndex = pointCloudDrawable.BufferOffset;
                    selectRange.EndIndex = pointCloudDrawable.NumPoints + pointCloudDrawable.BufferOffset;
                    selectRange.LabelId = labelIndex;
                    selectionSystem.SelectLabel(selectRange);
                }
            }
        }

        /// <summary>
        /// The header's own text is hidden and `AllowOverlap` is set, so the checkbox and text
        /// drawn on the same line can still take input. Pushing the label as an ID keeps the fixed
        /// "##" child IDs distinct between groups. Returns whether the header is expanded.
        /// </summary>
        private bool CollapsingHeaderWithCheckbox(string label, ref bool isVisible, ImGuiTreeNodeFlags flags, Action<bool> onCheckAction)
        {
            ImguiNative.igPushID_Str(label);
            var result = ImguiNative.igCollapsingHeader_TreeNodeFlags("##CollapsingHeader", flags | ImGuiTreeNodeFlags.AllowOverlap);
            ImguiNative.igSameLine(0, -1);

            if (ImGuiUtils.Checkbox("##Checkbox", ref isVisible))
            {
                onCheckAction(isVisible);
            }

            ImguiNative.igSameLine(0, -1);
            ImguiNative.igText(label);
            ImguiNative.igPopID();

            return result;
        }

        /// <summary>
        /// Gives the text before the last underscore, so "New label_3" becomes "New label". A
        /// string with no underscore, or one starting with its only underscore such as "_x", is
        /// returned whole.
        /// </summary>
        private string GetStringAsHeader(string text)
        {
            var lastIndex = text.LastIndexOf("_");
            if (lastIndex > 0)
            {
                return text.Substring(0, lastIndex);
            }
            else
            {
                return text;
            }
        }

        private void ShowLabelsCheckBoxes()
        {
            var numLabelsToShow = pointCloudDrawable.Labels.Length > maxLabelsToShow ? maxLabelsToShow : pointCloudDrawable.Labels.Length;
            var i = 0;
            canFinish = true;
            while (i < numLabelsToShow)
            {
                var header = GetStringAsHeader(pointCloudDrawable.Labels[i]);

                var startIndex = i;
                var endIndex = i;
                var isGroupVisible = false;

                // Only adjacent labels with the same header form a group, so one prefix separated
                // by other labels produces two headers. The group counts as visible if any member
                // is visible.
                while (endIndex < numLabelsToShow && header == GetStringAsHeader(pointCloudDrawable.Labels[endIndex]))
                {
                    isGroupVisible |= pointCloudDrawable.LabelsVisibility[i] != 0;
                    endIndex++;
                    i++;
                }

                // Captures this group's bounds, so the header checkbox toggles exactly these
                // labels.
                Action<bool> SetVisibilityOfGroup = (bool value) =>
                {
                    for (int j = startIndex; j < endIndex; j++)
                    {
                        pointCloudDrawable.LabelsVisibility[j] = (uint)(value ? 1 : 0);
                    }
                };

                // `i` now points past the group, which separates headers that share the same text.
                ImguiNative.igPushID_Int(i);
                if (CollapsingHeaderWithCheckbox(header, ref isGroupVisible, ImGuiTreeNodeFlags.DefaultOpen, SetVisibilityOfGroup))
                {
                    for (int j = startIndex; j < endIndex; j++)
                    {
                        LabelComponent(j);
                        // A merge inside `LabelComponent` can shrink `Labels`, so the loop bounds
                        // are clamped to the new length.
                        endIndex = Math.Min(endIndex, pointCloudDrawable.Labels.Length);
                    }
                }

                numLabelsToShow = Math.Min(numLabelsToShow, pointCloudDrawable.Labels.Length);
                ImguiNative.igPopID();
            }

            // Labels beyond the shown count share one checkbox, whose state is read from the first
            // hidden label. For example, 250 labels with a maximum of 100 shows "Other labels
            // (150)", and more than 1000 hidden labels shows ">1000".
            if (numLabelsToShow < pointCloudDrawable.Labels.Length)
            {
                var possiblyTooManyLabelsCount = 1000;
                var othersIsVisible = pointCloudDrawable.LabelsVisibility[i] != 0;
                var otherLabelsCount = pointCloudDrawable.Labels.Length - numLabelsToShow;
                if (ImGuiUtils.Checkbox((otherLabelsCount > possiblyTooManyLabelsCount) ? $"Other labels (>{possiblyTooManyLabelsCount})" : $"Other labels ({otherLabelsCount})", ref othersIsVisible))
                {
                    for (; i < pointCloudDrawable.Labels.Length; i++)
                    {
                        pointCloudDrawable.LabelsVisibility[i] = (uint)(othersIsVisible ? 1 : 0);
                    }
                }
            }
        }

        private void ShowRenderLabelsCheckBox()
        {
            var renderLabels = pointCloudDrawable.CurrentColorMode == ColorMode.Label;

            // Only enable render-with-labels-only when there are actual labels to render with
            if (pointCloudDrawable.Labels.Length != 0)
            {
                ImGuiUtils.Checkbox("Render labels", ref renderLabels);

                // The color mode is written back every pass, so unticking the box returns the
                // drawable to per-point colors.
                pointCloudDrawable.CurrentColorMode = renderLabels ? ColorMode.Label : ColorMode.Point;
            }

            if (ImguiNative.igButton("Add label", new Vector2(64, 24)))
            {
                if (pointCloudDrawable.Labels.Length == 0)
                {
                    // The first addition also creates "unlabelled" at index 0, which the rows
                    // treat as fixed.
                    undoService.Do(new AddLabelCommand(pointCloudDrawable, ["unlabelled", "New label_0"]));
                }
                else
                {
                    var allLabels = pointCloudDrawable.Labels.ToList();
                    ushort count = 0;

                    // Finds the smallest unused suffix; if "New label_0" and "New label_1" already
                    // exist, `count` ends at 2.
                    while (allLabels.Contains($"New label_{count}"))
                    {
                        count++;
                    }

                    undoService.Do(new AddLabelCommand(pointCloudDrawable, [$"New label_{count}"]));
                }
            }

            if (pointCloudDrawable.Labels.Length != 0)
            {
                ImguiNative.igSameLine(0, -1);
                // Disabled while any label was empty on the previous pass, so Edit mode cannot be
                // left with a blank name.
                ImguiNative.igBeginDisabled(!canFinish);
                if (ImguiNative.igButton(currentState == LabelsUIState.Edit ? "Finish" : "Edit", new Vector2(48, 24)))
                {
                    currentState = currentState == LabelsUIState.Edit ? LabelsUIState.Show : LabelsUIState.Edit;
                }
                ImguiNative.igEndDisabled();

                ImguiNative.igSameLine(0, -1);
                if (ImguiNative.igButton(currentState == LabelsUIState.Merge ? "Finish" : "Merge", new Vector2(48, 24)))
                {
                    // Pressing Merge while in Edit mode switches straight to Merge, skipping Show.
                    currentState = currentState == LabelsUIState.Merge ? LabelsUIState.Show : LabelsUIState.Merge;
                }

                ImguiNative.igSeparator();
            }
        }

        private void ShowMaxLabelInput()
        {
            if (pointCloudDrawable.Labels.Length < INITIALMAXLABELSTOSHOW)
            {
                return;
            }

            ImGuiUtils.InputInt("Max. labels", ref maxLabelsToShow, 5, 25);

            // Negative input is clamped to 0, which puts every label under the "Other labels"
            // checkbox.
            if (maxLabelsToShow < 0)
            {
                maxLabelsToShow = 0;
            }

            ImguiNative.igSeparator();
        }
    }
}
