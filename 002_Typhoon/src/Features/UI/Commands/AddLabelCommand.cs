/*
 * Undoable command that appends label names to a point cloud drawable's Labels array, and on undo
 * merges each added label's index into label 0 and removes it.
 */
using System.Linq;
using Evergine.Framework;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI.Commands
{
    public class AddLabelCommand : IUndoCommand
    {
        private ProgressiveRendering.PointCloudDrawable drawable;

        private string[] newlabels;

        public AddLabelCommand(PointCloudDrawable pointCloudDrawable, string[] labels)
        {
            this.drawable = pointCloudDrawable;
            this.newlabels = labels;
        }

        public void Do()
        {
            if (drawable.Labels == null)
            {
                // With no labels yet, the given array itself becomes Labels, so the command and
                // the drawable hold the same array reference.
                drawable.Labels = newlabels;
                return;
            }
            
            var labels = drawable.Labels.ToList();
            labels.AddRange(newlabels);

            drawable.Labels = labels.ToArray();
        }

        public void Undo()
        {
            var newLabelsToUndo = drawable.Labels.ToList();

            foreach (var newLabel in newlabels)
            {
                // IndexOf finds the first match. For example, with Labels [a, b, c] and new labels
                // [c], the index is 2, so MergeLabels(2, 0, false) runs and c is dropped, leaving
                // [a, b].
                int index = newLabelsToUndo.IndexOf(newLabel);

                if (index >= 0)
                {
                    drawable.MergeLabels(index, 0, false);
                    newLabelsToUndo.RemoveAt(index);
                }
            }

            drawable.Labels = newLabelsToUndo.ToArray();
        }
    }
}
