/*
 * Builds the page layout in code, binding its source picker, depth entry, position readout and
 * buttons to the view model.
 */
using TraceApp.Abstract;
using TraceApp.Extensions;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.ViewModels;
using Xamarin.Forms;

namespace TraceApp.Views
{
  using Style = Xamarin.Forms.Style;

  public partial class GeoPositionView : TypedContentPageBase<GeoPositionViewModel>
  {
    private GeoPositionView GeoPositionPage;

    private void InitializeComponent()
    {
      GeoPositionPage = this;

      this.Title = AppResources.tv_geoPositionTitle;

      this.FlowContent = new Grid
      {
        RowDefinitions =
        {
          new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
          new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
          new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
        },
        BackgroundColor = (Color)Application.Current.Resources["background_color"],
        Padding = new Thickness(20),
        Children =
        {
          {
            new Grid
            {
              RowSpacing = 20,
              BackgroundColor = (Color)Application.Current.Resources["background_color"],
              RowDefinitions =
              {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
              },
              Children =
              {
                {
                  new ProductHeader() // Row 0
                  {
                    Margin = new Thickness(0, 0),
                  }, 0, 0
                },

                {
                  new Grid         // Row 1
                  {
                    RowSpacing = 10,
                    RowDefinitions =
                    {
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                      new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                    },
                    ColumnDefinitions =
                    {
                      new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                      new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    Children =
                    {
                      {
                        new EntryWithAutoComplete // Row 0
                        {
                          Placeholder = "gps_source".Translate(),
                          EntryMode = EntryMode.ComboBoxOnly // No user entries allowed
                        }.BindingContext(VisualElement.IsEnabledProperty,          $"{nameof(Model)}.{nameof(Model.IsSubmitVisible)}", source: this)
                         .BindingContext(EntryWithAutoComplete.ItemsSourceProperty,  $"{nameof(Model)}.{nameof(Model.SourceItems)}", source: this)
                         .BindingContext(EntryWithAutoComplete.SelectedItemProperty, $"{nameof(Model)}.{nameof(Model.SelectedSource)}", source: this),
                        0, 2, 0, 1
                      },

                      {
                        new ValidateEntry // Row 1
                        {
                          Title = "tv_trenchDepth".Translate(),
                          Keyboard = Keyboard.Numeric,
                          ValidateBackgroundColor = (Color)Application.Current.Resources["green"],
                        }.BindingContext(VisualElement.IsEnabledProperty, $"{nameof(Model)}.{nameof(Model.IsSubmitVisible)}", source: this)
                         .BindingContext(ValidateEntry.TextProperty,  "TrenchDepth.Model", bindingMode: BindingMode.TwoWay, converter: Application.Current.Resources["DoubleToStringConverter"])
                         .Bind(ValidateEntry.IsValidProperty, true),
                        0, 2, 1, 2
                      },

                      {
                        new Border     // Row 2
                        {
                          Padding = new Thickness(20, 15),
                          Margin = new Thickness(0, 5, 0, 0),
                          Style = (Style)Application.Current.Resources["BasicSecondaryBorderStyle"],
                          Content = new Grid
                          {
                            Margin = new Thickness(0),
                            ColumnSpacing = 10,
                            RowSpacing = 10,
                            ColumnDefinitions =
                            {
                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            },
                            RowDefinitions =
                            {
                              new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                              new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                            },
                            Children =
                            {
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Text = "tv_lat".Translate()
                                }, 0, 0
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center
                                }.BindingContext(Label.TextProperty, $"{nameof(Model.GeoPosition)}.{nameof(Model.GeoPosition.Latitude)}", stringFormat: "{0:0.000000}"),
                                1, 0
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Text = AppResources.tv_lon
                                }, 0, 1
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                }.BindingContext(Label.TextProperty, $"{nameof(Model.GeoPosition)}.{nameof(Model.GeoPosition.Longitude)}", stringFormat: "{0:0.000000}"),
                                1, 1
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Margin = new Thickness(1, 0),
                                  Text = "tv_acc".Translate()
                                }, 2, 0
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Margin = new Thickness(1, 0),
                                }.BindingContext(Label.TextProperty, $"{nameof(Model.GeoPosition)}.{nameof(Model.GeoPosition.Accuracy)}", stringFormat: "{0:#0.##}"),
                                3, 0
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Text = "NA",
                                  Margin = new Thickness(1, 0),
                                }.BindingContext(Label.IsVisibleProperty, $"{nameof(Model.GeoPosition)}.{nameof(Model.GeoPosition.Accuracy)}", converter: Application.Current.Resources["IsNullConverter"]),
                                3, 0
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center,
                                  Text = "high".Translate()
                                }.BindingContext(Label.IsVisibleProperty, nameof(Model.IsPreciseGeoPosition)),
                                2, 1
                              },
                              {
                                new Label
                                {
                                  Style = (Style)Application.Current.Resources["FindModule"],
                                  TextColor = (Color)Application.Current.Resources["black_white"],
                                  VerticalOptions = LayoutOptions.Center
                                }.BindingContext(Label.IsVisibleProperty, nameof(Model.IsPreciseGeoPosition))
                                 .BindingContext(Label.TextProperty, $"{nameof(Model.GeoPosition)}.{nameof(TraceApp.Model.PrecisePosition.Altitude)}", stringFormat: "{0:#0.##}"),
                                3, 1
                              }
                            }
                          }
                        }.BindingContext(Border.IsVisibleProperty, nameof(Model.GeoPosition), converter: Application.Current.Resources["NullToVisibilityConverter"]),
                        0, 2, 2, 3
                      },

                      {
                        new BottomLayout()  // Row 4
                        {
                          HorizontalOptions = LayoutOptions.Fill,
                          Margin = new Thickness(0),
                          VerticalOptions = LayoutOptions.Start,
                          ButtonGrid = new ButtonGrid
                          {
                            Children =
                            {
                              new ImageTextButton
                              {
                                DisplayPosition = ImageTextButton.DisplayPositions.Left,
                                ImageSource = (string)Application.Current.Resources["Find"],
                              }.BindingContext(ImageTextButton.ClickCommandProperty,   $"{nameof(Model)}.{nameof(Model.FindCommand)}", source: this)
                               .BindingContext(ImageTextButton.IsEnabledProperty,      $"{nameof(Model)}.{nameof(Model.IsFittingVisible)}", source: this)
                               .Bind(ImageTextButton.TextProperty,                     AppResources.find_text_icon),

                              new ImageTextButton
                              {
                                DisplayPosition = ImageTextButton.DisplayPositions.Center,
                                ImageSource = (string)Application.Current.Resources["Fitting"],
                              }.BindingContext(ImageTextButton.IsEnabledProperty,      $"{nameof(Model)}.{nameof(Model.IsFittingVisible)}", source: this)
                               .BindingContext(ImageTextButton.ClickCommandProperty,   $"{nameof(Model)}.{nameof(Model.FittingCommand)}", source: this)
                               .Bind(ImageTextButton.TextProperty,                     AppResources.ib_startRecord),

                              new ImageTextButton
                              {
                                DisplayPosition = ImageTextButton.DisplayPositions.Right,
                                ImageSource = (string)Application.Current.Resources["Next"],
                              }.BindingContext(ImageTextButton.ClickCommandProperty,   $"{nameof(Model)}.{nameof(Model.SubmitCommand)}", source: this)
                               .BindingContext(ImageTextButton.IsVisibleProperty,      $"{nameof(Model)}.{nameof(Model.IsSubmitVisible)}", source: this)
                               .BindThemeTextAndImageColor()
                               .Bind(ImageTextButton.TextProperty,                     AppResources.submit),

                              new ImageTextButton
                              {
                                DisplayPosition = ImageTextButton.DisplayPositions.Right,
                                ImageSource = (string)Application.Current.Resources["Delete"],
                              }.BindingContext(ImageTextButton.ClickCommandProperty,   $"{nameof(Model)}.{nameof(Model.DeleteCommand)}", source: this)
                               .BindingContext(ImageTextButton.IsVisibleProperty,      $"{nameof(Model)}.{nameof(Model.IsSubmitVisible)}", converter: Application.Current.Resources["InvertedBoolConverter"], source: this)
                               .BindThemeTextAndImageColor()
                               .Bind(ImageTextButton.TextProperty,                     AppResources.ib_delete)
                            }
                          }
                        },
                        0, 2, 4, 5
                      }
                    }
                  }, 0, 1
                }
              }
            }, 0, 1
          }
        }
      };
    }
  }
}
