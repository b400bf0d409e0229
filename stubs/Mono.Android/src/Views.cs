// Stand-in for Android.Views, Android.Widget and Android.Text: a view tree of plain objects (nothing is
// drawn; layouts inflate from the app's layout files); a shown toast is written to device/toasts.log as
// "Short|Long<TAB>text".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
            DecorView = new ViewGroup(context);
        }

        public Context Context { get; }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags)
        {
            Attributes.Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Attributes.Flags &= ~flags;
        }
    }

    public class View : Java.Lang.Object
    {
        private readonly IBinder _windowToken = new Binder();

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        /// <summary>
        /// Views with no android:id keep 0 here, not Android's NO_ID (-1), so a search for id 0 can
        /// match them.
        /// </summary>
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public bool IsFocused { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        public IBinder WindowToken => IsAttachedToWindow ? _windowToken : null;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        /// <summary>
        /// Always focuses and returns true, and no other view loses IsFocused, unlike Android,
        /// which returns false for a view that cannot take focus and clears focus from the view
        /// that held it.
        /// </summary>
        public bool RequestFocus()
        {
            IsFocused = true;
            return true;
        }

        public virtual void ClearFocus()
        {
            IsFocused = false;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewTraversal(id) as T;
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        // Attached while its parent chain is on screen.
        internal virtual void DispatchAttachedToWindow(bool attached)
        {
            if (IsAttachedToWindow == attached)
            {
                return;
            }
            IsAttachedToWindow = attached;
            if (attached)
            {
                OnAttachedToWindow();
            }
            else
            {
                OnDetachedFromWindow();
            }
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public virtual void AddView(View child)
        {
            // A child that already has a parent is moved silently in this stub, unlike Android,
            // which throws IllegalStateException until the child is removed from its old parent.
            child.Parent?.RemoveView(child);
            _children.Add(child);
            child.Parent = this;
            // Missing layout parameters default to MatchParent by MatchParent here, where
            // Android's plain ViewGroup generates WrapContent by WrapContent.
            child.LayoutParameters ??= new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            child.DispatchAttachedToWindow(IsAttachedToWindow);
        }

        public virtual void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                child.DispatchAttachedToWindow(false);
            }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }

        internal override void DispatchAttachedToWindow(bool attached)
        {
            base.DispatchAttachedToWindow(attached);
            foreach (var child in _children.ToList())
            {
                child.DispatchAttachedToWindow(attached);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        // The app's layout file, carried in its assembly as "layout/<Name>.xml" and found by its id in the
        // assembly's Resource.Layout; android:id names resolve through Resource.Id.
        public View Inflate(int resource, ViewGroup root)
        {
            var apps = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("layout/")));
            foreach (var assembly in apps)
            {
                var constants = assembly.GetTypes().Where(t => t.DeclaringType?.Name == "Resource")
                    .SelectMany(t => t.GetFields().Where(f => f.IsLiteral), (t, f) => (Kind: t.Name, f.Name, Value: (int)f.GetRawConstantValue()))
                    .ToList();
                var layout = constants.FirstOrDefault(c => c.Kind == "Layout" && c.Value == resource);
                using var stream = layout.Name == null ? null : assembly.GetManifestResourceStream("layout/" + layout.Name + ".xml");
                if (stream != null)
                {
                    var view = Create(XElement.Load(stream), constants.Where(c => c.Kind == "Id").ToDictionary(c => c.Name, c => c.Value));
                    // Returns the inflated view even when root is given, unlike Android, which
                    // attaches the view and returns root itself in that case.
                    root?.AddView(view);
                    return view;
                }
            }
            // A missing layout throws InvalidOperationException here, where Android throws
            // Resources.NotFoundException.
            throw new InvalidOperationException("No layout resource 0x" + resource.ToString("x8"));
        }

        // TextView and EditText are widgets, an element with children or named *Layout a group.
        private View Create(XElement element, Dictionary<string, int> ids)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var name = element.Name.LocalName;
            // Unknown element names fall back to a plain View or ViewGroup instead of failing as
            // in Android, and only android:text and android:id are read; layout_width,
            // layout_height and other attributes are ignored.
            var view = name == "TextView" ? new Widget.TextView(_context) { Text = (string)element.Attribute(android + "text") }
                : name == "EditText" ? new Widget.EditText(_context) { Text = (string)element.Attribute(android + "text") }
                : element.HasElements || name.EndsWith("Layout") ? new ViewGroup(_context) : new View(_context);
            var id = (string)element.Attribute(android + "id");
            if (id != null && ids.TryGetValue(id.Substring(id.IndexOf('/') + 1), out var value))
            {
                view.Id = value;
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child, ids));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsKeyboardShown { get; private set; }

        /// <summary>
        /// Ignores windowToken and flags, where Android acts only when the token belongs to the
        /// window of the view the keyboard serves; nothing here sets IsKeyboardShown to true.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsKeyboardShown;
            IsKeyboardShown = false;
            return wasShown;
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            DeviceFiles.Append("toasts.log", Duration + "\t" + Text);
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public ColorStateList TextColors { get; private set; }
        /// <summary>
        /// Defaults to ClassText for every TextView here, where an Android TextView starts with no
        /// input type (0).
        /// </summary>
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public void SetTextColor(Color color)
        {
            TextColors = ColorStateList.ValueOf(color);
        }

        public void SetTextColor(ColorStateList colors)
        {
            TextColors = colors;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public Drawable ProgressDrawable { get; set; } = new ColorDrawable(Color.Black);
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        // Nothing scrolls here: the first child shows the first item.
        public int FirstVisiblePosition => 0;

        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            handler?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return handler != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public Drawable Selector { get; set; }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }
    }
}
