/*
 * Shows the points of interest from one ABD data object as a filterable list. OnNavigatedTo takes
 * the data from the "Data" navigation parameter and calls FilterList. FilterList clears ABDAssets
 * and refills it with the asset, interest and reference points whose show flags are set. Changing
 * any of those three flags runs FilterList again through the OnPropertyChanged override. Changes
 * to ABDAssets update ListEmpty on the main thread, and ListEmpty together with ViewLoading drives
 * the NoData and LoadingOrNoData indicators. Tapping a point with a valid world position opens a
 * map action sheet.
 */
namespace TraceApp.ViewModels
{
  using System.Collections.Specialized;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows.Input;
  using Abstract;
  using Business;
  using DAL;
  using Extensions;
  using BRIRETO.TT.ABD.Common.DTO.Data;
  using Model;
  using Services.Interfaces;
  using UserControl;
  using Utils;
  using Xamarin.Essentials;
  using Xamarin.Forms;
  using ViewShared;

  public class ABDItemListViewModel : ViewModelWithFooter
  {
    /// <summary>
    /// Gets the ABD points shown in the list.
    /// </summary>
    /// <value>
    /// The ABD points.
    /// </value>
    public CustomObservableCollections<object> ABDAssets { get; } = new CustomObservableCollections<object>();

    private readonly SemaphoreSlim _listLock = new SemaphoreSlim(1, 1);
    private IDeviceIdentifierService _deviceIdentifierService;
    /// <summary>
    /// Only set from the "Data" navigation parameter; while it is null, FilterList returns before
    /// clearing or filling the list.
    /// </summary>
    private BRIRETO.TT.ABD.Common.DTO.Data.Data _abdData;

    private bool _viewLoading = true;

    /// <summary>
    /// NoData and LoadingOrNoData are computed from this value, so the setter raises change notices
    /// for them as well.
    /// </summary>
    public bool ViewLoading
    {
      get => _viewLoading;
      set
      {
        if (_viewLoading == value)
        {
          return;
        }

        _viewLoading = value;
        OnPropertyChanged(nameof(NoData));
        OnPropertyChanged(nameof(LoadingOrNoData));
        OnPropertyChanged(nameof(ViewLoading));
      }
    }

    private bool _listEmpty;
    private readonly IGeoLocationService _geoLocationService;

    public bool ListEmpty
    {
      get => _listEmpty;
      set
      {
        if (_listEmpty == value)
        {
          return;
        }

        _listEmpty = value;
        OnPropertyChanged(nameof(NoData));
        OnPropertyChanged(nameof(LoadingOrNoData));
        OnPropertyChanged(nameof(ListEmpty));
      }
    }

    public ICommand GoBackCommand {
      get => _goBackCommand;
      set
      {
        if (Equals(_goBackCommand, value))
        {
          return;
        }

        _goBackCommand = value;
        OnPropertyChanged(nameof(GoBackCommand));
      }
    }

    /// <summary>
    /// Gets a value indicating whether no data.
    /// </summary>
    public bool NoData
    {
      get
      {
        // Example: an empty list after loading gives ListEmpty true and ViewLoading false, so this
        // is true; while loading it stays false.
        return ListEmpty && !ViewLoading;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [loading or no data].
    /// </summary>
    public bool LoadingOrNoData
    {
      get
      {
        // True while loading or when the list is empty; it is false only when at least one point
        // is shown and loading is done.
        return ListEmpty || ViewLoading;
      }
    }

    private bool _showAssets = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show assets].
    /// </summary>
    public bool ShowAssets {
      get => _showAssets;
      set
      {
        if (_showAssets == value)
        {
          return;
        }

        _showAssets = value;
        OnPropertyChanged(nameof(ShowAssets));
      }
    }
    
    private bool _showReference = true;
    
    public bool ShowReference {
      get => _showReference;
      set
      {
        if (_showReference == value)
        {
          return;
        }

        _showReference = value;
        OnPropertyChanged(nameof(ShowReference));
      }
    }
    
    private bool _showInterest = true;
    
    public bool ShowInterest {
      get => _showInterest;
      set
      {
        if (_showInterest == value)
        {
          return;
        }

        _showInterest = value;
        OnPropertyChanged(nameof(ShowInterest));
      }
    }
    private ICommand _goBackCommand;

    public ABDItemListViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService, IWeldingService weldingService, IProductService productService, ICommonService commonService, ISettingService settingService, IGeoLocationService geoLocationService, IDeviceIdentifierService deviceIdentifierService) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
    {
      _deviceIdentifierService = deviceIdentifierService;
      _geoLocationService = geoLocationService;
      ABDAssets.CollectionChanged += ABDAssetsOnCollectionChanged;
      GoBackCommand = new Command(GoBack);
    }

