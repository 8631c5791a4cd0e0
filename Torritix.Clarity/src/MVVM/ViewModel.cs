using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// Base of the view models: stores a property value and tells bound views of the change.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and raises PropertyChanged for the calling property; nothing is raised
        /// when the value is unchanged.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, new[] { propertyName });
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged once for each of the given names; nothing is
        /// raised when the value is unchanged.
        /// </summary>
        /// <returns>True when the value changed.</returns>
        protected bool SetProperty<T>(ref T storage, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            foreach (string name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            return true;
        }
    }
}
