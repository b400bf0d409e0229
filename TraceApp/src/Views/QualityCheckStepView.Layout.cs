/*
 * Builds the quality-check step page entirely in code: a five-row root grid holds the product
 * header, step content, bottom buttons and a loading overlay spanning every row, and every binding
 * comes from ModelBinding with the page as its source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;

using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
	using Style = Xamarin.Forms.Style;

	[FlowSequenceInfo( typeof(QualityCheckStepViewModel), typeof(QualityCheckStepView), FlowKey.LotCapsStep, false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QualityCheckStepView : TypedContentPageBase<QualityCheckStepViewModel>
	{
		public QualityCheckStepView ()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			SetBinding(TitleProperty, ModelBinding("Model.ListTitle"));

			var rootGrid = new Grid
			{
				BackgroundColor = (Color)GetStaticResource("background_color"),
				Padding = new Thickness(20),
			};
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var productHeader = new ProductHeader
			{
				Margin = new Thickness(0, 0, 0, 20),
			};
			Grid.SetRow(productHeader, 1);
			rootGrid.Children.Add(productHeader);

			// Step content
			var stepGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)GetStaticResource("background_color"),
			};
			Grid.SetRow(stepGrid, 2);
			stepGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			stepGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			stepGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			stepGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			stepGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var titleGrid = new Grid();
			Grid.SetRow(titleGrid, 0);
			Grid.SetColumnSpan(titleGrid, 3);
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var titleLabel = new Label
			{
				Style = (Style)GetStaticResource("TitleStepLabel"),
				Margin = new Thickness(5, 10),
			};
			Grid.SetColumn(titleLabel, 0);
			titleLabel.SetBinding(Label.TextProperty, ModelBinding("Model.ListTitle"));
			titleGrid.Children.Add(titleLabel);

			var statusLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(5, 0),
			};
			Grid.SetColumn(statusLayout, 1);

			var statusImage = new Image
			{
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
			};
			statusImage.SetBinding(Image.SourceProperty, ModelBinding("Model.StatusImg"));
			statusLayout.Children.Add(statusImage);

			var statusLabel = new Label
			{
				Style = (Style)GetStaticResource("MediumTitleBlack"),
				HorizontalTextAlignment = TextAlignment.Center,
			};
			statusLabel.SetBinding(Label.TextProperty, ModelBinding("Model.StatusTxt"));
			statusLabel.SetBinding(Label.TextColorProperty, ModelBinding("Model.StatusTxtColor"));
			statusLayout.Children.Add(statusLabel);

			titleGrid.Children.Add(statusLayout);
			stepGrid.Children.Add(titleGrid);

			var stepTitleLabel = new Label
			{
				Style = (Style)GetStaticResource("ListStepLabel"),
				LineBreakMode = LineBreakMode.WordWrap,
				Margin = new Thickness(5, 0),
			};
			Grid.SetColumn(stepTitleLabel, 0);
			Grid.SetRow(stepTitleLabel, 1);
			Grid.SetColumnSpan(stepTitleLabel, 3);
			stepTitleLabel.SetBinding(Label.TextProperty, ModelBinding("Model.StepTitle"));
			stepGrid.Children.Add(stepTitleLabel);

			// Reference picture
			var referenceImage = new SvgImage
			{
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true,
				DownsampleWidth = 300,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(5),
				Aspect = Aspect.AspectFit,
			};
			Grid.SetColumn(referenceImage, 0);
			Grid.SetRow(referenceImage, 2);
			referenceImage.SetValue(SvgImage.ImageSizeProperty, 80d);
			referenceImage.SetValue(SvgImage.ImageColorProperty, Color.Default);
			referenceImage.SetBinding(CachedImage.SourceProperty, ModelBinding("Model.RefPictureUrl"));
			var referenceTap = new TapGestureRecognizer();
			referenceTap.SetBinding(TapGestureRecognizer.CommandProperty, ModelBinding("Model.PictureRefClickedCommand"));
			referenceImage.GestureRecognizers.Add(referenceTap);
			stepGrid.Children.Add(referenceImage);

			// Instructions
			var instructionsScroll = new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
			};
			Grid.SetColumn(instructionsScroll, 1);
			Grid.SetRow(instructionsScroll, 2);
			Grid.SetColumnSpan(instructionsScroll, 2);

			var instructionsLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
			};
			instructionsLayout.Children.Add(CreateInstructionLabel("Model.TextStep1"));
			instructionsLayout.Children.Add(CreateInstructionLabel("Model.TextStep2"));
			instructionsLayout.Children.Add(CreateInstructionLabel("Model.TextStep3"));
			instructionsLayout.Children.Add(CreateInstructionLabel("Model.TextStep4"));
			instructionsScroll.Content = instructionsLayout;
			stepGrid.Children.Add(instructionsScroll);

			// Picture taken for the step
			var stepImage = new CachedImage
			{
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true,
				DownsampleWidth = 300,
				Margin = new Thickness(5),
				Aspect = Aspect.AspectFit,
			};
			Grid.SetRow(stepImage, 4);
			Grid.SetColumn(stepImage, 0);
			stepImage.SetBinding(CachedImage.SourceProperty, ModelBinding("Model.StepPicture"));
			stepImage.SetBinding(IsVisibleProperty, ModelBinding("Model.StepPicture", (IValueConverter)GetStaticResource("NullToVisibilityConverter")));
			var stepImageTap = new TapGestureRecognizer();
			stepImageTap.SetBinding(TapGestureRecognizer.CommandProperty, ModelBinding("Model.PictureClickedCommand"));
			stepImage.GestureRecognizers.Add(stepImageTap);
			stepGrid.Children.Add(stepImage);

			var pictureInfoLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			Grid.SetColumnSpan(pictureInfoLayout, 2);
			Grid.SetColumn(pictureInfoLayout, 1);
			Grid.SetRow(pictureInfoLayout, 4);
			pictureInfoLayout.SetBinding(IsVisibleProperty, ModelBinding("Model.PictureAuthor", (IValueConverter)GetStaticResource("NullToVisibilityConverter")));

			var pictureDateLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = (Color)GetStaticResource("black_white"),
			};
			pictureDateLabel.SetBinding(Label.TextProperty, ModelBinding("Model.PictureDate", (IValueConverter)GetStaticResource("DateTimeToStringLocalTimeConverter")));
			pictureInfoLayout.Children.Add(pictureDateLabel);

			var pictureAuthorLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = (Color)GetStaticResource("black_white"),
			};
			pictureAuthorLabel.SetBinding(Label.TextProperty, ModelBinding("Model.PictureAuthor"));
			pictureInfoLayout.Children.Add(pictureAuthorLabel);

			stepGrid.Children.Add(pictureInfoLayout);
			rootGrid.Children.Add(stepGrid);

			// Bottom buttons
			var bottomLayout = new BottomLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(5),
			};
			Grid.SetRow(bottomLayout, 3);

			var buttonGrid = new ButtonGrid();

			var syncButton = new ImageTextButton();
			syncButton.SetValue(ImageTextButton.DisplayPositionProperty, 0);
			syncButton.SetBinding(ImageTextButton.ClickCommandProperty, ModelBinding("Model.SyncStepCommand"));
			syncButton.SetBinding(IsEnabledProperty, ModelBinding("Model.PictureAuthor", (IValueConverter)GetStaticResource("NullToVisibilityConverter")));
			syncButton.ImageSource = (string)GetStaticResource("CloudSync");
			syncButton.SetValue(ImageTextButton.TextProperty, AppResources.tv_sync);
			buttonGrid.Children.Add(syncButton);

			var addPictureButton = new ImageTextButton();
			addPictureButton.SetValue(ImageTextButton.DisplayPositionProperty, 1);
			addPictureButton.SetBinding(IsEnabledProperty, ModelBinding("Model.PictureAuthor", (IValueConverter)GetStaticResource("IsNullConverter")));
			addPictureButton.SetBinding(ImageTextButton.ClickCommandProperty, ModelBinding("Model.TakePictureCommand"));
			addPictureButton.ImageSource = (string)GetStaticResource("AddPicture");
			addPictureButton.SetValue(ImageTextButton.TextProperty, AppResources.ib_addPicture);
			buttonGrid.Children.Add(addPictureButton);

			var nextButton = new ImageTextButton();
			nextButton.SetValue(ImageTextButton.DisplayPositionProperty, 2);
			nextButton.SetBinding(ImageTextButton.ClickCommandProperty, ModelBinding("Model.GoNextCommand"));
			nextButton.ImageSource = (string)GetStaticResource("Next");
			nextButton.SetDynamicResource(ImageTextButton.ImageAndTextColorProperty, "black_white");
			nextButton.SetValue(ImageTextButton.TextProperty, AppResources.ib_next);
			buttonGrid.Children.Add(nextButton);

			bottomLayout.SetValue(BottomLayout.ButtonGridProperty, buttonGrid);
			rootGrid.Children.Add(bottomLayout);

			// Waiting overlay
			var waiter = new Waiter
			{
				VerticalOptions = LayoutOptions.Fill,
			};
			Grid.SetRowSpan(waiter, 5);
			Grid.SetColumn(waiter, 0);
			Grid.SetRow(waiter, 0);
			waiter.SetValue(Waiter.WaitTitleProperty, AppResources.please_wait);
			waiter.SetBinding(IsVisibleProperty, ModelBinding("Model.IsLoading"));
			rootGrid.Children.Add(waiter);

			SetValue(ContentPageBase.FlowContentProperty, rootGrid);
		}

		private Label CreateInstructionLabel(string path)
		{
			var label = new Label
			{
				Style = (Style)GetStaticResource("ListInstructionLabel"),
			};
			label.SetBinding(Label.TextProperty, ModelBinding(path));
			return label;
		}

		/// <summary>
		/// Paths resolve against the page itself, so each one reaches its data through the Model
		/// property.
		/// </summary>
		private Binding ModelBinding(string path, IValueConverter converter = null)
		{
			return new Binding(path, converter: converter, source: this);
		}

		private object GetStaticResource(string key)
		{
			// Page resources take precedence over application resources with the same key.
			if (Resources != null && Resources.TryGetValue(key, out object value))
				return value;

			return Application.Current.Resources[key];
		}
	}
}
