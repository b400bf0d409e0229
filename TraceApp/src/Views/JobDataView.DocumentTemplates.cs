/*
 * Builds the item templates for the job data page's document lists. Both templates make the same
 * label, which shows a document's name; tapping it runs the page model's open-URI command with
 * that document's URL. Colors come from page resources first, then application resources.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Factory;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.ViewModels;
using TraceApp.Abstract;
using TraceApp.Utils;

namespace TraceApp.Views {
    public partial class JobDataView : TypedContentPageBase<JobDataViewModel> {

        private DataTemplate CreateFirstDocumentTemplate()
        {
            // The factory runs once for each item, so every item gets its own label.
            return new DataTemplate(() => CreateDocumentLabel());
        }

        private DataTemplate CreateSecondDocumentTemplate()
        {
            return new DataTemplate(() => CreateDocumentLabel());
        }

        private Label CreateDocumentLabel()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(Document.Name));
            label.TextColor = GetColorResource("black_white");
            label.LineBreakMode = LineBreakMode.MiddleTruncation;
            label.HorizontalOptions = LayoutOptions.Center;
            label.Padding = new Thickness(10);

            var tapGesture = new TapGestureRecognizer();
            // The source is JobDataViewPage rather than the item's context, so the path resolves
            // against the page's Model.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("Model.OpenUriCommand", source: JobDataViewPage));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(Document.Url));
            label.GestureRecognizers.Add(tapGesture);

            return label;
        }

        private Color GetColorResource(string key)
        {
            // Missing in both dictionaries throws; a non-Color value fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
