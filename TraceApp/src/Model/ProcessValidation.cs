namespace TraceApp.Model
{
    /// <summary>
    /// The process a traceability code is decoded for; the value is the decoder version used.
    /// </summary>
    public enum ProcessValidation
    {
        Welding = 1
    }
}
