/*
 * A nullable date field: a Grid stacking a DatePicker under a placeholder Label. Date drives the
 * display through ShowDate. When it is empty, the label shows over an almost transparent picker;
 * when it is set, the picker shows at full opacity. Picking a date writes back to the two-way
 * Date, so the bound value follows the choice.
 */
using System;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    /// <summary>
    /// A date field that may stay empty: the placeholder shows until a date is picked; Date is
    /// null while empty and takes the picked day (not before MinimumDate).
    /// </summary>
    public class GfDatePicker : Grid
    {
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(GfDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((GfDatePicker)b).ShowDate());

        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(GfDatePicker), new DateTime(1900, 1, 1),
                propertyChanged: (b, o, n) => ((GfDatePicker)b)._picker.MinimumDate = (DateTime)n);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(GfDatePicker), null,
                propertyChanged: (b, o, n) => ((GfDatePicker)b)._placeHolder.Text = (string)n);

        private readonly DatePicker _picker = new DatePicker();
        /// <summary>
        /// InputTransparent lets a tap on the placeholder reach the picker beneath it, so an empty
        /// field can still be opened.
        /// </summary>
        private readonly Label _placeHolder = new Label { VerticalOptions = LayoutOptions.Center, InputTransparent = true };

        public GfDatePicker()
        {
            _picker.SetDynamicResource(DatePicker.TextColorProperty, "black_white");
            _placeHolder.SetDynamicResource(Label.TextColorProperty, "black_white_low_opacity");
            // Setting Date fires its propertyChanged, which calls ShowDate and hides the
            // placeholder.
            _picker.DateSelected += (s, e) => Date = e.NewDate;
            Children.Add(_picker);
            Children.Add(_placeHolder);
            // propertyChanged does not run for the default null, so without this call the picker
            // would show its own date at full opacity.
            ShowDate();
        }

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        private void ShowDate()
        {
            if (Date.HasValue)
            {
                // Only the day is passed on, so a Date that carries a time still selects its
                // calendar date.
                _picker.Date = Date.Value.Date;
            }
            _picker.Opacity = Date.HasValue ? 1 : 0.01;
            _placeHolder.IsVisible = !Date.HasValue;
        }
    }
}
