// working replacement: Interaction.Behaviors / Interaction.Triggers attached collections.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Attached properties holding the behaviors and triggers of an element; items are attached
    /// to the element as they are added.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }

            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
                triggers.Attach(obj);
            }

            return triggers;
        }
    }

    /// <summary>
    /// An item that a collection attaches to its owner element.
    /// </summary>
    public interface IAttachedObject
    {
        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// Collection that attaches its items to the owner element, and items added later as they come.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>
        where T : DependencyObject, IAttachedObject
    {
        private DependencyObject owner;

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnChanged;
        }

        /// <summary>
        /// Calling this for a second element just moves the owner and attaches the items again; the
        /// library's collection throws InvalidOperationException when it is already attached to
        /// another element.
        /// </summary>
        internal void Attach(DependencyObject obj)
        {
            this.owner = obj;
            foreach (var item in this)
            {
                item.Attach(obj);
            }
        }

        internal void Detach()
        {
            foreach (var item in this)
            {
                item.Detach();
            }

            this.owner = null;
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }

            // Clear raises a Reset change with no OldItems, so cleared items stay attached here;
            // the library detaches every removed item on Reset as well.
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.Detach();
                }
            }

            if (e.NewItems != null)
            {
                // A duplicate item is accepted here and passed to Attach again, while the library
                // throws InvalidOperationException when one instance is added to a collection
                // twice.
                foreach (T item in e.NewItems)
                {
                    item.Attach(this.owner);
                }
            }
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }
}
