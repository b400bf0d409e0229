/*
 * Shows the view model's pins on a map and centres the map on a stored or live position. Once the
 * model is ready, the page copies in all pins and subscribes to pin changes. Each change clears
 * the map and rebuilds every pin on the main thread. The map centres on the saved geo-position if
 * there is one, and then again on the first Position update only. Leaving the page stops the
 * compass and drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Pin = Xamarin.Forms.Maps.Pin;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(FindGeoPositionViewModel), typeof(FindGeoPositionView), FlowKey.ArrivalManualUrl)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindGeoPositionView : TypedContentPageBase<FindGeoPositionViewModel>
    {
        /// <summary>
        /// Set after the first Position-driven recentre, so later Position updates leave the map
        /// where it is.
        /// </summary>
        private bool _mapMoved = false;
        /// <summary>
        /// Has a single slot, so queued rebuilds never interleave their clear and add steps.
        /// </summary>
        private SemaphoreSlim _collectionLock = new SemaphoreSlim(1, 1);

        public FindGeoPositionView()
        {
            InitializeComponent();
        }

        public override void ModelInitialized()
        {
            base.ModelInitialized();
            AddAllPins(Model.Pins);

            // Removing the handler before adding it means a repeated ModelInitialized attaches one
            // handler, not two.
            Model.Pins.CollectionChanged -= PinsOnCollectionChanged;
            Model.Pins.CollectionChanged += PinsOnCollectionChanged;

            if (Model?.GeoPosition?.Model != null)
            {
                var position = new Position(Model.GeoPosition.Model.Latitude, Model.GeoPosition.Model.Longitude);
                GpsMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(50)));
            }
        }

        protected override void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FindGeoPositionViewModel.Position) && !_mapMoved)
            {
                var position = new Position(Model.Position.Latitude, Model.Position.Longitude);
                GpsMap.MoveToRegion(MapSpan.FromCenterAndRadius(position,
                    Distance.FromMeters(Model.Distance * 3d)));
                _mapMoved = true;
            }
        }

        private void PinsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() => { AddAllPins(Model.Pins); });
        }

        private void AddAllPins(ObservableCollection<CustomPin> pins)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _collectionLock.WaitAsync();
                    // The snapshot lets the source change during the add loop without breaking
                    // enumeration.
                    var copiedCollection = new List<Pin>(pins);
                    GpsMap.Pins.Clear();
                    foreach (var pin in copiedCollection)
                    {
                        GpsMap.Pins.Add(pin);
                    }
                }
                finally
                {
                    // Releasing in finally keeps one failed rebuild from blocking all later ones.
                    _collectionLock.Release();
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Compass.IsMonitoring)
            {
                Compass.Stop();
            }

            if (Model != null)
            {
                if (Model.Pins != null)
                {
                    // After this, pin changes no longer call into this page.
                    Model.Pins.CollectionChanged -= PinsOnCollectionChanged;
                }
            }
        }
    }
}
