namespace TraceApp.Model
{
    /// <summary>
    /// A picker entry: an id (null for the blank entry) and the name shown.
    /// </summary>
    public class BasicIdNameItem
    {
        public int? Id { get; set; }

        public string Name { get; set; }
    }
}
