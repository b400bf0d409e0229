/*
 * Lays out the visible ImageTextButton children side by side in equal-width columns, with a
 * one-pixel styled BoxView divider between each neighbouring pair. The grid watches each button's
 * PropertyChanged event and rebuilds all columns and dividers whenever a button's IsVisible value
 * changes. It also rebuilds when the grid gets a parent. A single-slot semaphore makes these async
 * rebuilds run one at a time, so two rebuilds never clear and refill the columns at the same
 * moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    using Style = Xamarin.Forms.Style;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonGrid : Grid
    {
        /// <summary>
        /// This semaphore has one slot, so a rebuild that is waiting resumes only after the one in
        /// progress has released it in its finally block.
        /// </summary>
        private SemaphoreSlim _lockSync = new SemaphoreSlim(1, 1);

        public ButtonGrid()
        {
            InitializeComponent();
        }


        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            // Only buttons are subscribed. Dividers added later by SetupButtonsPosition also pass
            // through here, but they are ignored.
            if (child is ImageTextButton)
                child.PropertyChanged += ChildOnPropertyChanged;
        }

        private void ChildOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ImageTextButton && e.PropertyName == "IsVisible")
            {
                // we have to update the buttons only when a button visibility
                SetupButtonsPosition();
            }
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            base.OnChildRemoved(child, oldLogicalIndex);
            child.PropertyChanged -= ChildOnPropertyChanged;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            SetupButtonsPosition();
        }

        private IEnumerable<ImageTextButton> GetButtons()
        {
            foreach (var x in this.Children)
            {
                // A hidden button is moved to column 0 so it keeps a valid column index after the
                // column definitions shrink.
                if (x is ImageTextButton b && b != null)
                {
                    if (x.IsVisible)
                        yield return b;
                    else
                        Grid.SetColumn(x, 0);
                }
            }
        }

        private async void SetupButtonsPosition()
        {
            await _lockSync.WaitAsync();

            try
            {
                // Without a parent no layout is done. OnParentSet then runs the first layout once
                // the grid is attached.
                if (Parent != null)
                {
                    ColumnDefinitions.Clear();
                    // This removes every BoxView child, not only the dividers made here, before
                    // new dividers are created for the current set of visible buttons.
                    RemoveDividers();

                    var buttons = GetButtons().ToList();
                    var count = buttons.Count;

                    // Each button adds a star column and an Auto column. With 3 visible buttons
                    // the columns are 0 to 5: buttons go in columns 0, 2 and 4, dividers in 1 and
                    // 3, and the last Auto column stays empty.
                    for (int i = 0; i < count; i++)
                    {
                        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star});
                        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        Grid.SetColumn(buttons[i], i * 2);
                        if (i != count - 1)
                        {
                            var p_i = i * 2 + 1;
                            var divider = MakeDivider();
                            Children.Add(divider);
                            Grid.SetColumn(divider, p_i);
                        }
                    }
                }
            }
            finally
            {
                _lockSync.Release();
            }
        }

        private void RemoveDividers()
        {
            var dividers = Children.OfType<BoxView>().ToList();
            foreach(var b in dividers)
            {
                try
                {
                    Children.Remove(b);
                }
                catch (Exception e)
                {
                    // A failed removal is written to the console and the loop goes on, so the
                    // remaining dividers are still removed.
                    Console.WriteLine(e);
                }
            }
        }

        private static BoxView MakeDivider()
        {
            // The style is read from the application-level resources, so the "VerticalDivider" key
            // must be defined there.
            var divider = new BoxView()
            {
                Style = (Style)Application.Current.Resources["VerticalDivider"],
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 1.0,
                HorizontalOptions = LayoutOptions.Start
            };
            return divider;
        }
    }
}
