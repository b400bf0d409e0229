/*
 * Shows the points of interest from a measurement data object as coloured pins on a map, and lets
 * the user switch the map type and go back. On navigation it first asks the view to zoom to the
 * device's last known location. It then builds one pin per point that has a valid world position,
 * and zooms to the first such point only when no device location was found. The view learns about
 * pins and zoom targets only through the OnPinRequest and OnZoomRequested events, so nothing
 * reaches it unless it has subscribed. Tapping a pin opens an action sheet for that pin's
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Extensions;
using TraceApp.Map;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewShared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Command = Xamarin.Forms.Command;
using Position = Xamarin.Forms.Maps.Position;

namespace TraceApp.ViewModels
{
    public class AssetMapViewModel : ViewModelWithProduct
    {
        /// <summary>
        /// AddPins appends to this same list instance, so adding pins raises no change notification
        /// for this property; the view is told only through the pin events.
        /// </summary>
        private List<UserControl.CustomPin> _customPins = new List<UserControl.CustomPin>();
        private ABDItem _abd;
        private MapType _mapType;

        public ABDItem AbdItem
        {
            get => _abd;
            set
            {
                if (Equals(_abd, value)) return;
                _abd = value;
                OnPropertyChanged(nameof(AbdItem));
            }
        }

        public MapType TypeMap
        {
            get => _mapType;
            set
            {
                if (_mapType == value) return;
                _mapType = value;
                OnPropertyChanged(nameof(TypeMap));
            }
        }

        public List<UserControl.CustomPin> CustomPins
        {
            get => _customPins;
            set
            {
                // Lists compare by reference here, so assigning the same list instance again is
                // ignored.
                if (Equals(CustomPins, value)) return;
                _customPins = value;
                OnPropertyChanged(nameof(CustomPins));
            }
        }

        public Command ChangeMapTypeCommand { get; }

        public Command BackCommand { get; }

        public ValidateModel<Position> GeoPosition { get; }

        public event EventHandler<ZoomRequest> OnZoomRequested;

        public event EventHandler<PinRequest> OnPinRequest;

        public AssetMapViewModel(IUiService uiService, INavigationService navigationService,
           DAL.ILoggerService loggerService, IWeldingService weldingService, IProductService productService, Services.Interfaces.ICommonService commonService, ISettingService settingService, IScanService scanService, IPicturesService picturesModelService, IProductImageService productImageService, Factory.IDecoderFactory decoderFactory)
            : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            BackCommand = new Command(OnBackClicked);
            ChangeMapTypeCommand = new Command(ChangeMapTypeCommandHandler);
            GeoPosition = new ValidateModel<Position>();
        }

        private void OnBackClicked()
        {
            NavigationService.GoBackAsync(null, null, true, 1);
        }

        /// <summary>
        /// Street becomes Satellite, and any other type, including Hybrid, becomes Street.
        /// </summary>
        private void ChangeMapTypeCommandHandler()
        {
            if (TypeMap != MapType.Street)
            {
                TypeMap = MapType.Street;
            }
            else
            {
                TypeMap = MapType.Satellite;
            }
        }

        /// <summary>
        /// The zoomed flag records whether the device location was used, so the zoom to a point
        /// below acts only as a fallback. The base implementation runs last, after the pins are
        /// added.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            var zoomed = false;
            try
            {
                IsLoading = true;
                // Failures while reading the location, such as a missing permission, are logged
                // and do not stop the pin creation below. IsLoading is cleared either way.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    zoomed = true;
                    OnZoomRequested?.Invoke(this, new ZoomRequest(new Position(location.Latitude, location.Longitude), 100));
                }
            }
            catch (Exception ex)
            {
                LoggerService.TraceException(ex);
            }
            finally
            {
                IsLoading = false;
            }

            // Pins are added only when the parameters carry a Data object under the "Data" key;
            // otherwise the map shows no points.
            if (parameters.TryGetValueAs<string, object, BRIRETO.TT.ABD.Common.DTO.Data.Data>("Data", out var data))
            {
                AddPins(data.Measurements.POIs.Where(x => x.WorldPosition?.IsValid() == true));
                // Falls back to the first point that got a pin, so it has a valid position.
                var findParam = data.Measurements.POIs.FirstOrDefault(x => x.WorldPosition?.IsValid() == true);

                if (!zoomed && findParam != null)
                {
                    OnZoomRequested?.Invoke(this, new ZoomRequest(new Position(findParam.WorldPosition.Latitude, findParam.WorldPosition.Longitude), 100));
                }
            }

            await base.OnNavigatingTo(parameters);
        }

        /// <summary>
        /// For each point it takes the label and address from GetLabel and the colour from the
        /// point's runtime type. It then subscribes the click handler, stores the pin and sends it
        /// to the view one at a time. Points must have a non-null WorldPosition, because the
        /// position is read without a check.
        /// </summary>
        private void AddPins(IEnumerable<PointOfInterest> referencesPoint)
        {
            foreach (var found in referencesPoint)
            {
                var (label, address) = GetLabel(found);
                var customPin = new UserControl.CustomPin()
                {
                    Label = label,
                    IconColor = GetIconColor(found),
                    Address = address,
                    Position = new Position(found.WorldPosition.Latitude, found.WorldPosition.Longitude)
                };
                customPin.MarkerClicked += CustomPinOnMarkerClicked;
                CustomPins.Add(customPin);
                OnPinRequest?.Invoke(this, new PinRequest(customPin));
            }

            // This request is sent even when the sequence was empty, so the view gets exactly one
            // refresh per call after all single pins.
            OnPinRequest?.Invoke(this, new PinRequest() { RefreshAll = true, });
        }

        /// <summary>
        /// The handler reacts only when the sender is a CustomPin. The action sheet gets the pin's
        /// coordinates converted to the app's own Position model.
        /// </summary>
        private void CustomPinOnMarkerClicked(object sender, PinClickedEventArgs e)
        {
            if (sender is UserControl.CustomPin pin)
            {
                MapAssetDisplayActionHelper.ShowActionSheet(UiService, NavigationService, new Model.Position(pin.Position.Longitude, pin.Position.Latitude));
            }

        }

        /// <summary>
        /// Matches the exact runtime type name, not the inheritance chain, so a subclass with any
        /// other name gets #000000. A ReferencePoint instance gets its own colour even though the
        /// parameter type is PointOfInterest.
        /// </summary>
        private static string GetIconColor(PointOfInterest pin)
        {
            return pin.GetType().Name switch
            {
                "PointOfInterest" => "#6991fd",
                "ReferencePoint" => "#00e64e",
                "AssetPoint" => "#fd7768",
                _ => "#000000"
            };
        }

        /// <summary>
        /// The label is the runtime type name made readable by ChangeCamelCaseToHumanReadable, and
        /// the address is the point's Id. Both named cases give the same result, and anything
        /// matching neither, including null, yields "Unknown" for both.
        /// </summary>
        private static (string label, string address) GetLabel(PointOfInterest pointOfInterest)
        {
            return pointOfInterest switch
            {
                BRIRETO.TT.ABD.Common.DTO.Data.ReferencePoint _ => ($"{pointOfInterest.GetType().Name.ChangeCamelCaseToHumanReadable()}", pointOfInterest.Id),
                BRIRETO.TT.ABD.Common.DTO.Data.PointOfInterest _ => ($"{pointOfInterest.GetType().Name.ChangeCamelCaseToHumanReadable()}", pointOfInterest.Id),
                _ => ("Unknown", "Unknown")
            };
        }
    }
}
