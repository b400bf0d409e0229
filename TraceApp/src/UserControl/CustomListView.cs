/*
 * Extends ListView so that whenever the last entry of ItemsSource scrolls into view and the list
 * is not refreshing, the bound GetNextCommand runs with that entry as its parameter.
 */
using Xamarin.Forms;
using System.Collections;
using System.Windows.Input;

namespace TraceApp.UserControl
{
    public class CustomListView : ListView
    {
        public CustomListView()
        {
            ItemAppearing += CustomListView_ItemAppearing;
        }

        public ICommand GetNextCommand
        {
            get { return (ICommand) GetValue(GetNextCommandProperty); }
            set
            {
                if (Equals(GetNextCommand, value))
                {
                    return;
                }

                SetValue(GetNextCommandProperty, value);
                OnPropertyChanged(nameof(GetNextCommand));
            }
        }

        public static BindableProperty GetNextCommandProperty = BindableProperty.Create(
            nameof(GetNextCommand), typeof(ICommand),
            typeof(CustomListView), null, BindingMode.TwoWay, null, null
        );

        private void CustomListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsRefreshing)
            {
                return;
            }

            // Compares object references, so the appearing item must be the very instance at the
            // end of ItemsSource.
            if (e.Item == GetTheLasItem())
            {
                GetNextCommand?.Execute(e.Item);
            }
        }


        /// <summary>
        /// Walks the whole sequence to reach its final element, costing time proportional to the
        /// list length for every appearing row; an empty source yields null.
        /// </summary>
        private object GetTheLasItem()
        {
            IEnumerable list = ItemsSource;
            var enumerator = list.GetEnumerator();
            object result = null;
            while (enumerator.MoveNext())
            {
                result = enumerator.Current;
            }

            return result;
        }
    }
}
