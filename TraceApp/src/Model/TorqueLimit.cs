namespace TraceApp.Model
{
    /// <summary>
    /// A band of torque values (e.g. the valid one); Target is its middle and Range its half width.
    /// </summary>
    public class TorqueLimit
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public TorqueMeasurement.TorqueUnitType Unit { get; set; }

        public double Target => (MinValue + MaxValue) / 2;

        public double Range => (MaxValue - MinValue) / 2;
    }
}
