/*
 * An asset row from the worksharing search with three module states. Each raises a change
 * notification through the inherited OnPropertyChanged only when its value differs, so one state
 * can update without the others.
 */
namespace TraceApp.Model
{
    /// <summary>
    /// An asset found on the server for worksharing, with the module states the server gives.
    /// </summary>
    public class WorksharingAssetSelectionItem : ProductItem
    {
        private ModuleStatus _notification;
        public ModuleStatus Notification
        {
            get => _notification;
            set
            {
                // Equal values return early, so setting the state the row already has sends no
                // notification to bindings.
                if (_notification == value)
                    return;

                _notification = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _qualityCheck;
        public ModuleStatus QualityCheck
        {
            get => _qualityCheck;
            set
            {
                if (_qualityCheck == value)
                    return;

                _qualityCheck = value;
                OnPropertyChanged();
            }
        }

        private ModuleStatus _scanData;
        public ModuleStatus ScanData
        {
            get => _scanData;
            set
            {
                if (_scanData == value)
                    return;

                _scanData = value;
                OnPropertyChanged();
            }
        }
    }
}
