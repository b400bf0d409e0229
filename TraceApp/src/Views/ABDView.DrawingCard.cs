/*
 * Builds, in code, the view tree for one drawing card in a list: a bordered, rounded card that
 * wraps a swipe view whose content shows bound drawing details and whose right-side swipe actions
 * run commands from the item's binding context. CreateDrawingItemView puts the tree together, and
 * CreateSwipeItem, CreateDetailLabel and CreateNotComputedLabel each build one styled piece.
 * Styles, converters, sizes and image keys are looked up through FindResource, which checks the
 * page's resources first and the application's second. Every binding is a bare path, so it
 * resolves against whatever binding context the returned view is given.
 */
using Dranelia_XamarinWidgets.Dialog;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Effects;
using TraceApp.Enumerator;
using TraceApp.Helpers;
using TraceApp.Model;
using TraceApp.Parser;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Resources;
using TraceApp.Pdf;
using TorviTra.Xamarin.Essentials;
using Xamarin.Essentials;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDView : ContentPageBase
    {
        public ABDView()
        {
            // Loads the page's XAML, which fills the page resource dictionary that FindResource
            // searches first.
            InitializeComponent();
        }

        /// <summary>
        /// The page dictionary wins over the application dictionary for the same key. The
        /// application indexer throws KeyNotFoundException if neither holds the key, and callers
        /// cast the result directly, so a value of the wrong type throws InvalidCastException.
        /// </summary>
        private object FindResource(string key)
        {
            return this.Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns a new tree on each call, nested as root grid, border, card grid, swipe view,
        /// content grid and details grid, plus a date stack inside the details grid.
        /// </summary>
        private View CreateDrawingItemView()
        {
            // Delete has no visibility binding and is always offered; character wrap lets its
            // caption break mid-word in the narrow item.
            var deleteItem = CreateSwipeItem(Color.Red, "DeleteCommand", "Delete", AppResources.delete, LineBreakMode.CharacterWrap);

            var mapItem = CreateSwipeItem(Color.FromHex("#4DB6AC"), "MapCommand", "Pin", AppResources.map);
            // Map, sketch and assets appear only while the bound IsComputedAndLocked is true, the
            // opposite condition to the not-computed badges.
            mapItem.SetBinding(VisualElement.IsVisibleProperty, "IsComputedAndLocked");

            var documentsItem = CreateSwipeItem(Color.FromHex("#00BCD4"), "DocumentsCommand", "Document", AppResources.documents_short);
            // Both documents items bind the same command but are set hidden with no binding, so
            // nothing in this method ever shows them.
            documentsItem.IsVisible = false;

            var sketchItem = CreateSwipeItem(Color.FromHex("#81D4FA"), "PlanABDCommand", "Plan", AppResources.sketch);
            sketchItem.SetBinding(VisualElement.IsVisibleProperty, "IsComputedAndLocked");

            var secondDocumentsItem = CreateSwipeItem(Color.FromHex("#00BCD4"), "DocumentsCommand", "Document", AppResources.documents_short);
            secondDocumentsItem.IsVisible = false;

            var assetsItem = CreateSwipeItem(Color.FromHex("#03A9F4"), "AssetListABDCommand", "Assets", AppResources.assets);
            assetsItem.SetBinding(VisualElement.IsVisibleProperty, "IsComputedAndLocked");

            // Right items are laid out in the order listed here, with delete first.
            var swipeView = new SwipeView
            {
                StyleId = "SwipeView",
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                RightItems = new SwipeItems { deleteItem, mapItem, documentsItem, sketchItem, secondDocumentsItem, assetsItem }
            };
            swipeView.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            // Each card's swipe end is routed to the page's SwipeView_OnSwipeEnded handler.
            swipeView.SwipeEnded += SwipeView_OnSwipeEnded;

            var contentGrid = new Grid { Margin = new Thickness(0) };
            contentGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "list_view_shadow_enabled_background");
            contentGrid.SetValue(TouchEffect.PressedAnimationDurationProperty, 800);
            contentGrid.SetValue(TouchEffect.PulseCountProperty, -1);
            contentGrid.SetValue(TouchEffect.NativeAnimationProperty, true);
            // The touch command receives this card's own SwipeView as its parameter, so
            // ClickCommand can act on the swipe view that was tapped.
            contentGrid.SetValue(TouchEffect.CommandParameterProperty, swipeView);
            contentGrid.SetBinding(TouchEffect.CommandProperty, "ClickCommand");
            // Column 0 takes a star share and column 1 sizes to its content; row 1 is fixed at one
            // unit high, and only row 0, column 0 is filled here.
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition());
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var detailsGrid = new Grid
            {
                Margin = new Thickness(15, 10),
                RowSpacing = 0,
                ColumnSpacing = 20
            };
            Grid.SetRow(detailsGrid, 0);
            Grid.SetColumn(detailsGrid, 0);
            // Seven auto-height rows: the bound labels use rows 0 to 4, and the date stack spans
            // rows 1 to 5.
            for (var i = 0; i < 7; i++)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var drawingNameLabel = CreateDetailLabel("DrawingName", 0, "TitleBlack");
            drawingNameLabel.FontAttributes = FontAttributes.Bold;
            detailsGrid.Children.Add(drawingNameLabel);
            detailsGrid.Children.Add(CreateDetailLabel("InstallerName", 1, "ViewCellTextBlack"));
            detailsGrid.Children.Add(CreateDetailLabel("JobNumber", 2, "ViewCellTextBlack"));
            detailsGrid.Children.Add(CreateDetailLabel("ConstructionSite", 3, "ViewCellTextBlack"));
            detailsGrid.Children.Add(CreateDetailLabel("NumberPointsInDrawingString", 4, "ViewCellTextBlack"));
            // Both badges go to row 0, column 1, right of the drawing name; one has fixed English
            // text and the other uses localized text.
            detailsGrid.Children.Add(CreateNotComputedLabel("Not computed"));
            detailsGrid.Children.Add(CreateNotComputedLabel(AppResources.not_computed));

            var dateLayout = new StackLayout
            {
                Spacing = 5,
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(dateLayout, 1);
            Grid.SetRow(dateLayout, 1);
            // A span of 5 starting at row 1 covers rows 1 to 5, beside the installer through
            // points lines and below the badge cell.
            Grid.SetRowSpan(dateLayout, 5);

            var dateLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                Style = (Style)FindResource("ViewCellTextBlack")
            };
            // CreatedDate is bound twice through two converters: this label shows the date part
            // and the bold label below shows the time part.
            dateLabel.SetBinding(Label.TextProperty, new Binding("CreatedDate", converter: (IValueConverter)FindResource("DateTimeDateOnlyConverter")));
            dateLayout.Children.Add(dateLabel);

            var timeLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)FindResource("ViewCellTextBlack")
            };
            timeLabel.SetBinding(Label.TextProperty, new Binding("CreatedDate", converter: (IValueConverter)FindResource("DateTimeTimeOnlyConverter")));
            dateLayout.Children.Add(timeLabel);

            detailsGrid.Children.Add(dateLayout);
            contentGrid.Children.Add(detailsGrid);
            swipeView.Content = contentGrid;

            var cardGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // Uses the same corner radius and background key as the swipe view, so the inner and
            // outer edges match.
            cardGrid.SetValue(RoundCornersEffect.CornerRadiusProperty, 10);
            cardGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "list_view_shadow_enabled_background");
            cardGrid.Children.Add(swipeView);

            var border = new Border
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                Content = cardGrid
            };
            // A dynamic resource, so the border style follows later changes to BasicBorderStyle.
            border.SetDynamicResource(VisualElement.StyleProperty, "BasicBorderStyle");

            // Padding on the outer grid gives each card 10 units of space on every side.
            var rootGrid = new Grid { Padding = new Thickness(10) };
            rootGrid.Children.Add(border);
            return rootGrid;
        }

        /// <summary>
        /// Builds one swipe action as a white icon above a white bold caption on the given
        /// background. imageKey names a resource holding the icon source string, and ImageSize must
        /// be stored as a double or the cast throws.
        /// </summary>
        private SwipeItemView CreateSwipeItem(Color backgroundColor, string commandPath, string imageKey, string text, LineBreakMode lineBreakMode = LineBreakMode.WordWrap)
        {
            var image = new SvgImage
            {
                ImageSize = (double)FindResource("ImageSize"),
                Margin = (Thickness)FindResource("ImageMargin"),
                ImageSource = (string)FindResource(imageKey)
            };
            image.SetValue(SvgImage.ImageColorProperty, Color.White);

            var label = new Label
            {
                Text = text,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = lineBreakMode,
                HorizontalOptions = LayoutOptions.Center
            };

            var layout = new StackLayout
            {
                Margin = (Thickness)FindResource("SwipeViewItemMargin"),
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(image);
            layout.Children.Add(label);

            var grid = new Grid { VerticalOptions = LayoutOptions.Fill };
            grid.Children.Add(layout);

            var item = new SwipeItemView
            {
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = backgroundColor,
                Content = grid
            };
            // The command is bound by path, so it comes from the card's binding context rather
            // than from this page.
            item.SetBinding(SwipeItemView.CommandProperty, commandPath);
            return item;
        }

        /// <summary>
        /// Places a label in column 0 at the given row and binds its text to the given path; its
        /// look comes entirely from the style key.
        /// </summary>
        private Label CreateDetailLabel(string path, int row, string styleKey)
        {
            var label = new Label { Style = (Style)FindResource(styleKey) };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Builds a blue, pill-shaped badge in column 1, row 0 that shows the given text.
        /// </summary>
        private Label CreateNotComputedLabel(string text)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("#2196F3"),
                Padding = new Thickness(10, 5),
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                Text = text,
                TextColor = Color.White
            };
            label.SetValue(RoundCornersEffect.CornerRadiusProperty, 20);
            Grid.SetColumn(label, 1);
            Grid.SetRow(label, 0);
            Grid.SetRowSpan(label, 1);
            // The inverted converter shows the badge only while IsComputedAndLocked is false. For
            // example, a drawing that is not yet computed shows the badge and hides the map,
            // sketch and assets swipe items.
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsComputedAndLocked", converter: (IValueConverter)FindResource("InvertedBoolConverter")));
            return label;
        }
    }
}
