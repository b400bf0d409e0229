/*
 * A template selector that returns PointOfInterestDataTemplate for every item and container,
 * whatever the item's type. The asset and reference-point templates can be set but are never
 * returned.
 */
using System.Net.Http.Headers;
using TraceApp.Model;
using TraceApp.Style;
using Xamarin.Forms;

namespace TraceApp.Templates
{
    public class AbdItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AssetDataTemplate { get; set; }
        public DataTemplate ReferencePointDataTemplate { get; set; }
        public DataTemplate PointOfInterestDataTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return PointOfInterestDataTemplate;
        }
    }
}
