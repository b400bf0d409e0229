/*
 * Holds the bindable state of one button identified by the FlowKey it stands for: image, colours,
 * badge, texts, click command and completion status. Each setter returns early on an unchanged
 * value and otherwise raises PropertyChanged. Every event is posted to the main thread, so
 * handlers run after the setter has returned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TraceApp.Annotations;
using TraceApp.Model.SQLTableModel;
using Xamarin.Essentials;

namespace TraceApp.ViewBindingAggregators
{
    public class WorkViewButtonBinding : INotifyPropertyChanged
    {
        /// <summary>
        /// A public field set once by the constructor; being a field rather than a property, it
        /// raises no change notification.
        /// </summary>
        public FlowKey ButtonType;
        private string _imageName;
        private Color _imageBackground;
        private string _badgeImagePath;
        private string _text;
        private ICommand _onClickCommand;
        private WorkButtonStatus _status;
        private Color _specialBackground;
        private string _secondaryText;

        public WorkViewButtonBinding(FlowKey type)
        {
            ButtonType = type;
        }

        public string ImageName 
        {
            get => _imageName;
            set
            {
                // string.Equals is ordinal and case-sensitive, and two nulls compare equal, so
                // clearing an already null value raises nothing.
                if (string.Equals(_imageName, value))
                {
                    return;
                }

                _imageName = value;
                OnPropertyChanged();
            }
        }

        public Color ImageBackground 
        {
            get => _imageBackground;
            set
            {
                // System.Drawing.Color equality also compares whether the colour is named, so a
                // named colour and an unnamed one with the same ARGB value count as a change.
                if (_imageBackground == value)
                {
                    return;
                }

                _imageBackground = value;
                OnPropertyChanged();
            }
        }

        public string BadgeImagePath 
        {
            get => _badgeImagePath;
            set
            {
                if (string.Equals(_badgeImagePath, value))
                {
                    return;
                }

                _badgeImagePath = value;
                OnPropertyChanged();
            }
        }
        
        public string Text 
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value))
                {
                    return;
                }

                _text = value;
                OnPropertyChanged();
            }
        }
        
        public ICommand OnClickCommand 
        {
            get => _onClickCommand;
            set
            {
                // Object.Equals falls back to reference equality unless the command type overrides
                // Equals, so a new command instance always notifies.
                if (Equals(_onClickCommand, value))
                {
                    return;
                }

                _onClickCommand = value;
                OnPropertyChanged();
            }
        }
        
        public WorkButtonStatus WorkButtonStatus 
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                // IsCompleted is derived from the status, so its change is announced too; both
                // events are queued in this order.
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged();
            }
        }

        public Color SpecialBackground 
        {
            get => _specialBackground;
            set
            {
                if (_specialBackground == value)
                {
                    return;
                }

                _specialBackground = value;
                OnPropertyChanged();
            }
        }

        public string SecondaryText 
        {
            get => _secondaryText;
            set
            {
                if (string.Equals(_secondaryText, value))
                {
                    return;
                }

                _secondaryText = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// True for every status except None; no other value is distinguished.
        /// </summary>
        public bool IsCompleted => WorkButtonStatus != WorkButtonStatus.None;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Queued even when already on the main thread, so the event is never raised
            // synchronously; each call captures its own property name.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
