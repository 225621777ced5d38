namespace Evergine.Editor.Utils
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Relay command utils block.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Execute method.
        /// </summary>
        private readonly Action executedMethod;

        /// <summary>
        /// Can Execute method.
        /// </summary>
        private readonly Func<bool> canExecuteMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Execute action.</param>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Execute action.</param>
        /// <param name="canExecute">Can execute action.</param>
        public RelayCommand(
            Action execute,
            Func<bool> canExecute)
        {
            // A null execute action throws at construction rather than on first use; a null
            // canExecute is allowed and means always enabled.
            this.executedMethod = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecuteMethod = canExecute;
        }

        /// <inheritdoc cref="ICommand.CanExecuteChanged"/>
        public event EventHandler CanExecuteChanged;

        /// <inheritdoc cref="ICommand.CanExecute"/>
        public bool CanExecute(object parameter)
        {
            // Without a canExecute delegate the command is always enabled.
            return this.canExecuteMethod == null || this.canExecuteMethod();
        }

        /// <inheritdoc cref="ICommand.Execute"/>
        public void Execute(object parameter)
        {
            this.executedMethod();
        }

        /// <summary>
        /// On command changed.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // This event is not tied to CommandManager, so bound controls re-check CanExecute only
            // when this is called after state read by canExecute changes.
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Relay command utils block.
    /// </summary>
    /// <typeparam name="T">Type of method parameter.</typeparam>
    public class RelayCommandAsync<T> : ICommand
    {
        /// <summary>
        /// Command with a Task-returning handler; the command parameter is cast to T on every call.
        /// </summary>
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        /// <inheritdoc cref="ICommand.CanExecuteChanged"/>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommandAsync{T}"/> class.
        /// </summary>
        /// <param name="execute">Execution handler.</param>
        public RelayCommandAsync(Func<T, Task> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommandAsync{T}"/> class.
        /// </summary>
        /// <param name="execute">Execution handler.</param>
        /// <param name="canExecute">Validation handler.</param>
        public RelayCommandAsync(Func<T, Task> execute, Func<T, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Validates if is ready to execute the command handler.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>Return true if is ready to execute.</returns>
        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the binding passes another type, and
            // NullReferenceException when T is a value type and the parameter is null.
            return this.canExecute == null || this.canExecute((T)parameter);
        }

        /// <summary>
        /// Execute command handler.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public async void Execute(object parameter)
        {
            // ICommand.Execute returns void, so this is async void: the caller does not wait, and
            // a handler exception surfaces on the captured UI context instead of returning to the
            // caller.
            await this.execute((T)parameter);
        }

        /// <summary>
        /// On command changed.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Relay command utils block.
    /// </summary>
    /// <typeparam name="T">Type of method parameter.</typeparam>
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Execute method.
        /// </summary>
        private readonly Action<T> executedMethod;

        /// <summary>
        /// Can execute method.
        /// </summary>
        private readonly Func<T, bool> canExecuteMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Execute action.</param>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">Execute action.</param>
        /// <param name="canExecute">Can execute action.</param>
        public RelayCommand(
            Action<T> execute,
            Func<T, bool> canExecute)
        {
            this.executedMethod = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecuteMethod = canExecute;
        }

        /// <inheritdoc cref="ICommand.CanExecuteChanged"/>
        public event EventHandler CanExecuteChanged;

        /// <inheritdoc cref="ICommand.CanExecute"/>
        public bool CanExecute(object parameter)
        {
            // Same cast rules as the async command: a wrong type or a null for a value-type T
            // throws.
            return this.canExecuteMethod == null || this.canExecuteMethod((T)parameter);
        }

        /// <inheritdoc cref="ICommand.Execute"/>
        public void Execute(object parameter)
        {
            this.executedMethod((T)parameter);
        }

        /// <summary>
        /// On command changed.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