    private void GoBack()
    {
      NavigationService.GoBackAsync();
    }

    public override async Task OnNavigatedTo(NavigationParameters parameters)
    {
      await base.OnNavigatedTo(parameters);
      if (parameters.ContainsKey("Data"))
      {
        _abdData = parameters["Data"] as BRIRETO.TT.ABD.Common.DTO.Data.Data;
        // A 100 ms pause comes before the first FilterList. If the parameter is not a Data object,
        // the as cast gives null and the list stays unfilled.
        await Task.Delay(100);
        FilterList();
      }
    }
    
    /// <summary>
    /// Any of the three show flags changing rebuilds the list, because their setters go through
    /// this method; other property names only notify.
    /// </summary>
    public override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);
      switch (propertyName)
      {
        case nameof(ShowInterest):
        case nameof(ShowAssets):
        case nameof(ShowReference):
          FilterList();
          break;
      }
    }

    private void ABDAssetsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Raised for each change to the collection, such as the Clear in FilterList; the update is
      // posted to the main thread and not awaited.
      MainThread.InvokeOnMainThreadAsync(() =>
      {
        ListEmpty = !ABDAssets.Any();
      });
    }
    
    /// <summary>
    /// Rebuilds ABDAssets from _abdData according to ShowAssets, ShowInterest and ShowReference.
    /// </summary>
    private void FilterList()
    {
      try {
        _listLock.WaitAsync();
        if (_abdData == null)
        {
          return;
        }

        ViewLoading = true;
        ABDAssets.Clear();

        // Matching uses the exact runtime type, so a point of any other derived type is never
        // listed, whatever the flags are.
        var assets = _abdData.Measurements.POIs.Where(x => x.GetType() == typeof(AssetPoint));
        var references = _abdData.Measurements.POIs.Where(x => x.GetType() == typeof(ReferencePoint));
        var interests = _abdData.Measurements.POIs.Where(x => x.GetType() == typeof(PointOfInterest));
        
        // Groups are added in the order assets, interests, references, which sets their order in
        // the list.
        if (ShowAssets)
        {
          ABDAssets.AddRange(assets);
        }
        
        if (ShowInterest)
        {
          ABDAssets.AddRange(interests);
        }
        
        if (ShowReference)
        {
          ABDAssets.AddRange(references);
        }
      }
      finally
      {
        // Runs on every exit, including the early return when _abdData is null, so the loading
        // state always ends.
        ViewLoading = false;
        _listLock.Release();
      }
    }

    /// <summary>
    /// Pages the disposed.
    /// </summary>
    public void PageDisposed()
    {
      // Removes the collection handler added in the constructor; the page needs to call this when
      // it is disposed.
      ABDAssets.CollectionChanged -= ABDAssetsOnCollectionChanged;
    }

    public async void OnItemClicked(PointOfInterest asset)
    {
      // A point without a valid world position gets a GPS alert instead of the map action sheet.
      if (asset.WorldPosition.IsValid())
      {
        await MapAssetDisplayActionHelper.ShowActionSheet(UiService, NavigationService, new Position(asset.WorldPosition.Longitude, asset.WorldPosition.Latitude));
      }
      else
      {
        UiService.OkAlert("GPS", Resx.AppResources.no_gps_position);
      }
    }
  }
}
