using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using TraceApp.Model;
using TraceApp.Annotations;

namespace TraceApp
{
    /// <summary>
    /// ProductHeaderModel
    /// </summary>
    public class ProductHeaderModel : INotifyPropertyChanged
    {
        private ImageSource   _source;
        private string        _artref;
        private string        _description;
        private ProductStatus _status;

        /// <summary>
        /// Source
        /// </summary>
        public ImageSource Source
        {
            get => _source;
            set
            {
                if (Equals(_source, value)) return;
                _source = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Artref
        /// </summary>
        public string Artref
        {
            get => _artref;
            set
            {
                // Ordinal comparison, so a value differing only by case still raises a change
                // notification.
                if (string.Equals(_artref, value, StringComparison.Ordinal)) return;
                _artref = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Status
        /// </summary>
        public ProductStatus Status
        {
            get => _status;
            set
            {
                // A change is raised only when the status actually changes; setting the same value
                // does nothing.
                if (_status == value) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value is optional and can be provided automatically when invoked from compilers
        /// that support <see cref="CallerMemberNameAttribute"/>.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Notifications are posted to the main thread, so setters may run on background
            // threads. The event arrives later, not during the setter call.
            MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
    }
}
