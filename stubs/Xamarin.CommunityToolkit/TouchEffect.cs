// Stand-in for Xamarin.CommunityToolkit (not served here): TouchEffect's attached properties as the
// app's XAML and C# set them. There is no touch screen: Tap(element) is the user's tap, running
// the element's Command with its CommandParameter when enabled.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty PressedAnimationDurationProperty =
            BindableProperty.CreateAttached("PressedAnimationDuration", typeof(int), typeof(TouchEffect), 0);

        public static readonly BindableProperty PulseCountProperty =
            BindableProperty.CreateAttached("PulseCount", typeof(int), typeof(TouchEffect), 0);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

        public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

        public static bool GetNativeAnimation(BindableObject bindable) => (bool)bindable.GetValue(NativeAnimationProperty);

        public static void SetNativeAnimation(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationProperty, value);

        public static int GetPressedAnimationDuration(BindableObject bindable) => (int)bindable.GetValue(PressedAnimationDurationProperty);

        public static void SetPressedAnimationDuration(BindableObject bindable, int value) => bindable.SetValue(PressedAnimationDurationProperty, value);

        public static int GetPulseCount(BindableObject bindable) => (int)bindable.GetValue(PulseCountProperty);

        public static void SetPulseCount(BindableObject bindable, int value) => bindable.SetValue(PulseCountProperty, value);

        /// <summary>
        /// The user taps the element: a disabled element ignores it; otherwise the Command runs with
        /// the CommandParameter if it can. Returns whether the command ran.
        /// </summary>
        public static bool Tap(BindableObject element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                return false;
            }
            var command = GetCommand(element);
            var parameter = GetCommandParameter(element);
            if (command == null || !command.CanExecute(parameter))
            {
                return false;
            }
            command.Execute(parameter);
            return true;
        }
    }
}
