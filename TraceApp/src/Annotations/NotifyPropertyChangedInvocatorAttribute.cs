using System;

namespace TraceApp.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged (a hint for code analysis; no behaviour).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
