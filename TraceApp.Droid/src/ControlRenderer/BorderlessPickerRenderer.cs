/*
 * Picker renderer that shows white text with no native background, a no-suggestions input type,
 * and no margins or padding; this styling is applied when an element is attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace TraceApp.Droid.ControlRenderer
{
    public class BorderlessPickerRenderer : PickerRenderer
    {
        public BorderlessPickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Both the native control and the element must exist; otherwise the method stops after
            // the base setup.
            if (Control == null || Element == null) return;
            Control.SetTextColor(Android.Graphics.Color.White);
            SetTransparent();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only IsEnabled changes are handled, and white is set in both branches, so the text
            // looks the same whether enabled or disabled.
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


        private void SetTransparent()
        {
            Control.Background = null;
            // The input type is replaced by the no-suggestions flag alone, discarding whatever
            // type the control had before.
            Control.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
            // Margins are zeroed on one copied parameter object, which is then shared by the
            // renderer and the native control.
            ViewGroup.MarginLayoutParams parameters = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            parameters.SetMargins(0, 0, 0, 0);
            this.LayoutParameters = parameters;
            Control.LayoutParameters = parameters;
            Control.SetPadding(0, 0, 0, 0);
            this.SetPadding(0, 0, 0, 0);
        }
    }
}
