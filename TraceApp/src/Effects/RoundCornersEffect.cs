/*
 * The attached property's change handler is the only place the effect is added or removed. It
 * looks for an existing instance first, so an element holds at most one. Changes on objects that
 * are not Elements are ignored.
 */
using System.Linq;
using Xamarin.Forms;

namespace TraceApp.Effects
{
    /// <summary>
    /// effects:RoundCornersEffect.CornerRadius: rounds a view's corners. A radius above 0 attaches
    /// the platform effect "TraceApp.RoundCornersEffect" to the view; 0 takes it off again.
    /// </summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0, propertyChanged: OnCornerRadiusChanged);

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);

        private static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
            {
                return;
            }

            var effect = element.Effects.OfType<RoundCornersRoutingEffect>().FirstOrDefault();
            // Going from 5 to 8 finds the effect already there and adds nothing, and a negative
            // radius counts like 0 and removes it.
            if ((int)newValue > 0 && effect == null)
            {
                element.Effects.Add(new RoundCornersRoutingEffect());
            }
            else if ((int)newValue <= 0 && effect != null)
            {
                element.Effects.Remove(effect);
            }
        }

        private class RoundCornersRoutingEffect : RoutingEffect
        {
            /// <summary>
            /// The routing name has to match the group and effect name the platform effect is
            /// exported under, or it resolves to nothing.
            /// </summary>
            public RoundCornersRoutingEffect() : base("TraceApp.RoundCornersEffect")
            {
            }
        }
    }
}
