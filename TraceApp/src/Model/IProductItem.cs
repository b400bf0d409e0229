namespace TraceApp.Model
{
    /// <summary>
    /// A row of a product list that can be tapped.
    /// </summary>
    public interface IProductItem
    {
    }
}
