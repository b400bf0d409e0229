using GF_Ui;
using System;

namespace TraceApp.Model
{
    public class TorqueAssemblyInfo : PropertyChangedBase
    {
        public enum NMAssetType
        {
            Gasket,
            Flange,
            Adaptor,
            WAGA,
            WeldingAdapter = WAGA,
            Flange_WAGA = WAGA
        }

        public const string Side1 = "1";
        public const string Side2 = "2";

        private string _flangeArticleRef = string.Empty;
        public string FlangeArticleRef
        {
            get => _flangeArticleRef;
            set
            {
                if (!string.Equals(_flangeArticleRef, value, StringComparison.Ordinal))
                {
                    _ = SetField(ref _flangeArticleRef, value, () => FlangeArticleRef);
                    OnPropertyChanged(nameof(FlangeArticleRef));
                }
            }
        }

        private string _adaptorArticleRef = string.Empty;
        public string AdaptorArticleRef
        {
            get => _adaptorArticleRef;
            set
            {
                if (!string.Equals(_adaptorArticleRef, value, StringComparison.Ordinal))
                {
                    _ = SetField(ref _adaptorArticleRef, value, () => AdaptorArticleRef);
                    OnPropertyChanged(nameof(AdaptorArticleRef));
                }
            }
        }

        private string _gasketArticleRef = string.Empty;
        public string GasketArticleRef
        {
            get => _gasketArticleRef;
            set
            {
                if (!string.Equals(_gasketArticleRef, value, StringComparison.Ordinal))
                {
                    _ = SetField(ref _gasketArticleRef, value, () => GasketArticleRef);
                    OnPropertyChanged(nameof(GasketArticleRef));
                }
            }
        }

        private bool _flangeInDatabase;
        public bool FlangeInDatabase
        {
            get => _flangeInDatabase;
            set
            {
                if (_flangeInDatabase != value)
                {
                    _ = SetField(ref _flangeInDatabase, value, () => FlangeInDatabase);
                    OnPropertyChanged(nameof(FlangeInDatabase));
                }
            }
        }

        private bool _adaptorInDatabase;
        public bool AdaptorInDatabase
        {
            get => _adaptorInDatabase;
            set
            {
                if (_adaptorInDatabase != value)
                {
                    _ = SetField(ref _adaptorInDatabase, value, () => AdaptorInDatabase);
                    OnPropertyChanged(nameof(AdaptorInDatabase));
                }
            }
        }

        private bool _gasketInDatabase;
        public bool GasketInDatabase
        {
            get => _gasketInDatabase;
            set
            {
                if (_gasketInDatabase != value)
                {
                    _ = SetField(ref _gasketInDatabase, value, () => GasketInDatabase);
                    OnPropertyChanged(nameof(GasketInDatabase));
                }
            }
        }

        private string _gasketType = string.Empty;
        public string GasketType
        {
            get => _gasketType;
            set
            {
                if (!string.Equals(_gasketType, value, StringComparison.Ordinal))
                {
                    _ = SetField(ref _gasketType, value, () => GasketType);
                    OnPropertyChanged(nameof(GasketType));
                }
            }
        }

        private bool _twoSided = false;
        public bool TwoSided
        {
            get => _twoSided;
            set
            {
                if (_twoSided != value)
                {
                    _ = SetField(ref _twoSided, value, () => TwoSided);
                    OnPropertyChanged(nameof(TwoSided));
                }
            }
        }

        private string _side = Side1;
        public string Side
        {
            get => _side;
            set
            {
                if (!string.Equals(_side, value, StringComparison.Ordinal))
                {
                    _ = SetField(ref _side, value, () => Side);
                    OnPropertyChanged(nameof(Side));
                }
            }
        }

        private bool _greasedBolt = false;
        public bool GreasedBolt
        {
            get => _greasedBolt;
            set
            {
                if (_greasedBolt != value)
                {
                    _ = SetField(ref _greasedBolt, value, () => GreasedBolt);
                    OnPropertyChanged(nameof(GreasedBolt));
                }
            }
        }
    }
}
