// working replacement: triggers and actions (TriggerBase, TriggerAction, TargetedTriggerAction, EventTrigger).
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Holds actions and runs them when the trigger fires on its associated object.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            this.SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)this.GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.AssociatedObject)
            {
                return;
            }

            // Attaching to a second element replaces the first here without detaching it; the
            // library throws InvalidOperationException when a trigger is already attached
            // elsewhere.
            this.AssociatedObject = dependencyObject;
            this.Actions.Attach(dependencyObject);
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            this.AssociatedObject = null;
            this.Actions.Detach();
        }

        /// <summary>
        /// Actions always run here; the library's TriggerBase first raises PreviewInvoke, whose
        /// handlers can cancel the call.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in this.Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }

    /// <summary>
    /// Fires when the associated object (or SourceObject) raises the named event.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private Delegate handler;
        private EventInfo eventInfo;
        private object source;

        public EventTrigger()
            : this("Loaded")
        {
        }

        public EventTrigger(string eventName)
        {
            this.EventName = eventName;
        }

        /// <summary>
        /// A plain property here, so a new name takes effect only on the next attach; in the
        /// library EventName is a dependency property and changing it re-hooks the handler.
        /// </summary>
        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The event is always taken from the associated object here, with no SourceObject or
            // SourceName to point elsewhere as the library's EventTrigger allows.
            this.source = this.AssociatedObject;
            if (this.source == null || string.IsNullOrEmpty(this.EventName))
            {
                return;
            }

            this.eventInfo = this.source.GetType().GetEvent(this.EventName);
            if (this.eventInfo == null)
            {
                throw new ArgumentException($"Event '{this.EventName}' not found on {this.source.GetType().Name}.");
            }

            var method = typeof(EventTrigger).GetMethod(nameof(this.OnEventImpl), BindingFlags.NonPublic | BindingFlags.Instance);
            this.handler = Delegate.CreateDelegate(this.eventInfo.EventHandlerType, this, method);
            this.eventInfo.AddEventHandler(this.source, this.handler);
        }

        protected override void OnDetaching()
        {
            if (this.eventInfo != null && this.handler != null)
            {
                this.eventInfo.RemoveEventHandler(this.source, this.handler);
            }

            this.eventInfo = null;
            this.handler = null;
            this.source = null;
            base.OnDetaching();
        }

        protected virtual void OnEvent(EventArgs eventArgs)
        {
            this.InvokeActions(eventArgs);
        }

        private void OnEventImpl(object sender, EventArgs eventArgs)
        {
            this.OnEvent(eventArgs);
        }
    }

    /// <summary>
    /// An action run by a trigger.
    /// </summary>
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new FrameworkPropertyMetadata(true));

        public bool IsEnabled
        {
            get => (bool)this.GetValue(IsEnabledProperty);
            set => this.SetValue(IsEnabledProperty, value);
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            // An action already attached elsewhere is silently moved here; the library throws
            // InvalidOperationException.
            this.AssociatedObject = dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            this.AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            if (this.IsEnabled)
            {
                this.Invoke(parameter);
            }
        }

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction
        where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// An action on Target: the element set in Target, the element named by TargetName in the
    /// associated object's name scope, or else the associated object itself.
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction
        where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(TargetedTriggerAction<T>), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(TargetedTriggerAction<T>), new FrameworkPropertyMetadata(null));

        public object TargetObject
        {
            get => this.GetValue(TargetObjectProperty);
            set => this.SetValue(TargetObjectProperty, value);
        }

        public string TargetName
        {
            get => (string)this.GetValue(TargetNameProperty);
            set => this.SetValue(TargetNameProperty, value);
        }

        protected T Target
        {
            get
            {
                // In every branch a target that is not a T gives null here, while the library
                // throws InvalidOperationException for a target of the wrong type.
                if (this.TargetObject != null)
                {
                    return this.TargetObject as T;
                }

                if (!string.IsNullOrEmpty(this.TargetName) && this.AssociatedObject is FrameworkElement element)
                {
                    return element.FindName(this.TargetName) as T;
                }

                return this.AssociatedObject as T;
            }
        }
    }
}
