/*
 * Bindable record of one step's picture: the image, status image, QC step, date and author, each
 * raising PropertyChanged only when its value changes. The two image properties and QcStep compare
 * by reference, so assigning a different object with equal content still raises the event.
 * PictureDate and PictureAuthor compare by value instead.
 */
using System;
using System.ComponentModel;
using TraceApp.Model.SQLTableModel;
using Xamarin.Forms;

namespace TraceApp.Model
{
    public class StepDataModel : INotifyPropertyChanged
    {
        private ImageSource _PictureUrl;
        public ImageSource PictureUrl
        {
            get => _PictureUrl;
            set
            {
                if (!ReferenceEquals(this._PictureUrl, value))
                {
                    this._PictureUrl = value;
                    this.OnPropertyChanged(nameof(PictureUrl));
                }
            }
        }


        private QcStep _QcStep;
        public QcStep QcStep
        {
            get => _QcStep;
            set
            {
                if (!ReferenceEquals(this._QcStep, value))
                {
                    this._QcStep = value;
                    this.OnPropertyChanged(nameof(QcStep));
                }
            }
        }

        private ImageSource _PictureStatus;
        public ImageSource PictureStatus
        {
            get => _PictureStatus;
            set
            {
                if (!ReferenceEquals(this._PictureStatus, value))
                {
                    this._PictureStatus = value;
                    this.OnPropertyChanged(nameof(PictureStatus));
                }
            }
        }

        /// <summary>
        /// DateTime is a value type, so this stays DateTime.MinValue until it is set.
        /// </summary>
        private DateTime _PictureDate;
        public DateTime PictureDate
        {
            get => _PictureDate;
            set
            {
                if (this._PictureDate != value)
                {
                    this._PictureDate = value;
                    this.OnPropertyChanged(nameof(PictureDate));
                }
            }
        }

        /// <summary>
        /// String != compares text, so assigning an equal string, even a different instance, raises
        /// nothing.
        /// </summary>
        private string _PictureAuthor;
        public string PictureAuthor
        {
            get => _PictureAuthor;
            set
            {
                if (this._PictureAuthor != value)
                {
                    this._PictureAuthor = value;
                    this.OnPropertyChanged(nameof(PictureAuthor));
                }
            }
        }

        public StepDataModel()
        {
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so outside code can raise a change for any property name; the null check skips
        /// the call when nothing is subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
