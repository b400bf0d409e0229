/*
 * One fusion row for a bound list. Each of the five properties keeps its own backing field and
 * raises PropertyChanged only when the new value differs, so setting the same value again notifies
 * nothing.
 */
using System;

namespace TraceApp.Model
{
    /// <summary>
    /// A row of the welding list: one fusion of the asset.
    /// </summary>
    public class WeldingItem : BindableBase
    {
        private DateTime _createdDate;
        public DateTime CreatedDate
        {
            get => _createdDate;
            set
            {
                if (_createdDate == value)
                    return;

                _createdDate = value;
                OnPropertyChanged();
            }
        }

        private int? _fusionNumber;
        public int? FusionNumber
        {
            get => _fusionNumber;
            set
            {
                // Nullable compare: null against null counts as equal and raises nothing, while
                // null to 5 raises.
                if (_fusionNumber == value)
                    return;

                _fusionNumber = value;
                OnPropertyChanged();
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                // string.Equals is ordinal and case-sensitive, so "ab" to "AB" notifies, and two
                // nulls count as equal.
                if (string.Equals(_serialNumber, value))
                    return;

                _serialNumber = value;
                OnPropertyChanged();
            }
        }

        private WeldingStatus _satus;
        /// <summary>
        /// PropertyChanged carries the name Satus, so bindings must use that name as it stands.
        /// </summary>
        public WeldingStatus Satus
        {
            get => _satus;
            set
            {
                if (_satus == value)
                    return;

                _satus = value;
                OnPropertyChanged();
            }
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set
            {
                if (string.Equals(_userName, value))
                    return;

                _userName = value;
                OnPropertyChanged();
            }
        }
    }
}
