/*
 * Sorts the points of interest of one ABD data object into reference, asset and other groups. Each
 * point becomes a chart point built from its local X and Z coordinates and its id, for a sketch
 * view.
 */
namespace TraceApp.ViewModels
{
  using System.Collections.ObjectModel;
  using System.Windows.Input;
  using Abstract;
  using Business;
  using DAL;
  using Extensions;
  using BRIRETO.TT.ABD.Common.DTO.Data;
  using Services.Interfaces;
  using Utils;
  using Xamarin.Forms;

  public class ABDSketchViewModel : ViewModelWithFooter
  {
    private ICommand _goBackCommand;

    public ICommand GoBackCommand {
      get => _goBackCommand;
      set
      {
        if (Equals(_goBackCommand, value))
        {
          return;
        }

        _goBackCommand = value;
        OnPropertyChanged();
      }
    }

    private ObservableCollection<ChartData> _pointOfInterests = new ObservableCollection<ChartData>();

    public ObservableCollection<ChartData> PointOfInterests {
      get => _pointOfInterests;
      set
      {
        if (Equals(PointOfInterests, value)) {
          return;
        }

        _pointOfInterests = value;
        OnPropertyChanged();
      }
    }

    private ObservableCollection<ChartData> _referencePoints = new ObservableCollection<ChartData>();

    public ObservableCollection<ChartData> ReferencePoints {
      get => _referencePoints;
      set {
        if (Equals(ReferencePoints, value)) {
          return;
        }

        _referencePoints = value;
        OnPropertyChanged();
      }
    }

    private ObservableCollection<ChartData> _assetPoints = new ObservableCollection<ChartData>();

    public ObservableCollection<ChartData> AssetPoints {
      get => _assetPoints;
      set {
        if (Equals(AssetPoints, value)) {
          return;
        }

        _assetPoints = value;
        OnPropertyChanged();
      }
    }

    public ABDSketchViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService) {
      GoBackCommand = new Command(GoBack);
    }

    public override async System.Threading.Tasks.Task OnNavigatedTo(NavigationParameters parameters) {
      // Without a Data value under "Data", all three collections stay as they are.
      if (parameters.TryGetValueAs<string, object, Data>("Data",
        out var abdData)) {
        // Points are appended to what the collections already hold; nothing is cleared first.
        foreach (var item in abdData.Measurements.POIs) {
          // These checks use is, so derived types count too; a point that is neither a
          // ReferencePoint nor an AssetPoint lands in PointOfInterests.
          if (item is ReferencePoint) {
            // Example: a reference point at local X 2, Y 5, Z 3 becomes ChartData(2, 3, id); the Y
            // value is not used.
            ReferencePoints.Add(new ChartData(item.LocalPosition.X, item.LocalPosition.Z, item.Id));
          }
          else if (item is AssetPoint) {
            AssetPoints.Add(new ChartData(item.LocalPosition.X, item.LocalPosition.Z, item.Id));
          }
          else {
            PointOfInterests.Add(new ChartData(item.LocalPosition.X, item.LocalPosition.Z, item.Id));
          }
        }
      }
      // The base handler runs only after the collections are filled.
      await base.OnNavigatedTo(parameters);
    }

    private void GoBack() {
      NavigationService.GoBackAsync();
    }
  }
}
