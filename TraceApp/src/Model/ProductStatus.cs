namespace TraceApp.Model
{
    /// <summary>
    /// The state of the product shown in the product header.
    /// </summary>
    public enum ProductStatus
    {
        None
    }
}
