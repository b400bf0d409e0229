using System;
using Xamarin.Forms;

namespace TraceApp.Extensions
{
    /// <summary>
    /// Bindable properties that call back when their value changes.
    /// </summary>
    public static class BindingExtensions
    {
        public static BindableProperty CreateWithEvent(string propertyName, Type returnType, Type declaringType,
            BindableProperty.BindingPropertyChangedDelegate propertyChanged, BindingMode defaultBindingMode = BindingMode.OneWay,
            object defaultValue = null)
        {
            // A value type without a given default starts at its own default (0, false, ...).
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }

            return BindableProperty.Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged: propertyChanged);
        }
    }
}
