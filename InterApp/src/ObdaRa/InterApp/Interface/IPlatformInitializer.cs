/*
 * Lets a platform-specific class add its registrations to a given IContainer.
 */
using InterApp.DI;

namespace ObdaRa.InterApp.Interface
{
    public interface IPlatformInitializer
    {
        void Initialize(IContainer container);
    }
}
