/*
 * Three-level chain of bindable models. ExtractTraceabilityLightModel holds manufacturer and
 * component, ExtractTraceabilityModel adds SDR, material, dimension, batch number and item code,
 * and TraceabilityModel adds the traceability code. Every setter compares with object.Equals
 * before storing, so a value equal to the current one, including null over null, raises nothing.
 * All three levels raise through the one PropertyChanged event of the base class.
 */
using System.ComponentModel;

namespace TraceApp.Model
{
    public class ExtractTraceabilityLightModel : INotifyPropertyChanged
    {
        private string manufacturer;
        public string Manufacturer
        {
            get => manufacturer;
            set
            {
                // Static object.Equals accepts null on either side and compares strings by
                // content; e.g. setting Manufacturer to "ABC" twice raises only one event.
                if (!Equals(manufacturer, value))
                {
                    manufacturer = value;
                    OnPropertyChanged(nameof(Manufacturer));
                }
            }
        }

        private string component;
        public string Component
        {
            get => component;
            set
            {
                if (!Equals(component, value))
                {
                    component = value;
                    OnPropertyChanged(nameof(Component));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so the derived setters can raise through the base event; ?.Invoke reads the
        /// handler once and makes no call when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Inherits Manufacturer and Component, so an instance raises changes for seven properties.
    /// </summary>
    public class ExtractTraceabilityModel : ExtractTraceabilityLightModel
    {
        private string sdr;
        public string SDR
        {
            get => sdr;
            set
            {
                if (!Equals(sdr, value))
                {
                    sdr = value;
                    OnPropertyChanged(nameof(SDR));
                }
            }
        }

        private string material;
        public string Material
        {
            get => material;
            set
            {
                if (!Equals(material, value))
                {
                    material = value;
                    OnPropertyChanged(nameof(Material));
                }
            }
        }

        private string dimension;
        public string Dimension
        {
            get => dimension;
            set
            {
                if (!Equals(dimension, value))
                {
                    dimension = value;
                    OnPropertyChanged(nameof(Dimension));
                }
            }
        }

        private string batchNumber;
        public string BatchNumber
        {
            get => batchNumber;
            set
            {
                if (!Equals(batchNumber, value))
                {
                    batchNumber = value;
                    OnPropertyChanged(nameof(BatchNumber));
                }
            }
        }

        private string itemCode;
        public string ItemCode
        {
            get => itemCode;
            set
            {
                if (!Equals(itemCode, value))
                {
                    itemCode = value;
                    OnPropertyChanged(nameof(ItemCode));
                }
            }
        }
    }

    /// <summary>
    /// Adds only TraceabilityCode, for eight notifying properties in all.
    /// </summary>
    public class TraceabilityModel : ExtractTraceabilityModel
    {
        private string traceabilityCode;
        public string TraceabilityCode
        {
            get => traceabilityCode;
            set
            {
                if (!Equals(traceabilityCode, value))
                {
                    traceabilityCode = value;
                    OnPropertyChanged(nameof(TraceabilityCode));
                }
            }
        }
    }
}
