/*
 * Holds one torque reading for binding: an int Name, a numeric Value with a string Unit, torqued
 * and locked flags, and a dictionary of TorqueLimit entries keyed by LimitLevel. Each setter
 * returns when the value is unchanged, otherwise assigns through the base class's SetField and
 * then raises OnPropertyChanged with the property name.
 */
using GF_Ui;

namespace TraceApp.Model
{
    public class TorqueMeasurement : PropertyChangedBase
    {
        /// <summary>
        /// TorqueUnitType lists unit kinds while the Unit property holds free text; this class does
        /// not link the two.
        /// </summary>
        public enum TorqueUnitType { NM, LBS_FT }
        public enum LimitLevel { VALID_LEVEL, ERROR_LEVEL }

        private LanriVex.ObservableDictionary<LimitLevel, TorqueLimit> _torqueInfos;
        public LanriVex.ObservableDictionary<LimitLevel, TorqueLimit> TorqueRequiredInfo
        {
            get => _torqueInfos;
            set
            {
                // The static Equals defers to the dictionary's Equals, so assigning the same
                // dictionary instance raises nothing, and changes made inside the dictionary never
                // pass through this setter.
                if (Equals(TorqueRequiredInfo, value))
                    return;
                SetField(ref _torqueInfos, value, () => TorqueRequiredInfo);
                OnPropertyChanged(nameof(TorqueRequiredInfo));
            }
        }

        private int _name;
        public int Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                SetField(ref _name, value, () => Name);
                OnPropertyChanged(nameof(Name));
            }
        }

        private double _value;
        public double Value
        {
            get => _value;
            set
            {
                // NaN never equals itself, so assigning NaN always runs SetField and notifies.
                if (_value == value)
                    return;
                SetField(ref _value, value, () => Value);
                OnPropertyChanged(nameof(Value));
            }
        }

        private string _unit;
        public string Unit
        {
            get => _unit;
            set
            {
                if (Equals(_unit, value))
                    return;
                SetField(ref _unit, value, () => Unit);
                OnPropertyChanged(nameof(Unit));
            }
        }

        private bool _isTorqued;
        public bool IsTorqued
        {
            get { return _isTorqued; }
            set
            {
                if (_isTorqued == value)
                    return;
                SetField(ref _isTorqued, value, () => IsTorqued);
                OnPropertyChanged(nameof(IsTorqued));
            }
        }

        private bool _isLocked;
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked == value)
                    return;

                SetField(ref _isLocked, value, () => IsLocked);
                OnPropertyChanged(nameof(IsLocked));
            }
        }
    }
}
