/*
 * Holds only a device name, settable after construction, with no change notification.
 */
namespace TraceApp.Model
{
    public class BluetoothNMEADevice
    {
        public string Name { get; set; }
    }
}
