/*
 * Map pin that carries an icon colour string and raises a change notice only when the new value
 * differs by ordinal comparison.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TraceApp.UserControl
{
    public class CustomPin : Pin
    {
        private string iconColor;
        public string IconColor
        {
            get => iconColor;
            set
            {
                if (String.Equals(iconColor, value, StringComparison.Ordinal))
                    return;
                iconColor = value;
                OnPropertyChanged("IconColor");
            }
        }
    }
}
