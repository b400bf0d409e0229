// Stand-in for Unity 4 (namespace Microsoft.Practices.Unity): the [InjectionMethod] marker TraceApp puts on methods;
// the app's container (Ninject) does not read it.
using System;

namespace Microsoft.Practices.Unity
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class InjectionMethodAttribute : Attribute
    {
    }
}
