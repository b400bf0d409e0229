namespace TraceApp.Model
{
    /// <summary>
    /// Settings of the find-by-GPS screen: the two guide texts and the distances D1 &gt; D2 &gt; D3
    /// at which the guide changes.
    /// </summary>
    public class FindParameters
    {
        public string GuideTextGrey { get; set; }

        public string GuideTextActive { get; set; }

        public double D1 { get; set; }

        public double D2 { get; set; }

        public double D3 { get; set; }
    }
}
