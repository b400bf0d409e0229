/*
 * Android date picker renderer that removes the native background and every margin and padding,
 * and shows the date text in white.
 */
using Android.Content;
using Android.Graphics.Drawables;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using Color = Android.Graphics.Color;
using Android.Content.Res;
using System;
using Android.App;

namespace TraceApp.Droid.ControlRenderer
{
    public class BorderlessDatePickerRenderer : DatePickerRenderer
    {
        public BorderlessDatePickerRenderer(Context context) : base(context)
        {

        }
        public static void Init()
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            // Styling is skipped when no native control has been created yet.
            if (Control != null)
            {
                // Clearing the background removes the default native background drawable of the
                // control.
                Control.Background = null;
                // One MarginLayoutParams, copied from the control's current parameters with its
                // margins set to zero, is given to both the renderer and the native control, so
                // neither adds spacing around the date.
                ViewGroup.MarginLayoutParams parameters = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                parameters.SetMargins(0, 0, 0, 0);
                this.LayoutParameters = parameters;
                Control.LayoutParameters = parameters;
                Control.SetPadding(0, 0, 0, 0);
                Control.SetTextColor(ColorStateList.ValueOf(Color.White));
                this.SetPadding(0, 0, 0, 0);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only IsEnabled changes are handled, and both branches set white, so the text colour
            // stays white whether the picker is enabled or disabled.
            if (e.PropertyName.Equals("IsEnabled") && Control != null)
            {
                if (Element.IsEnabled)
                {
                    Control.SetTextColor(Android.Graphics.Color.White);
                }
                else
                {
                    Control.SetTextColor(Android.Graphics.Color.White);
                }
            }
        }
    }
}
