// Stand-in for Xamarin.Essentials' Compass: the sensor reads <app data>/device/compass.txt, one heading in degrees
// from magnetic north per line (invariant culture); Start raises one reading per line in order. No file = no compass.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default = 0,
        UI = 1,
        Game = 2,
        Fastest = 3
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth)
        {
            HeadingMagneticNorth = headingMagneticNorth;
        }

        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading)
        {
            Reading = reading;
        }

        public CompassData Reading { get; }
    }

    public static class Compass
    {
        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// Here sensorSpeed is ignored and every reading is raised synchronously before Start
        /// returns, unlike Xamarin.Essentials, which reports readings in the background;
        /// IsMonitoring stays true until Stop, and a handler that calls Stop ends the loop.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            var lines = DeviceFiles.ReadLines("compass.txt");
            if (lines == null)
            {
                throw new FeatureNotSupportedException("The compass is not supported on this device.");
            }
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Compass has already been started.");
            }
            IsMonitoring = true;
            foreach (var line in lines)
            {
                if (!IsMonitoring)
                {
                    break;
                }
                var heading = double.Parse(line, NumberStyles.Float, CultureInfo.InvariantCulture) % 360.0;
                ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(heading < 0 ? heading + 360.0 : heading)));
            }
        }

        public static void Stop()
        {
            IsMonitoring = false;
        }
    }
}
