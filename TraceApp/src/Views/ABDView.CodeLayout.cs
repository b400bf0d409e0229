/*
 * Builds the page's interface in code: InitializeComponent fills a page-level resource dictionary,
 * then assembles a pull-to-refresh list, a notice panel, three bottom buttons and a download
 * overlay, each bound to Model properties on the page itself.
 */
using System.Collections.Generic;
using LanriVex;
using Plugin.Permissions.Abstractions;
using TraceApp.Abstract;
using TraceApp.Business.Services;
using TraceApp.Converter.NumberConverters;
using TraceApp.Extensions;
using TraceApp.Interfaces;
using TraceApp.ModelView;
using TraceApp.Resources;
using TraceApp.Resx;
using TraceApp.UserControl;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TraceApp.Views
{
    public partial class ABDView : ContentPageBase, IInterAppView
    {
        #region Constructors and Destructors

        public ABDView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Missing keys yield null, so the casts at call sites give null styles or images
            // instead of throwing.
            return null;
        }

        private void InitializeComponent()
        {
            ABDViewName = this;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.MergedDictionaries.Add(new Icons());
            resources.MergedDictionaries.Add(new MainResources());

            var horizontalDivider = new Style(typeof(BoxView));
            horizontalDivider.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            horizontalDivider.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource("black_white") });
            horizontalDivider.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            horizontalDivider.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 1d });
            resources.Add("HorizontalDivider", horizontalDivider);

            var buttonGridStyle = new Style(typeof(Grid));
            buttonGridStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            buttonGridStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("background_color") });
            buttonGridStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            buttonGridStyle.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0d, 15d) });
            resources.Add("ButtonGridStyle", buttonGridStyle);

            resources.Add("SwipeViewItemMargin", 5d);
            resources.Add("SwipeViewItemLargeMargin", 20d);
            resources.Add("ImageSize", 32d);
            resources.Add("ButtonImageSize", 40d);
            resources.Add("ImageMargin", new Thickness(8d, 0d, 8d, 0d));

            var swipeDeleteButtonSizeConverter = new SwipeDeleteButtonMarginConverter
            {
                SizeWhenSmall = (double)resources["SwipeViewItemMargin"],
                SizeWhenLarge = (double)resources["SwipeViewItemLargeMargin"]
            };
            resources.Add("SwipeDeleteButtonSizeConverter", swipeDeleteButtonSizeConverter);

            Title = AppResources.abd_page_title;

            var invertedBoolConverter = (IValueConverter)GetStaticResource("InvertedBoolConverter");

            // Root layout
            var rootGrid = new Grid();
            rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "background_color");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var contentGrid = new Grid { VerticalOptions = LayoutOptions.Fill };
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // List of drawings
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("Model.IsRefreshingList", BindingMode.OneWay, source: this));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("Model.RefreshCommand", source: this));

            var collectionView = new CollectionView
            {
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0d, 5d, 0d, 0d),
                SelectionMode = SelectionMode.None
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Model.ABDItemList", source: this));
            collectionView.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsNoData", converter: invertedBoolConverter, source: this));
            collectionView.ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate);

            refreshView.Content = collectionView;
            contentGrid.Children.Add(refreshView);

            // No data / no access notice
            var noticeBorder = new Border
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20d, 20d, 20d, 90d)
            };
            Grid.SetRow(noticeBorder, 0);
            Grid.SetRowSpan(noticeBorder, 2);
            noticeBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.RefreshingNoDataOrNoAccess", source: this));
            noticeBorder.Style = (Style)GetStaticResource("BasicSecondaryBorderStyle");

            var noticeGrid = new Grid
            {
                Padding = new Thickness(30d),
                VerticalOptions = LayoutOptions.Center
            };
            noticeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noticeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noticeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            noticeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var noticeImage = new SvgImage
            {
                Margin = new Thickness(0d, 0d, 0d, 10d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(noticeImage, 0);
            noticeImage.SetDynamicResource(SvgImage.ImageColorProperty, "black_white");
            noticeImage.SetValue(SvgImage.ImageSizeProperty, 50d);
            noticeImage.ImageSource = (string)GetStaticResource("ReferencePoint");
            noticeGrid.Children.Add(noticeImage);

            var noDataLabel = new Label
            {
                Text = AppResources.tv_noABDrawing,
                Style = (Style)GetStaticResource("WorkTitleBlack"),
                FontSize = 14d,
                Margin = new Thickness(40d, 0d),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(noDataLabel, 1);
            noDataLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.DisplayNoData", source: this));
            noticeGrid.Children.Add(noDataLabel);

            var noAccessLabel = new Label
            {
                Text = AppResources.tv_noABDAccessToPhone,
                Style = (Style)GetStaticResource("WorkTitleBlack"),
                FontSize = 14d,
                Margin = new Thickness(40d, 10d),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(noAccessLabel, 2);
            noAccessLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsAccessGranted", converter: invertedBoolConverter, source: this));
            noticeGrid.Children.Add(noAccessLabel);

            var activityIndicator = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                Margin = new Thickness(50d, 10d, 50d, 0d),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(activityIndicator, 3);
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsRefreshing", source: this));
            noticeGrid.Children.Add(activityIndicator);

            noticeBorder.Content = noticeGrid;
            contentGrid.Children.Add(noticeBorder);

            // Bottom buttons
            var bottomLayout = new BottomLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(20d)
            };
            Grid.SetRow(bottomLayout, 1);

            var buttonGrid = new ButtonGrid();

            var addButton = new ImageTextButton();
            addButton.SetValue(ImageTextButton.DisplayPositionProperty, 0);
            addButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.GoToNewABDCommand", source: this));
            addButton.ImageSource = (string)GetStaticResource("Add");
            addButton.SetValue(ImageTextButton.TextProperty, AppResources.add_abd);
            buttonGrid.Children.Add(addButton);

            var retrieveButton = new ImageTextButton();
            retrieveButton.SetValue(ImageTextButton.DisplayPositionProperty, 1);
            retrieveButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.RetrieveAbdCommand", source: this));
            retrieveButton.ImageSource = (string)GetStaticResource("ManageSearch");
            retrieveButton.SetValue(ImageTextButton.TextProperty, AppResources.retrieve_abd);
            buttonGrid.Children.Add(retrieveButton);

            var deleteAllButton = new ImageTextButton();
            deleteAllButton.SetValue(ImageTextButton.DisplayPositionProperty, 2);
            deleteAllButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("Model.HasData", source: this));
            deleteAllButton.SetBinding(ImageTextButton.ClickCommandProperty, new Binding("Model.DeleteAllCommand", source: this));
            deleteAllButton.ImageSource = (string)GetStaticResource("Delete");
            deleteAllButton.SetDynamicResource(ImageTextButton.ImageAndTextColorProperty, "black_white");
            deleteAllButton.SetValue(ImageTextButton.TextProperty, AppResources.delete_all);
            buttonGrid.Children.Add(deleteAllButton);

            bottomLayout.SetValue(BottomLayout.ButtonGridProperty, buttonGrid);
            contentGrid.Children.Add(bottomLayout);

            rootGrid.Children.Add(contentGrid);

            // Download overlay
            var waiter = new Waiter();
            Grid.SetRow(waiter, 0);
            Grid.SetRowSpan(waiter, 2);
            waiter.SetValue(Waiter.WaitTitleProperty, AppResources.download_in_progress);
            waiter.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsLoading", source: this));
            rootGrid.Children.Add(waiter);

            Content = rootGrid;
        }

        #endregion
    }
}
