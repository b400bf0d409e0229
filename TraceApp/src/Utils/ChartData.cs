namespace TraceApp.Utils
{
    public class ChartData
    {
        /// <summary>
        /// Theta part of the point
        /// </summary>
        public double Y { get; set; }
        
        /// <summary>
        /// Text of the point
        /// </summary>
        public string Text { get; set; }
        
        /// <summary>
        /// Distance part of the point
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// The first argument is stored in Y (theta) and the second in X (distance); keep this
        /// order when creating points.
        /// </summary>
        public ChartData(double xValue, double yValue, string text)
        {
            Y = xValue;
            X = yValue;
            Text = text;
        }

        /// <summary>
        /// Size of circle on point
        /// </summary>
        public double Size { get; set; } = 20;
    }
}
