/*
 * Registers WorkButton's bindable properties in the static constructor, once for the type, while
 * the instance constructor only loads the control's XAML layout.
 */
using System.Windows.Input;
using TraceApp.Extensions;
using TraceApp.ViewBindingAggregators;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public partial class WorkButton : ContentView
    {
        static WorkButton()
        {
            // Unlike the other properties, this one is built by BindingExtensions.CreateWithEvent,
            // with BindingCallBack as its callback and OneTime binding mode.
            WorkViewButtonBindingProperty = BindingExtensions.CreateWithEvent(nameof(WorkViewButtonBinding), typeof(WorkViewButtonBinding), typeof(WorkButton), BindingCallBack, BindingMode.OneTime, null);

            ImageBackgroundColorProperty = BindableProperty.Create(nameof(ImageBackgroundColor), typeof(Color), typeof(WorkButton));

            BadgeSourceProperty = BindableProperty.Create(nameof(BadgeSource), typeof(string), typeof(WorkButton));

            BadgeNumberSourceProperty = BindableProperty.Create(nameof(BadgeNumberSource), typeof(string), typeof(WorkButton));

            CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(WorkButton));

            // Defaults to true, so a button counts as allowed until IsAllowed is set to false.
            IsAllowedProperty = BindableProperty.Create(nameof(IsAllowed), typeof(bool), typeof(WorkButton), true);
        }

        public WorkButton()
        {
            InitializeComponent();
        }
    }
}
