/*
 * Entry renderer that hides the native border by giving the control a transparent rectangle
 * background, once when an element is attached and again whenever the IsBorderLess property
 * changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TraceApp.Droid.ControlRenderer
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control == null || Element == null) return;

            SetTransparent();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null || Element == null) return;

            // The same transparent background is applied whatever the new IsBorderLess value is.
            if (e.PropertyName == UserControl.BorderlessEntry.IsBorderLessProperty.PropertyName)
            {
                SetTransparent();
            }
        }

        private void SetTransparent()
        {
            // A transparent stroke of zero width draws nothing, so the entry shows no border or
            // underline.
            ShapeDrawable background = new ShapeDrawable(new RectShape());
            background.Paint.Color = Android.Graphics.Color.Transparent;
            background.Paint.StrokeWidth = 0;
            background.Paint.SetStyle(Paint.Style.Stroke);
            Control.Background = background;
        }
    }
}
