/*
 * List view renderer that sets the native selector to the element's SelectorColor, refreshes it
 * when that property changes, and paints the view of a clicked row white.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using Xamarin.Forms;

namespace TraceApp.Droid.ControlRenderer
{
    public class NoSelectListViewRenderer : ListViewRenderer
    {
        public NoSelectListViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            // Setup needs both a native control and a new element; without either, no selector is
            // set and no click handler is added.
            if (Control == null || e.NewElement == null)
            {
                return;
            }
            SetColor();
            Control.ItemClick += Control_ItemClick;

        }

        private void Control_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Adapter positions count from the first item, while child views count from the first
            // visible row, so position 12 with row 10 first visible maps to child 2; a row that is
            // off screen gives null and nothing is painted.
            Control.GetChildAt(e.Position - Control.FirstVisiblePosition)?.SetBackgroundColor(Color.White.ToAndroid());
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null || Element == null)
            {
                return;
            }

            if (e.PropertyName == UserControl.NoSelectListView.SelectorColorProperty.PropertyName)
            {
                SetColor();
            }
        }

        private void SetColor()
        {
            var element = Element as UserControl.NoSelectListView;

            // Elements of any other type leave the selector unchanged.
            if (element is not null)
            {
                ColorDrawable colorDrawable = new ColorDrawable(element.SelectorColor.ToAndroid());
                Control.Selector = colorDrawable;
            }
        }
    }
}
