namespace Evergine.Editor.Utils
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base class for bindeable views suppot.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <inheritdoc cref="INotifyPropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets property and notify if the value has been changed.
        /// </summary>
        /// <typeparam name="T">Type of property.</typeparam>
        /// <param name="backingStore">Backing store.</param>
        /// <param name="value">Value to set.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>True if the value was set.</returns>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "")
        {
            // Equal values return false without raising PropertyChanged, so writing back the same
            // value causes no refresh and no notification loop.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Invoke property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // With no subscribers the event is null and nothing happens. CallerMemberName fills in
            // the calling property's name when none is given.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
