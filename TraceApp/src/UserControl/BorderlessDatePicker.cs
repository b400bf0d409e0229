/*
 * DatePicker subclass that adds no members and behaves as a plain DatePicker.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class BorderlessDatePicker : DatePicker
    {
    }
}
