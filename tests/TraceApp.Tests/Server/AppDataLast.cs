using System;
using System.Collections.Generic;
using System.Linq;
using TraceApp.Tests.Business;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("TraceApp.Tests.Server.AppDataLast", "TraceApp.Tests")]

namespace TraceApp.Tests.Server
{
    /// <summary>
    /// The app's database connection is opened once per process, by whichever test comes first; the
    /// database tests need it in their own folder, so the collection that sets HOME (the business and
    /// server tests) runs after the others instead of at a random place.
    /// </summary>
    public class AppDataLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(x => x.DisplayName == AppDataFolder.Name).ThenBy(x => x.DisplayName, StringComparer.Ordinal);
    }
}
