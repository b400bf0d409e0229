/*
 * Page for the quality-check flow that shares a QualityCheckViewModel with its XAML, hands that
 * view model direct references to two named controls, and builds in code the card shown for one
 * quality-check step. The card is a bordered three-column grid holding a picture, a centre block
 * with either the step name or the picture's date and author, and a status icon. Its child
 * bindings resolve against the item the card is bound to, while its tap command is resolved
 * against the page. Style values are looked up on the page first and then application-wide.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using FFImageLoading.Forms;
using TraceApp.ViewModels;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.UserControl;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(QualityCheckViewModel), typeof(QualityCheckView), FlowKey.QCFlow, stopQR_Scan_Event: true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckView : Abstract.TypedContentPageBase<QualityCheckViewModel>
    {
        public QualityCheckView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the XAML's list view and gallery button to the view model, so it can act on those
        /// controls directly.
        /// </summary>
        protected override void OnTypedBindingContext()
        {
            ViewModel.ListView = ViewModelListView;
            ViewModel.GalleryButton = Gallery_Button;
        }

        /// <summary>
        /// Page resources win over application resources with the same key. On a miss in both, null
        /// comes back: the (string) and (Style) casts below pass that null on, but the (Color)
        /// unboxing cast throws.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private View CreateQcStepItem()
        {
            // Columns are 80 units for the picture, the remaining width for the text block and 50
            // units for the status icon.
            var grid = new Grid
            {
                Padding = new Thickness(10, 10),
                Margin = new Thickness(0, 0),
                BackgroundColor = (Color)GetResource("list_view_background")
            };
            grid.SetValue(TraceApp.Effects.RoundCornersEffect.CornerRadiusProperty, 5);
            grid.SetValue(TouchEffect.NativeAnimationProperty, true);
            // The binding source is the page itself, so "Model.QcStepCommand" is read from the
            // page, not from the step item the card is bound to.
            grid.SetBinding(TouchEffect.CommandProperty, new Binding("Model.QcStepCommand", source: this));
            // The "." path passes the card's own binding context, the step item, as the command
            // parameter.
            grid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // Like the text block and the status icon, the picture is input-transparent, so taps
            // fall through to the grid's TouchEffect.
            var pictureImage = new SvgImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            Grid.SetColumn(pictureImage, 0);
            // A 55-unit image leaves room inside the 80-unit first column.
            pictureImage.SetValue(SvgImage.ImageSizeProperty, 55d);
            pictureImage.SetValue(SvgImage.ImageColorProperty, Color.Default);
            pictureImage.SetBinding(CachedImage.SourceProperty, "PictureUrl");
            grid.Children.Add(pictureImage);

            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(infoStack, 1);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (string)GetResource("AppFontRegular"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("TitleBlack")
            };
            nameLabel.SetBinding(Label.TextProperty, "QcStep.Name");
            // This and the picture-info grid's visibility both come from PictureAuthor through two
            // different converters, so the name and the picture details change together when the
            // author is set or cleared.
            nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PictureAuthor", converter: (IValueConverter)GetResource("IsNullConverter")));
            infoStack.Children.Add(nameLabel);

            var pictureInfoGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            pictureInfoGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("PictureAuthor", converter: (IValueConverter)GetResource("NullToVisibilityConverter")));

            var dateLabel = new Label
            {
                FontFamily = (string)GetResource("AppFontRegular"),
                Style = (Style)GetResource("TitleBlack"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The date sits in row 0, above the author in row 1.
            Grid.SetRow(dateLabel, 0);
            dateLabel.SetBinding(Label.TextProperty, new Binding("PictureDate", converter: (IValueConverter)GetResource("DateTimeToStringLocalTimeConverter")));
            pictureInfoGrid.Children.Add(dateLabel);

            var authorLabel = new Label
            {
                FontFamily = (string)GetResource("AppFontRegular"),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)GetResource("TitleBlack")
            };
            Grid.SetRow(authorLabel, 1);
            authorLabel.SetBinding(Label.TextProperty, "PictureAuthor");
            pictureInfoGrid.Children.Add(authorLabel);

            infoStack.Children.Add(pictureInfoGrid);
            grid.Children.Add(infoStack);

            var statusImage = new SvgImage
            {
                InputTransparent = true,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusImage, 2);
            statusImage.SetBinding(CachedImage.SourceProperty, "PictureStatus");
            // AspectFit keeps the icon's proportions inside the 50-unit column, less its 10-unit
            // left margin.
            statusImage.SetValue(CachedImage.AspectProperty, Aspect.AspectFit);
            grid.Children.Add(statusImage);

            // The border, not the grid, is the root that is returned, so the grid and its bindings
            // take their binding context from wherever the border is placed.
            var border = new Border
            {
                Style = (Style)GetResource("BasicSecondaryBorderStyle"),
                Content = grid
            };
            return border;
        }
    }
}
