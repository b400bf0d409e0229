// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android: a renderer is an Android view group
// holding a native control (a plain view of the Android stand-in) kept in step with its Forms element.
using System;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using AProgressBar = Android.Widget.ProgressBar;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
            {
                return AColor.Transparent;
            }
            return new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
        }
    }

    public class FormsEditText : AEditText
    {
        public FormsEditText(AContext context) : base(context)
        {
        }
    }

    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                element.IsPlatformEnabled = true;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(AContext context) : base(context)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl()
        {
            return null;
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                {
                    SetNativeControl(control);
                }
            }
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                UpdateControl();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Any property change, whatever its name, rewrites the control's whole state, where
            // the platform renderers update only what the changed property affects.
            UpdateControl();
        }

        // The element's state shown by the control.
        internal virtual void UpdateControl()
        {
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, AEditText>
    {
        public DatePickerRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// Only the formatted date is shown here; tapping the control opens no date picker dialog,
        /// as Android's renderer would.
        /// </summary>
        protected override AEditText CreateNativeControl() => new AEditText(Context);

        internal override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                Control.Text = Element.Date.ToString(string.IsNullOrEmpty(Element.Format) ? "d" : Element.Format);
            }
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        internal override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                Control.Text = Element.Text;
            }
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AEditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// The text is the selected item, or null when SelectedIndex is out of range; no selection
        /// dialog opens from this control, unlike Android's renderer.
        /// </summary>
        protected override AEditText CreateNativeControl() => new AEditText(Context);

        internal override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                var index = Element.SelectedIndex;
                Control.Text = index >= 0 && index < Element.Items.Count ? Element.Items[index] : null;
            }
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, AProgressBar>
    {
        public ProgressBarRenderer(AContext context) : base(context)
        {
        }

        protected override AProgressBar CreateNativeControl() => new AProgressBar(Context) { Max = 10000 };

        internal override void UpdateControl()
        {
            if (Control != null && Element != null)
            {
                Control.Progress = (int)(Element.Progress * 10000);
            }
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(AContext context) : base(context)
        {
        }

        /// <summary>
        /// The list gets no adapter here, so no items or cells are created for the ListView, unlike
        /// Android's renderer.
        /// </summary>
        protected override AListView CreateNativeControl() => new AListView(Context);
    }
}

namespace Xamarin.Forms
{
    // A renderer for an element type, as each Forms platform declares it.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
