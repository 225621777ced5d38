/*
 * Undoable command that renames one entry of a point cloud drawable's Labels array by writing
 * either the stored new name or the stored old name at a fixed index.
 */
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI.Commands
{
    public class EditLabelCommand : IUndoCommand
    {
        private PointCloudDrawable drawable;
        private int labelIndex;
        private string newName;
        private string oldName;

        /// <summary>
        /// Takes the old name first, then the new name, then the index.
        /// </summary>
        public EditLabelCommand(PointCloudDrawable pointCloudDrawable, string oldLabel, string newLabel, int index)
        {
            this.drawable = pointCloudDrawable;
            this.labelIndex = index;
            this.newName = newLabel;
            this.oldName = oldLabel;
        }

        public void Do()
        {
            drawable.Labels[labelIndex] = newName;
        }

        public void Undo()
        {
            drawable.Labels[labelIndex] = oldName;
        }
    }
}
