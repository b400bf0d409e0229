/*
 * Subclasses Xamarin.Forms ViewCell without adding any members or behavior.
 */
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    public class StyledViewCell : ViewCell
    {
        public StyledViewCell()
        {
        }
    }
}
