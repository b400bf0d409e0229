/*
 * Builds the app-wide resource dictionary in code: value converters, fonts, colors, shared styles
 * and a product item template, with many colors set through DynamicResource keys.
 */
using System.Collections.Generic;
using Sharpnado.Shades;
using Syncfusion.XForms.ComboBox;
using TraceApp.Converter;
using TraceApp.Converter.BoolConverters;
using TraceApp.Converter.ColorConverters;
using TraceApp.Converter.DateTimeConverter;
using TraceApp.Converter.NumberConverters;
using TraceApp.Converter.StyleConverters;
using TraceApp.ViewModels;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TraceApp.Resources
{
    public partial class MainResources : ResourceDictionary
    {
        /// <summary>
        /// Order matters: the sync image converter reads SyncSuccess and SyncFailed from this
        /// dictionary while being built, so those keys must already resolve by then.
        /// </summary>
        private void InitializeComponent()
        {
            MergedDictionaries.Add(new Icons());

            #region Converters
            Add("FlowSequenceGridDefinitionConverter", new FlowSequenceGridDefinitionConverter());
            Add("EnumFlagVisibilityConverter", new EnumFlagVisibilityConverter());
            Add("DisplayWhenNotNullOrEmptyConverter", new DisplayWhenNotNullorEmptyConverter());
            Add("ShadowEnabledStyle", new ShadowEnabledStyle());
            Add("DisplayWhenListEmptyConverter", new DisplayWhenListEmptyConverter());
            Add("CircleBorderSizeConverter", new CircleBorderSizeConverter());
            Add("ButtonOpacityEnabled", new ButtonOpacityEnabled());
            Add("DateTimeTimeOnlyConverter", new DateTimeTimeOnlyConverter());
            Add("DateTimeDateOnlyConverter", new DateTimeDateOnlyConverter());
            Add("AcrylicSurface", Color.FromRgb(230, 230, 230));
            Add("EntryComboBoxModeConverter", new EntryComboBoxModeConverter());
            Add("SeletableListViewBackgroundConverter", new SeletableListViewBackgroundConverter());
            Add("InvertedBoolConverter", new InvertedBoolConverter());
            Add("IsNullConverter", new IsNullConverter());
            Add("ProductStatusConverter", new ProductStatusConverter());
            Add("UserToStringConverter", new UserToStringConverter());
            Add("StringEmptyConverter", new StringEmptyConverter());
            Add("StringEmptyToColorConverter", new StringEmptyToColorConverter());
            Add("ConcatUserToStringConverter", new ConcatUserToStringConverter());
            Add("BooleanToOpacityConverter", new BooleanToOpacityConverter());
            Add("BooleanToSyncImageConverter", new BooleanToSyncImageConverter());
            Add("DateTimeToStringLocalTimeConverter", new DateTimeToStringLocalTimeConverter());
            Add("DoubleToStringConverter", new DoubleToStringConverter());
            Add("NullToVisibilityConverter", new NullToVisibilityConverter());
            Add("NMTorqueValueToColorConverter", new NMTorqueValueToColorConverter());
            Add("NMTorqueValueViewCellToColorConverter", new NMTorqueValueViewCellToColorConverter());
            Add("NMTorqueRangeToValueConverter", new NMTorqueRangeToValueConverter());
            Add("NMIsLockedToOppositeBool", new NMIsLockedToOppositeBool());
            Add("NMIsLockedToBool", new NMIsLockedToBool());
            Add("NMTorqueDictToRangeIndicatorConverter", new NMTorqueDictToRangeIndicatorConverter());
            Add("NMItemToIsCellContextConverter", new NMItemToIsCellContextConverter());
            Add("NMTorqueMeasurementNameToImageConverter", new NMTorqueMeasurementNameToImageConverter());
            Add("ValidationColorConverter", new ValidationColorConverter());
            Add("StringToAppResources", new StringToAppResources());
            Add("WeldingStatusToImageConverter", new WeldingStatusToImageConverter());
            Add("WeldingStatusToStringConverter", new WeldingStatusToStringConverter());
            Add("WeldingStatusToImageProductConverter", new WeldingStatusToImageProductConverter());
            Add("WeldingStatusToOpacityConverter", new WeldingStatusToOpacityConverter());
            Add("BoolToGridVisibilityConverter", new BoolToGridVisibilityConverter());
            Add("WorkSharingBGColorConverter", new WorkSharingBGColorConverter());
            Add("CertificateExpiredToColorConverter", new CertificateExpiredToColorConverter());
            Add("CertificateExpiringSoonToColorConverter", new CertificateExpiringSoonToColorConverter());
            Add("CertificateToNameConverter", new CertificateToNameConverter());
            Add("SyncIconColorConverter", new BoolToObjectConverter<Color>() { TrueObject = Color.FromRgb(65, 133, 48), FalseObject = Color.FromRgb(193, 86, 31) });
            Add("SyncImageSourceConverter", new BoolToObjectConverter<string>() { TrueObject = (string)this["SyncSuccess"], FalseObject = (string)this["SyncFailed"] });
            #endregion

            #region General
            //Fonts
            Add("AppFontRegular", "AppFontRegular");
            Add("AppFontMedium", "AppFontMedium");
            Add("AppFontBold", "AppFontBold");
            Add("AppFontGlyphaBold", "AppFontGlyphaBold");
            // Border thickness
            Add("GeneralBorderThickness", new Thickness(1, 1, 1, 1));

            //Radii
            Add("ProductHeaderCorner", 0);
            Add("BottomButtonCorner", 0);

            // Colors
            Add("AcrylicFrameBackgroundColor", Color.FromRgb(241, 241, 241));
            Add("AccentColor", Color.FromRgb(0, 224, 0));
            Add("PrimaryColor", Color.Black);
            Add("SecondaryColor", Color.FromRgba(0, 0, 0, 96));
            Add("TernaryColor", Color.FromRgba(0, 0, 0, 48));

            Add("PrimaryDarkColor", Color.White);
            Add("SecondaryDarkColor", Color.FromRgba(255, 255, 255, 128));
            Add("TernaryDarkColor", Color.FromRgba(255, 255, 255, 80));

            Add("TextPrimaryColor", Color.Black);
            Add("TextSecondaryColor", Color.FromRgba(0, 0, 0, 96));
            Add("TextTernaryColor", Color.FromRgba(0, 0, 0, 64));

            Add("TextPrimaryDarkColor", Color.White);
            Add("TextSecondaryDarkColor", Color.FromRgba(255, 255, 255, 128));
            Add("TextTernaryDarkColor", Color.FromRgba(255, 255, 255, 80));
            #endregion

            var imageTextButtonStyle = new Style(typeof(UserControl.ImageTextButton)) { ApplyToDerivedTypes = true };
            imageTextButtonStyle.Setters.Add(new Setter { Property = UserControl.ImageTextButton.ImageAndTextColorProperty, Value = new DynamicResource("black_white") });
            Add(imageTextButtonStyle);

            var horizontalDivider = new Style(typeof(BoxView));
            horizontalDivider.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            horizontalDivider.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("divider_color_lighter") });
            horizontalDivider.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            horizontalDivider.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 1d });
            Add("HorizontalDivider", horizontalDivider);

            var verticalDivider = new Style(typeof(BoxView));
            verticalDivider.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            verticalDivider.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("divider_color_lighter") });
            verticalDivider.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
            verticalDivider.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
            Add("VerticalDivider", verticalDivider);

            var menuVerticalDivider = new Style(typeof(BoxView)) { BasedOn = verticalDivider };
            menuVerticalDivider.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("main_menu_divider_color") });
            menuVerticalDivider.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20, 0) });
            Add("MenuVerticalDivider", menuVerticalDivider);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = new DynamicResource("AppFontRegular") });
            Add(labelStyle);

            var secondaryTitleStyle = new Style(typeof(Label));
            secondaryTitleStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("black_white") });
            secondaryTitleStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            secondaryTitleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
            secondaryTitleStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "DINReg" });
            Add("SecondaryTitleStyle", secondaryTitleStyle);

            var baseSmallRoundedImageStyle = new Style(typeof(UserControl.SmallRoundedImage));
            baseSmallRoundedImageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("list_view_selected_background") });
            baseSmallRoundedImageStyle.Setters.Add(new Setter { Property = UserControl.SmallRoundedImage.SizeProperty, Value = 45d });
            baseSmallRoundedImageStyle.Setters.Add(new Setter { Property = UserControl.SmallRoundedImage.ImageSizeProperty, Value = 30d });
            baseSmallRoundedImageStyle.Setters.Add(new Setter { Property = UserControl.SmallRoundedImage.ImageColorProperty, Value = new DynamicResource("black_white_reversed") });
            Add("BaseSmallRoundedImageStyle", baseSmallRoundedImageStyle);

            var disabledShades = new ImmutableShadesExtension
            {
                Items =
                {
                    new Shade
                    {
                        BlurRadius = 0,
                        Opacity = 0,
                        Offset = (Point)new PointTypeConverter().ConvertFromInvariantString("0,0"),
                        Color = Color.Black,
                    },
                },
            };
            var disabledShadow = new Style(typeof(Shadows));
            disabledShadow.Setters.Add(new Setter
            {
                Property = Shadows.ShadesProperty,
                Value = ((IMarkupExtension<IReadOnlyCollection<Shade>>)disabledShades).ProvideValue(null),
            });
            Add("DisabledShadow", disabledShadow);

            var basicEntry = new Style(typeof(UserControl.GfEntry));
            basicEntry.Setters.Add(new Setter { Property = UserControl.GfEntry.TextColorProperty, Value = new DynamicResource("black_white") });
            basicEntry.Setters.Add(new Setter { Property = UserControl.GfEntry.PlaceholderColorProperty, Value = new DynamicResource("black_white_low_opacity") });
            Add("BasicEntry", basicEntry);

            Add(new Style(typeof(UserControl.GfEntry)) { BasedOn = basicEntry });

            var expandMoreImage = new UserControl.SvgImage()
            {
                ImageSize = 30,
                Scale = 0.7,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            expandMoreImage.SetDynamicResource(UserControl.SvgImage.ImageSourceProperty, "ExpandMore");
            expandMoreImage.SetDynamicResource(UserControl.SvgImage.ImageColorProperty, "gf_action_color");

            var basicComboBox = new Style(typeof(SfComboBox));
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.IsEditableModeProperty, Value = true });
            basicComboBox.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.ItemPaddingProperty, Value = new Thickness(10) });
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.WatermarkColorProperty, Value = new DynamicResource("black_white_low_opacity") });
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.ClearButtonColorProperty, Value = new DynamicResource("black_white") });
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.BorderColorProperty, Value = new DynamicResource("black_white") });
            basicComboBox.Setters.Add(new Setter { Property = SfComboBox.TextColorProperty, Value = new DynamicResource("black_white") });
            basicComboBox.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("entry_background") });
            basicComboBox.Setters.Add(new Setter
            {
                Property = SfComboBox.DropDownButtonSettingsProperty,
                Value = new DropDownButtonSettings
                {
                    Width = 60,
                    Height = 60,
                    View = expandMoreImage,
                },
            });
            Add("BasicComboBox", basicComboBox);

            var collectionViewWithSpacing = new Style(typeof(CollectionView));
            collectionViewWithSpacing.Setters.Add(new Setter
            {
                Property = StructuredItemsView.ItemsLayoutProperty,
                Value = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 20 },
            });
            Add("CollectionViewWithSpacing", collectionViewWithSpacing);

            var basicSecondaryBorderStyle = new Style(typeof(UserControl.Border));
            basicSecondaryBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderColorProperty, Value = new DynamicResource("border_color") });
            basicSecondaryBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderThicknessProperty, Value = new DynamicResource("GeneralBorderThickness") });
            Add("BasicSecondaryBorderStyle", basicSecondaryBorderStyle);

            var basicBorderStyle = new Style(typeof(UserControl.Border));
            basicBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderColorProperty, Value = new DynamicResource("border_color") });
            basicBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderThicknessProperty, Value = new DynamicResource("GeneralBorderThickness") });
            Add("BasicBorderStyle", basicBorderStyle);

            var basicTextFieldBorderStyle = new Style(typeof(UserControl.Border));
            basicTextFieldBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderColorProperty, Value = new DynamicResource("gf_official_color") });
            basicTextFieldBorderStyle.Setters.Add(new Setter { Property = Syncfusion.XForms.Border.SfBorder.BorderThicknessProperty, Value = new DynamicResource("GeneralBorderThickness") });
            Add("BasicTextFieldBorderStyle", basicTextFieldBorderStyle);

            var singleButtonGrid = new Style(typeof(Grid));
            singleButtonGrid.Setters.Add(new Setter { Property = Grid.ColumnDefinitionsProperty, Value = new Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("2*,8*,2*") });
            Add("SingleButtonGrid", singleButtonGrid);

            var bottomLayoutStyle = new Style(typeof(UserControl.BottomLayout));
            bottomLayoutStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(20) });
            Add(bottomLayoutStyle);

            var imgStyle = new Style(typeof(UserControl.SmallRoundedImage)) { BasedOn = baseSmallRoundedImageStyle };
            imgStyle.Setters.Add(new Setter { Property = UserControl.SmallRoundedImage.ImageColorProperty, Value = new DynamicResource("black_white") });
            imgStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
            imgStyle.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0, 10) });
            Add("ImgStyle", imgStyle);

            var productItemTemplate = new DataTemplate();
            var productItemTemplateContent = new ProductItemTemplateContent();
            productItemTemplateContent.parentValues = new object[] { productItemTemplate, this };
            productItemTemplateContent.root = this;
            ((IDataTemplate)productItemTemplate).LoadTemplate = productItemTemplateContent.LoadDataTemplate;
            Add("ProductItemTemplate", productItemTemplate);
        }
    }
}
