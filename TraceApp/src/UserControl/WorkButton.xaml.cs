/*
 * Defines a reusable Xamarin.Forms view whose bindable properties give its XAML a
 * WorkViewButtonBinding, badge text, an image background colour, a command parameter and an
 * allowed flag. When WorkViewButtonBinding is replaced, the control moves its PropertyChanged
 * subscription from the old object to the new one. It then copies SpecialBackground into
 * StatusBackgroundConverter, and later SpecialBackground changes on the bound object repeat that
 * copy. After each copy it raises a change for WorkViewButtonBinding, so bindings that pass
 * through the converter are evaluated again.
 */
using System;
using System.ComponentModel;
using TraceApp.Converter.ColorConverters;
using TraceApp.ViewBindingAggregators;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkButton : ContentView
    {
        /// <summary>
        /// The propertyChanged callback hands the event subscription over from the old binding
        /// object to the new one.
        /// </summary>
        public static readonly BindableProperty WorkViewButtonBindingProperty = BindableProperty.Create("WorkViewButtonBinding", typeof(WorkViewButtonBinding),
                                   typeof(WorkButton), propertyChanged: BindingCallBack, defaultBindingMode: BindingMode.Default);
        public static readonly BindableProperty ImageBackgroundColorProperty = BindableProperty.Create("ImageBackgroundColor",typeof(Color),typeof(WorkButton));
        public static readonly BindableProperty BadgeSourceProperty = BindableProperty.Create("BadgeSource", typeof(string),typeof(WorkButton));
        public string BadgeSource
        {
            get => (string) GetValue(BadgeSourceProperty);
            set
            {
                // This equality guard only applies to assignments made through the CLR property;
                // XAML bindings call SetValue directly and never run this setter.
                if (string.Equals(BadgeSource, value)) return;
                SetValue(BadgeSourceProperty, value);
                OnPropertyChanged();
            }
        }
        public WorkViewButtonBinding WorkViewButtonBinding
        {
            get => (WorkViewButtonBinding) GetValue(WorkViewButtonBindingProperty);
            set
            {
                if (object.Equals(WorkViewButtonBinding, value))
                    return;
                SetValue(WorkViewButtonBindingProperty, value);
                OnPropertyChanged();
            }
        }
        public Color ImageBackgroundColor
        {
            get => (Color) GetValue(ImageBackgroundColorProperty);
            set
            {
                if (ImageBackgroundColor == value) return;
                SetValue(ImageBackgroundColorProperty,value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This property shares BindingCallBack. A string is never a WorkViewButtonBinding, so the
        /// callback passes null for both values and only refreshes the special background.
        /// </summary>
        public static readonly BindableProperty BadgeNumberSourceProperty = BindableProperty.Create("BadgeNumberSource", typeof(string), typeof(WorkButton), propertyChanged: BindingCallBack, defaultBindingMode: BindingMode.Default);
        public string BadgeNumberSource
        {
            get => (string) GetValue(BadgeNumberSourceProperty);
            set
            {
                if (string.Equals(BadgeNumberSource, value)) return;
                SetValue(BadgeNumberSourceProperty, value);
                OnPropertyChanged();
            }
        }
        
        public WorkButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property also uses BindingCallBack. Unless the parameter happens to be a
        /// WorkViewButtonBinding, the casts in the callback yield null and only the background
        /// refresh runs.
        /// </summary>
        public readonly static BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(WorkButton),
            propertyChanged: BindingCallBack);
        
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (object.Equals(CommandParameter, value)) return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IsAllowedProperty = BindableProperty.Create("IsAllowed", typeof(bool), typeof(WorkButton));
        
        /// <summary>
        /// Returns, if this button is allow to use.
        /// </summary>
        public bool IsAllowed
        {
            get => (bool) GetValue(IsAllowedProperty);
            set 
            {
                if (IsAllowed == value) return;
                SetValue(IsAllowedProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unsubscribing the old object keeps a replaced binding from calling back into this
        /// control. A null on either side is simply skipped.
        /// </summary>
        private void BindingChanged(WorkViewButtonBinding oldBinding, WorkViewButtonBinding newBinding)
        {
            if (oldBinding != null)
                oldBinding.PropertyChanged -= BindingOnPropertyChanged;
            if (newBinding != null)
                newBinding.PropertyChanged += BindingOnPropertyChanged;
            
            SetSpecialBackground();
        }

        private void BindingOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SpecialBackground matters here; every other property name is ignored.
            if (e.PropertyName == nameof(WorkViewButtonBinding.SpecialBackground))
                SetSpecialBackground();
        }

        private void SetSpecialBackground()
        {
            // If either the converter or the binding is null, nothing is copied and no change is
            // raised.
            if (StatusBackgroundConverter != null && WorkViewButtonBinding != null)
            {
                StatusBackgroundConverter.SpecialStatusValue = WorkViewButtonBinding.SpecialBackground;
                // Raising this change makes bindings that read WorkViewButtonBinding run again, so
                // the converter applies the new SpecialStatusValue.
                OnPropertyChanged(nameof(WorkViewButtonBinding));
            }
        }

        /// <summary>
        /// BindableProperty callbacks are static and receive the owning control as bindable, so the
        /// control is cast back to WorkButton to reach its instance method.
        /// </summary>
        private static void BindingCallBack(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((WorkButton) bindable).BindingChanged(oldvalue as WorkViewButtonBinding, newvalue as WorkViewButtonBinding);
        }
    }
}
