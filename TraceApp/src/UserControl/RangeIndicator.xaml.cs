/*
 * Draws a horizontal bar of value ranges on a SkiaSharp canvas, with an outlined marker at the
 * current value. Setting either bindable property calls Invalidate, which queues a repaint.
 * OnPainting then rebuilds the whole picture from Ranges and CurrentValue. The smallest MinValue
 * maps to the left edge and the largest MaxValue to the right. Ranges flagged true are drawn tall
 * in dark_blue, and the rest are drawn shorter in dark_grey. Range holds the two bounds used as
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amotus_Math;
using LanriVex;
using GF_Ui;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeIndicator : ContentView
    {
        /// <summary>
        /// A new value triggers a repaint. The marker position is clamped to the span of the
        /// ranges, so a value outside them is drawn at an edge.
        /// </summary>
        public static BindableProperty CurrentValueProperty =
            BindableProperty.Create(
                nameof( CurrentValue ),
                typeof( double ),
                typeof( RangeIndicator ),
                0.0,
                BindingMode.TwoWay,
                propertyChanged: Invalidate );

        /// <summary>
        /// Keys are the bounds to draw, and values choose the style. Invalidate runs only when this
        /// property is set to another object; nothing here listens for changes made inside the
        /// dictionary.
        /// </summary>
        public static BindableProperty RangesProperty =
            BindableProperty.Create(
                nameof( Ranges ),
                typeof( ObservableDictionary<Range, Boolean> ),
                typeof( RangeIndicator ),
                null,
                BindingMode.TwoWay,
                propertyChanged: Invalidate );

        public virtual double CurrentValue
        {
            get => ( double ) GetValue( CurrentValueProperty );
        }

        public virtual ObservableDictionary<Range, Boolean> Ranges
        {
            get => ( ObservableDictionary<Range, Boolean> ) GetValue( RangesProperty );
        }

        public RangeIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the shared change callback for both properties. It does not draw; it queues a
        /// repaint that ends up in OnPainting.
        /// </summary>
        private static void Invalidate( BindableObject bindable, object oldValue, object newValue )
        {
            ( ( RangeIndicator ) bindable ).CanvasView.InvalidateSurface();
        }

        private void OnPainting( object sender, SKPaintSurfaceEventArgs e )
        {
            SKSurface surface = e.Surface;
            SKCanvas canvas   = surface.Canvas;

            int strokeWidth = 4;

            double width  = e.Info.Width;
            double height = e.Info.Height;

            float scaled_height = ( float ) ( height * 0.8 );
            float scaled_y      = ( float ) ( height * 0.1 );

            SKPaint strokePaint = new SKPaint
                                  {
                                      IsAntialias = true,
                                      Style       = SKPaintStyle.Stroke,
                                      Color       = SKColors.Black
                                  };

            canvas.Clear( SKColors.Transparent );

            if ( Ranges == null || Ranges.Count == 0 )
            {
                return;
            }

            // The ranges will be stored in a dictionary with the key being
            // the bounds and the value being a boolean representing
            // whether the measurement is inside the bounds.
            List<Range> ordered = Ranges.Keys.OrderBy( r => r.MinValue ).ToList();

            // The list is sorted by MinValue, so its first entry holds the overall minimum. The
            // maximum needs its own sort by MaxValue, because a range that starts earlier may end
            // later.
            double minimum = ordered.First().MinValue;
            double maximum = ordered.OrderBy( r => r.MaxValue ).Last().MaxValue;

            // This will be the """logical""" width.
            double range = maximum - minimum;

            // Maps a value to a pixel x. For example, ranges spanning 0 to 30 on a 200-pixel
            // canvas put 15 at 15 / 30 * 200 = 100.
            float find_pos( double x )
            {
                return ( float ) ( ( GenericExtension.Clamp( x, minimum, maximum ) - minimum ) / range * width );
            }

            void paint_border_rectangle( float start_x, float start_y, float x_size, float y_size, SKPaint paint )
            {
                canvas.DrawRect( start_x, start_y, x_size, y_size, paint );
            }

            // A zero span would divide by zero in find_pos, so a single point, or a canvas with no
            // size, is left cleared.
            if ( range <= 0 || width <= 0 || height <= 0 )
            {
                return;
            }

            Color fillcol = ( Color ) Application.Current.Resources[ "dark_blue" ];

            SKPaint fillPaint = new SKPaint
                                {
                                    IsAntialias = true,
                                    Style       = SKPaintStyle.Fill,
                                    Color       = fillcol.ToSKColor()
                                };

            foreach ( var range_ in ordered )
            {
                if ( Ranges.ContainsKey( range_ ) )
                {
                    var iscorrect = Ranges[ range_ ];
                    var col       = iscorrect ? ( Color ) Application.Current.Resources[ "dark_blue" ] : ( Color ) Application.Current.Resources[ "dark_grey" ];
                    // Flagged ranges fill 80% of the height starting 10% down, and others fill 40%
                    // starting 30% down, so both stay vertically centred.
                    scaled_height = ( float ) ( height * ( iscorrect ? 0.8 : 0.4 ) );
                    scaled_y      = ( float ) ( height * ( iscorrect ? 0.1 : 0.3 ) );
                    fillPaint     = new SKPaint
                                    {
                                        IsAntialias = true,
                                        Style       = SKPaintStyle.Fill,
                                        Color       = col.ToSKColor()
                                    };
                }

                float x = find_pos( range_.MinValue );
                float y = find_pos( range_.MaxValue );
                // Here x and y are the left and right pixel edges of the range, not two axes; the
                // width passed is their difference.
                paint_border_rectangle( x, scaled_y, y - x, scaled_height, fillPaint );
            }

            // Draw an outlined marker at the current value.
            float real = find_pos( CurrentValue );
            // The marker is three stroke widths wide (12 pixels), spans the full height and is
            // centred on the value's pixel x.
            float diff = strokeWidth * 3;
            paint_border_rectangle( real - diff * 0.5f, 0, diff, ( float ) height, strokePaint );
        }
    }

    /// <summary>
    /// Holds one pair of bounds; RangeIndicator uses MinValue as the left edge and MaxValue as the
    /// right edge.
    /// </summary>
    public class Range : PropertyChangedBase
    {
        private double _minValue;
        private double _maxValue;

        public Range( double minvalue, double maxvalue )
        {
            this.MinValue = minvalue;
            MaxValue      = maxvalue;
        }

        public double MinValue { get => _minValue;
            set
            {
                // An equal value returns early, so no change notification is raised.
                if ( _minValue == value ) return;
                SetField( ref _minValue, value, () => MinValue );
                OnPropertyChanged( nameof( MinValue ) );
            }
        }

        public double MaxValue { get => _maxValue;
            set
            {
                if ( _maxValue == value ) return;
                SetField( ref _maxValue, value, () => MaxValue );
                OnPropertyChanged( nameof( MaxValue ) );
            }
        }
    }
}
