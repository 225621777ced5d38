/*
 * Undoable command that removes a label from a point cloud drawable and queues a MergeLabelsTask.
 * On undo it puts the name back and queues the same task again after Swap(true).
 */
using System.Linq;
using Typhoon.Features.MergeLabels;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI.Commands
{
    public class MergeLabelCommand : IUndoCommand
    {
        private PointCloudDrawable drawable;
        private MergeLabelsTask mergeLabelsTask;

        private string fromLabelName;

        public MergeLabelCommand(PointCloudDrawable drawable, MergeLabelsTask originalTask)
        {
            this.drawable = drawable;
            this.mergeLabelsTask = originalTask;
        }

        public void Do()
        {
            this.mergeLabelsTask.Swap(false);

            // The name is read after Swap(false) and before the removal below, because Undo needs
            // it to restore the entry at FromLabel.
            this.fromLabelName = this.drawable.Labels[this.mergeLabelsTask.FromLabel];

            this.drawable.Labels = drawable.Labels.Where((source, index) => index != this.mergeLabelsTask.FromLabel).ToArray();

            this.drawable.EnqueueMergeLabelTask(this.mergeLabelsTask);
        }

        public void Undo()
        {
            var labels = this.drawable.Labels.ToList();
            // Reinserting at FromLabel restores the order. For example, Labels [a, b, c] with
            // FromLabel 1 become [a, c] in Do and [a, b, c] again here.
            labels.Insert(this.mergeLabelsTask.FromLabel, this.fromLabelName);
            this.drawable.Labels = labels.ToArray();

            this.mergeLabelsTask.Swap(true);
            this.drawable.EnqueueMergeLabelTask(this.mergeLabelsTask);
        }
    }
}
