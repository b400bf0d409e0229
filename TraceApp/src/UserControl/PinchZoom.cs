/*
 * Scales its Content between 1 and 4 with a pinch. While the content is scaled above 1, a pan
 * moves it, bounded to the zoomed area. Both handlers share the Content's Scale and Translation
 * values: pinch sets the anchor and scale, and pan reads the scale to limit its offsets.
 */
using System;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    /// <summary>
    /// Holds a view that two fingers zoom (1x to 4x) around the pinch point and one finger pans
    /// while zoomed.
    /// </summary>
    public class PinchZoom : ContentView
    {
        private const double MaxScale = 4;

        private double _startScale = 1;
        private double _panX;
        private double _panY;

        public PinchZoom()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    _startScale = Content.Scale;
                    // ScaleOrigin is relative (0 to 1), like AnchorX and AnchorY, so the zoom
                    // centres on the fingers.
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    // e.Scale is the change since the last update, weighted by the start scale.
                    // Example: start 2 and update 1.1 give 2 + 0.1 × 2 = 2.2, which is then
                    // clamped to the range 1 to 4.
                    Content.Scale = Math.Max(1, Math.Min(MaxScale, Content.Scale + (e.Scale - 1) * _startScale));
                    break;
                case GestureStatus.Completed:
                    // The clamp keeps Scale at 1 or more, so this means fully zoomed out; the
                    // offset is cleared so the content sits back in place.
                    if (Content.Scale <= 1)
                    {
                        Content.TranslationX = 0;
                        Content.TranslationY = 0;
                    }
                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Content == null || Content.Scale <= 1)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // TotalX and TotalY count from the gesture start, so the offset at the start
                    // is kept and added to them.
                    _panX = Content.TranslationX;
                    _panY = Content.TranslationY;
                    break;
                case GestureStatus.Running:
                    // Half the extra size: a width of 300 at scale 2 allows -150 to 150.
                    var limitX = Width * (Content.Scale - 1) / 2;
                    var limitY = Height * (Content.Scale - 1) / 2;
                    Content.TranslationX = Math.Max(-limitX, Math.Min(limitX, _panX + e.TotalX));
                    Content.TranslationY = Math.Max(-limitY, Math.Min(limitY, _panY + e.TotalY));
                    break;
            }
        }
    }
}
