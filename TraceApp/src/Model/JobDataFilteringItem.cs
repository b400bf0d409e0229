namespace TraceApp.Model
{
    /// <summary>
    /// Filter choice for jobs; a null Id can stand for an entry with no real job behind it.
    /// </summary>
    public class JobDataFilteringItem
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public int? SiteId { get; set; }

        /// <summary>
        /// Pickers show the Name.
        /// </summary>
        public override string ToString() => Name;
    }
}
