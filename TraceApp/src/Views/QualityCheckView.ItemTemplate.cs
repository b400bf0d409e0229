/*
 * Builds the list row template for the quality check view: each row is a view cell wrapping a grid
 * with one label bound to the item's Name, with font and style looked up by key.
 */
using Xamarin.Forms;

namespace TraceApp.Views
{
    using Style = Xamarin.Forms.Style;

    public partial class QualityCheckView
    {
        private DataTemplate CreateNameItemTemplate()
        {
            // The factory runs once per created cell, so each row gets its own label and grid.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    Margin = new Thickness(10, 0)
                };
                nameLabel.FontFamily = (string)GetStaticResource("AppFontRegular");
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.Style = (Style)GetStaticResource("TitleBlack");

                var grid = new Grid();
                grid.Children.Add(nameLabel);

                return new ViewCell { View = grid };
            });
        }

        private object GetStaticResource(string key)
        {
            // Page resources win over application resources; if neither holds the key, null is
            // returned, and the casts at the call sites pass that null through.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
