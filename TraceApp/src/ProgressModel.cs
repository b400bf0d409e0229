using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TraceApp.Annotations;
using Xamarin.Essentials;

namespace TraceApp
{
    /// <summary>
    /// ProgressModel
    /// </summary>
    public class ProgressModel : INotifyPropertyChanged
    {
        private double _progress;
        private bool   isVisible;
        private string _progressTitle;

        /// <summary>
        /// Progress
        /// </summary>
        public double Progress
        {
            get => _progress;
            set
            {
                // Exact double comparison; any tiny difference raises a notification.
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsVisible
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ProgressTitle
        /// </summary>
        public string ProgressTitle
        {
            get => _progressTitle;
            set
            {
                if (string.Equals(_progressTitle, value, StringComparison.Ordinal)) return;
                _progressTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ReInit
        /// </summary>
        public void ReInit()
        {
            Progress       = 0;
            IsVisible      = false;
            ProgressTitle = string.Empty;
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
            // The notification is queued twice on the main thread, so it runs after work already
            // queued behind the first post.
            MainThread.BeginInvokeOnMainThread(() => MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)) ));
        }
    }
}
