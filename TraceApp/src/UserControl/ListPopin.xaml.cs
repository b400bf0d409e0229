/*
 * Shows a list in an overlay that starts hidden. Four bindable properties push their values into
 * the inner list view and title label through static change callbacks. Picking a row writes the
 * pick back to SelectedItem and hides the view. The owner shows it by setting IsVisible to true,
 * and the cancel button or a selection hides it again. Since SelectedItem binds two-way by
 * default, a bound view model receives the choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListPopin : ContentView
    {
        public ListPopin()
        {
            InitializeComponent();

            // Cancel only hides the overlay and leaves SelectedItem as it was, so the earlier
            // choice is kept.
            cancelBtn.Command = new Command(ClosePopup);

            // This handler is the only path by which a tap in the inner list reaches SelectedItem.
            list.ItemSelected += List_ItemSelected;

            // The overlay starts hidden, so the owner must set IsVisible to true before anything
            // shows.
            IsVisible = false;
        }

        #region Events

        private void ClosePopup()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Property callbacks are static and shared by all instances, so each one casts bindable
        /// back to the ListPopin whose value changed.
        /// </summary>
        private static void ItemSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ListPopin listPopin = (ListPopin)bindable;

            listPopin.list.ItemsSource = (IEnumerable)newValue;
        }
        private static void ItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ListPopin listPopin = (ListPopin)bindable;

            listPopin.list.ItemTemplate = (DataTemplate)newValue;
        }

        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ListPopin listPopin = (ListPopin)bindable;

            listPopin.list.SelectedItem = newValue;
        }

        private static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ListPopin listPopin = (ListPopin)bindable;

            listPopin.title.Text = (string)newValue;
        }

        /// <summary>
        /// This runs on any selection change in the inner list, including a change to null. Tapping
        /// a row stores its item in SelectedItem, whose callback gives list.SelectedItem that same
        /// item, and then the overlay hides.
        /// </summary>
        private void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            SelectedItem = e.SelectedItem;
            ClosePopup();
        }


        #endregion

        #region Accesseurs
        /// <summary>
        /// The default empty List&lt;string&gt; is created once with this static field, so every
        /// ListPopin shares that one instance until it is given its own source.
        /// </summary>
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(
                propertyName: "ItemSource",
                returnType: typeof(IEnumerable),
                declaringType: typeof(ListPopin),
                defaultValue: new List<string>(),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ItemSourcePropertyChanged);

        public IEnumerable ItemSource
        {
            get => (IEnumerable)GetValue(ItemSourceProperty);
            set
            {
                // The guard skips SetValue and the extra OnPropertyChanged when the assigned value
                // equals the current one.
                if (Equals(ItemSource, value))
                    return;

                SetValue(ItemSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: "ItemTemplate",
                returnType: typeof(DataTemplate),
                declaringType: typeof(ListPopin),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ItemTemplatePropertyChanged);

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set
            {
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                propertyName: "SelectedItem",
                returnType: typeof(object),
                declaringType: typeof(ListPopin),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: SelectedItemPropertyChanged);

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                // Equals compares with the current selection, so assigning the item already
                // selected raises no notification.
                if (Equals(SelectedItem, value))
                    return;

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: "Title",
                returnType: typeof(IEnumerable),
                declaringType: typeof(ListPopin),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: TitlePropertyChanged);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // Titles are compared ordinally, so "Abc" and "abc" count as different and the
                // second one still updates the label.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
