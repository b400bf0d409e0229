/*
 * Holds one product row for a bindable list and implements IProductItem: identifiers, job and
 * sketch references, a last update time, a set of ModuleStatus values, a selection flag, sync
 * flags and a FlowKey. Each setter compares the new value with the stored one, returns when they
 * are equal, and otherwise stores it and raises OnPropertyChanged for that property. ShowIcons
 * starts true and AllSequenceKeys starts as FlowKey.Standard; every other field starts at its
 * type's default.
 */
using System;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model
{
    public class ProductItem : BindableBase, IProductItem
    {
        /// <summary>
        /// Starts true, unlike the other bool flags here, which start false.
        /// </summary>
        private bool _showIcons = true;
        public bool ShowIcons
        {
            get => _showIcons;
            set
            {
                if (_showIcons == value)
                    return;

                _showIcons = value;
                OnPropertyChanged();
            }
        }



        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                // The static string.Equals is ordinal and case-sensitive, so "a1" over "A1"
                // notifies while null over null does not; the other string setters behave the
                // same.
                if (string.Equals(_id, value))
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        private string _artRef;
        public string ArtRef
        {
            get => _artRef;
            set
            {
                if (string.Equals(_artRef, value))
                    return;

                _artRef = value;
                OnPropertyChanged();
            }
        }

        private int? _jobId;
        public int? JobId
        {
            get => _jobId;
            set
            {
                // Nullable ints compare through boxing: null over null and 7 over 7 are skipped,
                // while 7 over null notifies.
                if (Equals(_jobId, value))
                    return;

                _jobId = value;
                OnPropertyChanged();
            }
        }

        private string _jobName;
        public string JobName
        {
            get => _jobName;
            set
            {
                if (string.Equals(_jobName, value))
                    return;

                _jobName = value;
                OnPropertyChanged();
            }
        }

        private string _sketchNumber;
        public string SketchNumber
        {
            get => _sketchNumber;
            set
            {
                // SketchNumber and SketchItemNumber are separate strings; neither is derived from
                // the other or from JobId.
                if (string.Equals(_sketchNumber, value))
                    return;

                _sketchNumber = value;
                OnPropertyChanged();
            }
        }

        private string _sketchItemNumber;
        public string SketchItemNumber
        {
            get => _sketchItemNumber;
            set
            {
                if (string.Equals(_sketchItemNumber, value))
                    return;

                _sketchItemNumber = value;
                OnPropertyChanged();
            }
        }

        private DateTime _lastUpdate;
        public DateTime LastUpdate
        {
            get => _lastUpdate;
            set
            {
                // DateTime equality compares ticks only, so a UTC and a local time with the same
                // ticks count as equal and raise nothing.
                if (Equals(_lastUpdate, value))
                    return;

                _lastUpdate = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _jobData;
        public ModuleStatus JobData
        {
            get => _jobData;
            set
            {
                // Uses == on ModuleStatus; the Welding, GPS, Camera, Comment, NDT and Torque
                // setters follow the same pattern.
                if (_jobData == value)
                    return;

                _jobData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// JobData and Welding are ModuleStatus values, while WeldingStatus is a separate nullable
        /// WeldingStatus; setting one leaves the others unchanged.
        /// </summary>
        private WeldingStatus? _weldingStatus;
        public WeldingStatus? WeldingStatus
        {
            get => _weldingStatus;
            set
            {
                // Compares through the property rather than the field, which reads the same value;
                // two nulls or the same status are skipped.
                if (Equals(WeldingStatus, value))
                    return;

                _weldingStatus = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _welding;
        public ModuleStatus Welding
        {
            get => _welding;
            set
            {
                if (_welding == value)
                    return;

                _welding = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Nothing in this class changes IsSelected except this setter.
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _gps;
        public ModuleStatus GPS
        {
            get => _gps;
            set
            {
                if (_gps == value)
                    return;

                _gps = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _camera;
        public ModuleStatus Camera
        {
            get => _camera;
            set
            {
                if (_camera == value)
                    return;

                _camera = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _comment;
        public ModuleStatus Comment
        {
            get => _comment;
            set
            {
                if (_comment == value)
                    return;

                _comment = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _ndt;
        public ModuleStatus NDT
        {
            get => _ndt;
            set
            {
                if (_ndt == value)
                    return;

                _ndt = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _torque;
        public ModuleStatus Torque
        {
            get => _torque;
            set
            {
                if (_torque == value)
                    return;

                _torque = value;
                OnPropertyChanged();
            }
        }

        private bool _torqueIsSync;
        public bool TorqueIsSync
        {
            get => _torqueIsSync;
            set
            {
                // TorqueIsSync and IsSync are separate flags, each set on its own; changing one
                // does not touch the other.
                if (_torqueIsSync == value)
                    return;

                _torqueIsSync = value;
                OnPropertyChanged();
            }
        }

        private bool _isSync;
        public bool IsSync
        {
            get => _isSync;
            set
            {
                if (_isSync == value)
                    return;

                _isSync = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to FlowKey.Standard, so assigning Standard to a new item raises nothing.
        /// </summary>
        private FlowKey _allSequenceKeys = FlowKey.Standard;
        public FlowKey AllSequenceKeys
        {
            get => _allSequenceKeys;
            set
            {
                if (_allSequenceKeys == value)
                    return;

                _allSequenceKeys = value;
                OnPropertyChanged();
            }
        }
    }
}
