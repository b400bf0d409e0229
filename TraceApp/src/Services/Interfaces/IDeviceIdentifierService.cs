namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The identifier of this device, stored with the data it records.
    /// </summary>
    public interface IDeviceIdentifierService
    {
        string GetDeviceId();
    }
}
