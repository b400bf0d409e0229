/*
 * Builds the job data page in code: a scrolling form bound to Model, job and construction document
 * lists toggled by CurrentTab, and a bottom button bar.
 */
using TraceApp.UserControl;
using TraceApp.Resx;
using TraceApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.ViewModels;
using TraceApp.Abstract;

namespace TraceApp.Views
{
    public partial class JobDataView : TypedContentPageBase<JobDataViewModel>
    {
        /// <summary>
        /// Source of every binding here; it is set to this before any binding is made.
        /// </summary>
        private JobDataView JobDataViewPage;

        private void InitializeComponent()
        {
            JobDataViewPage = this;

            Title = AppResources.tv_jobDataTitle;

            var grid = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["background_color"],
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var gridData = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["background_color"],
                RowDefinitions = new RowDefinitionCollection(),
            };

            gridData.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridData.RowDefinitions.Add(new RowDefinition());

            var productHeader = new UserControl.ProductHeader() { Margin = 20 };
            Grid.SetRow(productHeader, 0);
            gridData.Children.Add(productHeader);

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);


            var stackLayout = new Grid
            {
                Padding = 20,
                RowSpacing = 10
            };

            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = 60 });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            EntryWithAutoComplete entryJobNumber = new EntryWithAutoComplete()
            {
                Placeholder = AppResources.tv_jobNumber,
            };
            entryJobNumber.SetBinding(GfEntry.SelectedItemProperty, new Binding("Model.SelectedJob") { Source = JobDataViewPage, Mode = BindingMode.TwoWay });
            entryJobNumber.SetBinding(GfEntry.ItemsSourceProperty, new Binding("Model.JobsList") { Source = JobDataViewPage });
            entryJobNumber.SetBinding(GfEntry.TextProperty, new Binding("Model.JobName.Model") { Source = JobDataViewPage, Mode = BindingMode.TwoWay });

            stackLayout.Children.Add(entryJobNumber);

            var validateEntrySiteName = new ValidateLabel()
            {
                Title = AppResources.tv_siteName,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(validateEntrySiteName, 1);
            validateEntrySiteName.SetBinding(ValidateLabel.TextProperty, new Binding("Model.SiteName") { Source = JobDataViewPage, Mode = BindingMode.TwoWay });
            validateEntrySiteName.IsValid = true;
            stackLayout.Children.Add(validateEntrySiteName);


            var validateEntrySketchNr = new ValidateEntry()
            {
                Title = AppResources.tv_sketchNr,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(validateEntrySketchNr, 2);
            validateEntrySketchNr.SetBinding(ValidateEntry.TextProperty, new Binding("Model.SketchNumber.Model") { Source = JobDataViewPage, Mode = BindingMode.TwoWay });
            validateEntrySketchNr.IsValid = true;
            stackLayout.Children.Add(validateEntrySketchNr);


            var validateEntrySketchItemNr = new ValidateEntry()
            {
                Title = AppResources.tv_sketchItemNumber,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(validateEntrySketchItemNr, 3);
            validateEntrySketchItemNr.SetBinding(ValidateEntry.TextProperty, new Binding("Model.SketchItemNumber.Model") { Source = JobDataViewPage, Mode = BindingMode.TwoWay });
            stackLayout.Children.Add(validateEntrySketchItemNr);



            var grid2 = new Grid();
            Grid.SetRow(grid2, 4);

            grid2.SetBinding(Grid.IsVisibleProperty, new Binding("Model.IsDeleteVisible") { Source = JobDataViewPage });

            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Button btnTabJob = new Button()
            {
                Visual = VisualMarker.Material,
                Text = AppResources.JobsDocs,
                FontSize = 12,
                CornerRadius = 0,
                TextColor = (Color)Application.Current.Resources["grey"],
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(btnTabJob, 0);
            btnTabJob.Clicked += TabJob_Clicked;

            var btnTabJobTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CurrentTab") { Source = JobDataViewPage },
                Value = "Job"
            };
            btnTabJobTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["dark_blue"] });
            btnTabJobTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            btnTabJob.Triggers.Add(btnTabJobTrigger);


            Button btnTabConstruction = new Button()
            {
                Visual = VisualMarker.Material,
                Text = AppResources.ConstructionDocs,
                FontSize = 12,
                CornerRadius = 0,
                TextColor = (Color)Application.Current.Resources["grey"],
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(btnTabConstruction, 1);
            btnTabConstruction.Clicked += TabConstruction_Clicked;

            var btnTabConstructionTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CurrentTab") { Source = JobDataViewPage },
                Value = "Construction"
            };
            btnTabConstructionTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["dark_blue"] });
            btnTabConstructionTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            btnTabConstruction.Triggers.Add(btnTabConstructionTrigger);

            grid2.Children.Add(btnTabJob);
            grid2.Children.Add(btnTabConstruction);

            stackLayout.Children.Add(grid2);


            var docsLayout = new StackLayout();
            Grid.SetRow(docsLayout, 5);
            docsLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding("Model.IsDeleteVisible") { Source = JobDataViewPage });

            var listViewDoc = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
            };

            listViewDoc.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Model.SelectedJob.DocumentUrls") { Source = JobDataViewPage });

            var listViewDocTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("CurrentTab") { Source = JobDataViewPage },
                Value = "Job"
            };
            listViewDocTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            listViewDoc.Triggers.Add(listViewDocTrigger);

            //Job Docs
            listViewDoc.SetValue(BindableLayout.ItemTemplateProperty, CreateFirstDocumentTemplate());

            //Construction Docs
            var listViewConstructionDoc = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
            };

            listViewConstructionDoc.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Model.SelectedJob.ConstructionSite.DocumentUrls") { Source = JobDataViewPage });

            var listViewConstructionDocTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("CurrentTab") { Source = JobDataViewPage },
                Value = "Construction"
            };
            listViewConstructionDocTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            listViewConstructionDoc.Triggers.Add(listViewConstructionDocTrigger);

            listViewConstructionDoc.SetValue(BindableLayout.ItemTemplateProperty, CreateSecondDocumentTemplate());

            docsLayout.Children.Add(listViewDoc);
            docsLayout.Children.Add(listViewConstructionDoc);
            stackLayout.Children.Add(docsLayout);

            scrollView.Content = stackLayout;
            gridData.Children.Add(scrollView);

            var bottomLayout = new UserControl.BottomLayout() { Margin = 20 };
            Grid.SetRow(bottomLayout, 1);
            var buttonGrid = new UserControl.ButtonGrid();


            // Reset
            var itbbtnReset = new UserControl.ImageTextButton()
            {
                DisplayPosition = 0,
                ImageSource = (string)Application.Current.Resources["Reset"],
                Text = AppResources.ib_reset
            };
            itbbtnReset.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsCancelVisible") { Source = JobDataViewPage });
            itbbtnReset.SetBinding(UserControl.ImageTextButton.ClickCommandProperty, new Binding("Model.CancelCommand") { Source = JobDataViewPage });

            buttonGrid.Children.Add(itbbtnReset);

            // Delete
            var itbbtnDelete = new UserControl.ImageTextButton()
            {
                DisplayPosition = 0,
                ImageSource = (string)Application.Current.Resources["Delete"],
                Text = AppResources.delete
            };
            itbbtnDelete.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsDeleteVisible") { Source = JobDataViewPage });
            itbbtnDelete.SetBinding(UserControl.ImageTextButton.ClickCommandProperty, new Binding("Model.DeleteCommand") { Source = JobDataViewPage });

            buttonGrid.Children.Add(itbbtnDelete);


            // ScanJob
            var itbTicketScan = new UserControl.ImageTextButton()
            {
                DisplayPosition = 1,
                ImageSource = (string)Application.Current.Resources["QrScanner"],
                Text = AppResources.ib_scanJobQr
            };
            itbTicketScan.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsScanVisible") { Source = JobDataViewPage });
            itbTicketScan.SetBinding(UserControl.ImageTextButton.ClickCommandProperty, new Binding("Model.ScanJobCommand") { Source = JobDataViewPage });

            buttonGrid.Children.Add(itbTicketScan);

            // Validate
            var itbbtnValidate = new UserControl.ImageTextButton()
            {
                DisplayPosition = 2,
                ImageSource = (string)Application.Current.Resources["ActionConfirm"],
                Text = AppResources.ib_confirmData
            };
            itbbtnValidate.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsValidVisible") { Source = JobDataViewPage });
            itbbtnValidate.SetBinding(UserControl.ImageTextButton.ClickCommandProperty, new Binding("Model.ValidateCommand") { Source = JobDataViewPage });
            itbbtnValidate.SetDynamicResource(UserControl.ImageTextButton.ImageAndTextColorProperty, "black_white");

            buttonGrid.Children.Add(itbbtnValidate);

            // LinkProduct
            var itbbtnLinkProduct = new UserControl.ImageTextButton()
            {
                DisplayPosition = 2,
                ImageSource = (string)Application.Current.Resources["LinkProduct"],
                Text = AppResources.ib_linkProduct
            };
            itbbtnLinkProduct.SetBinding(VisualElement.IsVisibleProperty, new Binding("Model.IsLinkVisible") { Source = JobDataViewPage });
            itbbtnLinkProduct.SetBinding(UserControl.ImageTextButton.ClickCommandProperty, new Binding("Model.LinkProductCommand") { Source = JobDataViewPage });
            itbbtnLinkProduct.SetDynamicResource(UserControl.ImageTextButton.ImageAndTextColorProperty, "black_white");

            buttonGrid.Children.Add(itbbtnLinkProduct);

            bottomLayout.SetValue(UserControl.BottomLayout.ButtonGridProperty, buttonGrid);

            grid.Children.Add(gridData);
            grid.Children.Add(bottomLayout);
            SetValue(ContentPageBase.FlowContentProperty, grid);
        }
    }
}
