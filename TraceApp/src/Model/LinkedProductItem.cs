/*
 * Holds one linked product for a bindable list: a description, traceability data with validity and
 * visibility flags, an optional length with its title, and a Guid key. Every setter returns early
 * on an equal value and otherwise stores it and raises OnPropertyChanged for that property.
 */
using System;

namespace TraceApp.Model
{
    public class LinkedProductItem : BindableBase
    {

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        private ExtractTraceabilityModel _traceability;
        public ExtractTraceabilityModel Traceability
        {
            get => _traceability;
            set
            {
                // After its null checks, the static Equals calls ExtractTraceabilityModel's own
                // Equals, so an instance that compares equal to the current one is not stored.
                if (Equals(_traceability, value))
                    return;

                _traceability = value;
                OnPropertyChanged();
            }
        }

        private bool _traceabilityValid;
        public bool TraceabilityValid
        {
            get => _traceabilityValid;
            set
            {
                if (Equals(_traceabilityValid, value))
                    return;

                _traceabilityValid = value;
                OnPropertyChanged();
            }
        }

        private bool _traceabilityVisible;
        public bool TraceabilityVisible
        {
            get => _traceabilityVisible;
            set
            {
                if (Equals(_traceabilityVisible, value))
                    return;

                _traceabilityVisible = value;
                OnPropertyChanged();
            }
        }

        private double? _length;
        public double? Length
        {
            get => _length;
            set
            {
                // Nullable doubles box to the underlying double or to null, so null over null and
                // 2.5 over 2.5 are skipped, while null over 2.5 notifies.
                if (Equals(_length, value))
                    return;

                _length = value;
                OnPropertyChanged();
            }
        }

        private string _titleLength;
        public string TitleLength {
            get => _titleLength;
            set
            {
                if (Equals(_titleLength, value))
                    return;

                _titleLength = value;
                OnPropertyChanged();
            }
        }

        private Guid _key;
        public Guid Key
        {
            get => _key;
            set
            {
                // Guid compares by value, so assigning a copy of the current key is skipped.
                if (Equals(_key, value))
                    return;

                _key = value;
                OnPropertyChanged();
            }
        }
    }
}
