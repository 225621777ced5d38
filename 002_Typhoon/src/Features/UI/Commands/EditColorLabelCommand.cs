/*
 * Undoable command that switches one entry of a point cloud drawable's LabelsColor between a new
 * colour and the previous one.
 */
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI.Commands
{
    public class EditColorLabelCommand : IUndoCommand
    {
        private PointCloudDrawable drawable;

        private int index;
        
        private Vector4 oldColor;
        private Vector4 newColor;
        string popupLabel = string.Empty;

        /// <summary>
        /// The new colour comes before the old one here, unlike EditLabelCommand, whose constructor
        /// takes the old name first.
        /// </summary>
        public EditColorLabelCommand(PointCloudDrawable pointCloudDrawable, int labelIndex, Vector4 newColor, Vector4 oldColor, string popupLabel)
        {
            this.drawable = pointCloudDrawable;
            this.index = labelIndex;
            this.popupLabel = popupLabel;
            this.newColor = newColor;
            this.oldColor = oldColor;
        }

        public void Do()
        {
            // Writes in place at the stored index, so that index must still be valid whenever Do
            // or Undo runs.
            drawable.LabelsColor[index] = newColor;
        }

        public void Undo()
        {
            drawable.LabelsColor[index] = oldColor;
        }
    }
}
