using System;
using System.Windows.Input;

namespace TraceApp.Model
{
    /// <summary>
    /// What was touched on an as-built drawing card.
    /// </summary>
    public enum ABDItemClickType
    {
        SingleTap,
        Delete,
        Map,
        Documents,
        Sketch,
        Assets
    }

    /// <summary>
    /// An as-built drawing card: the drawing's details, its selection and swipe state, and the
    /// commands of its actions, each reported to the owner with its click type.
    /// </summary>
    public class ABDItem : BindableBase
    {
        public string Id { get; set; }

        public string DrawingName { get; set; }

        public string InstallerName { get; set; }

        public string JobNumber { get; set; }

        public string ConstructionSite { get; set; }

        public string NumberPointsInDrawingString { get; set; }

        public DateTime CreatedDate { get; set; }

        public bool IsComputedAndLocked { get; set; }

        public bool SwipeViewIsOpened { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public ICommand ClickCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand MapCommand { get; set; }

        public ICommand DocumentsCommand { get; set; }

        public ICommand PlanABDCommand { get; set; }

        public ICommand AssetListABDCommand { get; set; }
    }
}
