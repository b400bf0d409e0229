/*
 * Builds the GPS measurement page in code, binding its parts to the page's Model; while
 * Model.IsLoading is true, a full-page waiting overlay with a cancel button covers the header,
 * coordinates, map and buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.Model;
using TraceApp.Utils;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.UserControl;

namespace TraceApp.Views
{
    using Style = Xamarin.Forms.Style;

    public partial class GpsMeasurementView : TypedContentPageBase<GpsMeasurementViewModel>
    {
        private object GetResource(string key)
        {
            // Page resources take precedence; otherwise the application-wide dictionary is used.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            Title = AppResources.ib_startRecord;

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.BackgroundColor = (Color)GetResource("background_color");
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header
            var productHeader = new ProductHeader { Margin = new Thickness(0, 10, 0, 0) };
            productHeader.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.IsLoading", converter: (IValueConverter)GetResource("InvertedBoolConverter"), source: this));
            Grid.SetRow(productHeader, 0);
            mainGrid.Children.Add(productHeader);

            // Position panel
            var positionGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(positionGrid, 1);
            positionGrid.BackgroundColor = (Color)GetResource("background_color");
            positionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            positionGrid.RowDefinitions.Add(new RowDefinition());

            var positionContentGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(positionContentGrid, 1);
            positionContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            positionContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            positionContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            positionContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new Label
            {
                Margin = new Thickness(10, 10, 10, 5),
                Text = AppResources.gps_title_fitting,
                Style = (Style)GetResource("TitleBlack"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            positionContentGrid.Children.Add(titleLabel);

            var border = new Border();
            Grid.SetRow(border, 1);
            border.Style = (Style)GetResource("BasicSecondaryBorderStyle");
            border.Margin = new Thickness(10, 0);

            var coordinatesGrid = new Grid { RowSpacing = 0, Padding = new Thickness(10) };
            coordinatesGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.GeoPosition.Model", converter: (IValueConverter)GetResource("NullToVisibilityConverter"), source: this));
            coordinatesGrid.ColumnDefinitions.Add(new ColumnDefinition());
            coordinatesGrid.ColumnDefinitions.Add(new ColumnDefinition());
            coordinatesGrid.ColumnDefinitions.Add(new ColumnDefinition());
            coordinatesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Latitude
            var latitudeLayout = new StackLayout
            {
                Padding = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(latitudeLayout, 0);
            var latitudeCaption = new Label { Margin = new Thickness(2, 0) };
            latitudeCaption.TextColor = (Color)GetResource("black_white");
            latitudeCaption.Text = AppResources.tv_lat;
            latitudeCaption.Style = (Style)GetResource("FindModule");
            latitudeCaption.VerticalOptions = LayoutOptions.Center;
            latitudeLayout.Children.Add(latitudeCaption);
            var latitudeValue = new Label { Margin = new Thickness(1, 0) };
            latitudeValue.TextColor = (Color)GetResource("black_white");
            latitudeValue.SetBinding(Label.TextProperty,
                new Binding("Model.GeoPosition.Model.Latitude", stringFormat: "{0:#0.####}", source: this));
            latitudeValue.Style = (Style)GetResource("FindModule");
            latitudeValue.VerticalOptions = LayoutOptions.Center;
            latitudeLayout.Children.Add(latitudeValue);
            coordinatesGrid.Children.Add(latitudeLayout);

            // Longitude
            var longitudeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(longitudeLayout, 1);
            var longitudeCaption = new Label { Margin = new Thickness(2, 0) };
            longitudeCaption.TextColor = (Color)GetResource("black_white");
            longitudeCaption.Text = AppResources.tv_lon;
            longitudeCaption.Style = (Style)GetResource("FindModule");
            longitudeCaption.VerticalOptions = LayoutOptions.Center;
            longitudeLayout.Children.Add(longitudeCaption);
            var longitudeValue = new Label { Margin = new Thickness(1, 0) };
            longitudeValue.TextColor = (Color)GetResource("black_white");
            longitudeValue.SetBinding(Label.TextProperty,
                new Binding("Model.GeoPosition.Model.Longitude", stringFormat: "{0:#0.####}", source: this));
            longitudeValue.Style = (Style)GetResource("FindModule");
            longitudeValue.VerticalOptions = LayoutOptions.Center;
            longitudeLayout.Children.Add(longitudeValue);
            coordinatesGrid.Children.Add(longitudeLayout);

            // Accuracy
            var accuracyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(accuracyLayout, 2);
            var accuracyCaption = new Label { Margin = new Thickness(2, 0) };
            accuracyCaption.TextColor = (Color)GetResource("black_white");
            accuracyCaption.Text = AppResources.tv_acc;
            accuracyCaption.Style = (Style)GetResource("FindModule");
            accuracyCaption.VerticalOptions = LayoutOptions.Center;
            accuracyLayout.Children.Add(accuracyCaption);
            var accuracyValue = new Label { Margin = new Thickness(1, 0) };
            accuracyValue.TextColor = (Color)GetResource("black_white");
            accuracyValue.SetBinding(Label.TextProperty,
                new Binding("Model.GeoPosition.Model.Accuracy", stringFormat: "{0:#0.##}", source: this));
            accuracyValue.Style = (Style)GetResource("FindModule");
            accuracyValue.VerticalOptions = LayoutOptions.Center;
            accuracyLayout.Children.Add(accuracyValue);
            var accuracyMissing = new Label { Margin = new Thickness(1, 0), Text = "NA" };
            accuracyMissing.TextColor = (Color)GetResource("black_white");
            accuracyMissing.Style = (Style)GetResource("FindModule");
            accuracyMissing.VerticalOptions = LayoutOptions.Center;
            accuracyMissing.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.GeoPosition.Model.Accuracy", converter: (IValueConverter)GetResource("IsNullConverter"), source: this));
            accuracyLayout.Children.Add(accuracyMissing);
            coordinatesGrid.Children.Add(accuracyLayout);

            border.Content = coordinatesGrid;
            positionContentGrid.Children.Add(border);
            positionGrid.Children.Add(positionContentGrid);
            mainGrid.Children.Add(positionGrid);

            // Map
            var map = new CustomMap { Margin = new Thickness(0, 5) };
            Grid.SetRow(map, 2);
            map.SetBinding(CustomMap.CanSetManualGPSProperty, new Binding("Model.IsManualGPS", source: this));
            map.SetBinding(CustomMap.CommandProperty, new Binding("Model.GetPositionCommand", source: this));
            map.HorizontalOptions = LayoutOptions.Fill;
            map.VerticalOptions = LayoutOptions.Fill;
            map.SetBinding(CustomMap.PositionProperty, new Binding("Model.GeoPosition.Model", source: this));
            map.SetBinding(CustomMap.TypeMapProperty, new Binding("Model.TypeMap", source: this));
            map.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.IsLoading", converter: (IValueConverter)GetResource("InvertedBoolConverter"), source: this));
            mainGrid.Children.Add(map);

            // Bottom buttons
            var bottomLayout = new BottomLayout();
            Grid.SetRow(bottomLayout, 3);
            Grid.SetColumn(bottomLayout, 0);
            bottomLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.IsLoading", converter: (IValueConverter)GetResource("InvertedBoolConverter"), source: this));
            bottomLayout.HorizontalOptions = LayoutOptions.Fill;
            bottomLayout.Margin = new Thickness(20, 0, 20, 5);
            bottomLayout.VerticalOptions = LayoutOptions.Start;

            var buttonGrid = new ButtonGrid();

            var switchModeButton = new ImageTextButton();
            switchModeButton.SetValue(ImageTextButton.DisplayPositionProperty, 0);
            switchModeButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.ChangeMapTypeCommand", source: this));
            switchModeButton.ImageSource = (string)GetResource("SwitchMap");
            switchModeButton.SetValue(ImageTextButton.TextProperty, AppResources.ib_switchMode);
            buttonGrid.Children.Add(switchModeButton);

            var submitButton = new ImageTextButton();
            submitButton.SetValue(ImageTextButton.DisplayPositionProperty, 1);
            submitButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsSubmitVisible", source: this));
            submitButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.SubmitCommand", source: this));
            submitButton.ImageSource = (string)GetResource("Confirm");
            submitButton.SetValue(ImageTextButton.TextProperty, AppResources.submit);
            buttonGrid.Children.Add(submitButton);

            var refreshButton = new ImageTextButton();
            refreshButton.SetValue(ImageTextButton.DisplayPositionProperty, 1);
            refreshButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Model.IsSubmitVisible", converter: (IValueConverter)GetResource("InvertedBoolConverter"), source: this));
            refreshButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.RefreshCommand", source: this));
            refreshButton.ImageSource = (string)GetResource("Refresh");
            refreshButton.SetValue(ImageTextButton.TextProperty, AppResources.ib_refreshMap);
            buttonGrid.Children.Add(refreshButton);

            bottomLayout.SetValue(BottomLayout.ButtonGridProperty, buttonGrid);
            mainGrid.Children.Add(bottomLayout);

            // Waiting overlay
            var loadingGrid = new Grid();
            Grid.SetRow(loadingGrid, 0);
            Grid.SetRowSpan(loadingGrid, 4);
            Grid.SetColumn(loadingGrid, 0);
            loadingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsLoading", source: this));
            loadingGrid.BackgroundColor = (Color)GetResource("background_color");
            loadingGrid.RowDefinitions.Add(new RowDefinition());
            loadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var waiter = new Waiter();
            Grid.SetRow(waiter, 0);
            Grid.SetRowSpan(waiter, 2);
            waiter.SetValue(Waiter.WaitTitleProperty, AppResources.gps_searching);
            loadingGrid.Children.Add(waiter);

            var cancelGrid = new Grid { Margin = new Thickness(20, 20, 20, 20) };
            Grid.SetRow(cancelGrid, 1);

            var cancelBottomLayout = new BottomLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            var cancelButtonGrid = new ButtonGrid();
            var cancelButton = new ImageTextButton();
            cancelButton.SetValue(ImageTextButton.DisplayPositionProperty, 0);
            cancelButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(20, 0));
            cancelButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.CancelCommand", source: this));
            cancelButton.ImageSource = (string)GetResource("Cancel");
            cancelButton.SetDynamicResource(ImageTextButton.ImageAndTextColorProperty, "black_white");
            cancelButton.SetValue(ImageTextButton.TextProperty, AppResources.cancel);
            cancelButtonGrid.Children.Add(cancelButton);
            cancelBottomLayout.SetValue(BottomLayout.ButtonGridProperty, cancelButtonGrid);
            cancelGrid.Children.Add(cancelBottomLayout);
            loadingGrid.Children.Add(cancelGrid);
            mainGrid.Children.Add(loadingGrid);

            SetValue(ContentPageBase.FlowContentProperty, mainGrid);
        }
    }
}
