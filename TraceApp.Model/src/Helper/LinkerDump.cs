using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TraceApp.Model.Attributes;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.Helper
{
    /// <summary>
    /// Lists the table models, which the app otherwise reaches only through reflection (tables
    /// are created from their attributes); App calls it at start-up.
    /// </summary>
    public static class LinkerDump
    {
        public static IReadOnlyList<Type> Link()
        {
            return typeof(User).Assembly.DefinedTypes
                .Where(t => t.GetCustomAttribute<ShouldCreateOnInstallAttribute>(false) != null)
                .Select(t => t.AsType())
                .ToList();
        }
    }
}
