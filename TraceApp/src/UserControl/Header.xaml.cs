/*
 * A header view that passes taps on its grid to the bound view model's header command, and opens
 * the demo information link after five demo taps within ten seconds. The tap counter and stopwatch
 * keep their values across OnDemoTapped calls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using TraceApp.Abstract;
using Xamarin.Essentials;
using TraceApp.Model;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Header : ContentView
    {
        Stopwatch sw = new Stopwatch();
        int taps;

        public Header()
        {
            InitializeComponent();
            
            var grid = this.FindByName<Grid>("HeaderGrid");

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

            // When BindingContext is not a ViewModelWithHeader, the null-conditional skips the
            // command.
            tapGestureRecognizer.Tapped += (sender, e) => {
                (this.BindingContext as ViewModelWithHeader)?.OnHeaderClicked.Execute(this);
            };
            grid.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void OnDemoTapped(object sender, System.EventArgs args)
        {
            // The first tap of a sequence restarts timing, so the ten-second window counts from
            // that tap. For example, taps at 0, 2, 4, 6 and 8 seconds open the link.
            if ( this.taps == 0 )
            {
                this.sw.Reset();
                this.sw.Start();
            }
            if (this.sw.ElapsedMilliseconds < 10000)
            {
                this.taps++;
                if (this.taps == 5)
                {
                    // Resetting here lets a new five-tap sequence begin.
                    this.taps = 0;
                    this.sw.Stop();
                    try
                    {
                        Launcher.OpenAsync(Constant.DEMO_INFO_URL);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            } else
            {
                // A tap after ten seconds is not counted. It only clears the sequence, and the
                // next tap starts timing again.
                this.taps = 0;
                this.sw.Stop();
            }
        }
    }
}
