/*
 * Makes a tappable content view run a bound ICommand with a short scale bounce, and dims the view
 * whenever the command cannot execute. Assigning Command, through the setter or a binding, goes
 * through OnCommandPropertyChanged. That callback moves the CanExecuteChanged subscription from
 * the old command to the new one and sets the opacity, and later CanExecute changes keep the look
 * in sync through Command_CanExecuteChanged. OnTapped uses the _isInUse flag to ignore taps until
 * 500 ms after the command has run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentButton
    {
        /// <summary>
        /// True from the start of a handled tap until 500 ms after Execute returns, so repeated
        /// taps in that window are ignored.
        /// </summary>
        private bool _isInUse;

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(ContentButton), null, BindingMode.OneWay, null,
            OnCommandPropertyChanged);

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            // Bindings call SetValue directly and skip this setter, so work needed on every change
            // lives in OnCommandPropertyChanged; the ToggleDisableButton call here repeats it for
            // direct assignment.
            set
            {
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                ToggleDisableButton(value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(ContentButton), null, BindingMode.OneWay, null,
            OnCommandParameterPropertyChanged);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public static readonly BindableProperty DisableBackgroundProperty = BindableProperty.Create(
            nameof(DisableBackground), typeof(Color), typeof(ContentButton), Color.Gray,
            BindingMode.OneWay, null, OnDisableBackgroundPropertyChanged
        );

        public Color DisableBackground
        {
            get { return (Color) GetValue(DisableBackgroundProperty); }
            set
            {
                if (DisableBackground == value)
                {
                    return;
                }

                SetValue(DisableBackgroundProperty, value);
                OnPropertyChanged(nameof(DisableBackground));
            }
        }

        /// <summary>
        /// The default of 0.2 is the opacity applied while the command's CanExecute returns false.
        /// </summary>
        public static readonly BindableProperty OpacityDisableProperty = BindableProperty.Create(
            nameof(OpacityDisable), typeof(double), typeof(ContentButton),
            0.2, BindingMode.TwoWay, null
        );

        public double OpacityDisable
        {
            get { return (double) GetValue(OpacityDisableProperty); }
            set
            {
                if (OpacityDisable == value)
                {
                    return;
                }

                SetValue(OpacityDisableProperty, value);
                OnPropertyChanged(nameof(OpacityDisable));
            }
        }

        public ContentButton()
        {
            InitializeComponent();
        }

        private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var contentButton = (ContentButton) bindable;
            var command = (ICommand) newValue;

            if (oldValue is ICommand oldCommand)
            {
                oldCommand.CanExecuteChanged -= contentButton.Command_CanExecuteChanged;
            }

            // Setting the command to null does not reset Opacity.
            if (command == null) return;

            contentButton.ToggleDisableButton(command);
            // Added every time a non-null command is assigned; the old command's handler is
            // removed above.
            contentButton.Command.CanExecuteChanged += contentButton.Command_CanExecuteChanged;
        }


        private static void OnCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ContentButton) bindable).CommandParameter = newValue;
        }

        private static void OnDisableBackgroundPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ContentButton) bindable).DisableBackground = (Color) newValue;
        }


        /// <summary>
        /// With no command, a false CanExecute, or a tap still in progress, the tap is dropped
        /// without any animation.
        /// </summary>
        private async void OnTapped(object sender, EventArgs args)
        {
            // Disable button when switching screens
            if (Command == null || !Command.CanExecute(CommandParameter) || _isInUse)
            {
                return;
            }

            _isInUse = true;
            var scale = Scale;

            // New bounce animation 
            var animation = new Animation();
            // Shrinks to 95% over the first half of the animation and grows back to full size over
            // the second half.
            animation.Add(0, 0.5, new Animation(v => Scale = v, 1, 0.95, Easing.CubicOut));
            animation.Add(0.5, 1, new Animation(v => Scale = v, 0.95, 1, Easing.CubicIn));
            // The whole bounce takes 50 ms at 16 ms per frame, so the 25 ms delay below fires the
            // command at about the bottom of the bounce.
            animation.Commit(this, "Animation", 16, 50);

            await Task.Delay(25);
            Command.Execute(CommandParameter);
            // Keeps _isInUse set for 500 ms after Execute returns, which makes a quick double tap
            // run the command only once.
            await Task.Delay(500);
            _isInUse = false;
        }


        /// <summary>
        /// Opacity is recomputed only here, on command assignment and on CanExecuteChanged, using
        /// the CommandParameter current at that moment; a null command leaves opacity unchanged.
        /// </summary>
        private void ToggleDisableButton(ICommand command)
        {
            if (command == null) return;

            if (!command.CanExecute(CommandParameter))
            {
                Opacity = OpacityDisable;
            }
            else
            {
                Opacity = 1f;
            }
        }

        /// <summary>
        /// The sender is cast to ICommand, so this relies on the command itself raising the event.
        /// </summary>
        private void Command_CanExecuteChanged(object sender, EventArgs e)
        {
            ToggleDisableButton((ICommand) sender);
        }
    }
}
