/*
 * When triggered, waits Delay milliseconds (100 by default) without blocking the UI thread, then
 * asks the target control to take keyboard focus; with no target nothing happens.
 */
using Microsoft.Xaml.Behaviors;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Actions
{
    public class FocusAction : TargetedTriggerAction<Control>
    {
        public int Delay { get; set; } = 100;

        protected override async void Invoke(object parameter)
        {
            if (this.Target == null)
            {
                return;
            }

            await Task.Delay(this.Delay);
            this.Target.Focus();
        }
    }
}
