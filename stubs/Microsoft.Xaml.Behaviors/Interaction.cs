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

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject owner;

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnChanged;
        }

        internal void Attach(DependencyObject obj)
        {
            this.owner = obj;
            foreach (var item in this)
            {
                item.Attach(obj);
            }
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (Behavior item in e.OldItems)
                {
                    item.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (Behavior item in e.NewItems)
                {
                    item.Attach(this.owner);
                }
            }
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private DependencyObject owner;

        public TriggerCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnChanged;
        }

        internal void Attach(DependencyObject obj)
        {
            this.owner = obj;
            foreach (var item in this)
            {
                item.Attach(obj);
            }
        }

        private void OnChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (TriggerBase item in e.OldItems)
                {
                    item.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (TriggerBase item in e.NewItems)
                {
                    item.Attach(this.owner);
                }
            }
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        private DependencyObject owner;

        public TriggerActionCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnChanged;
        }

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

            if (e.OldItems != null)
            {
                foreach (TriggerAction item in e.OldItems)
                {
                    item.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (TriggerAction item in e.NewItems)
                {
                    item.Attach(this.owner);
                }
            }
        }

        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }
}
