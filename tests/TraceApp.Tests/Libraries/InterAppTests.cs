/*
 * Exercises the InterApp DI container and TorviTra's UriFix. The nested IClock, Clock and
 * Scheduler types give the container a constructor dependency to fill. IMissing is never
 * registered, so both forms of Resolve can be checked on an unknown type.
 */
using InterApp;
using InterApp.DI;
using TorviTra;
using Xunit;

namespace TraceApp.Tests.Libraries
{
    public class InterAppTests
    {
        public interface IClock
        {
        }

        public class Clock : IClock
        {
        }

        public class Scheduler
        {
            /// <summary>
            /// This is Scheduler's only constructor, so the container must supply the registered
            /// IClock to build it.
            /// </summary>
            public Scheduler(IClock clock)
            {
                Clock = clock;
            }

            public IClock Clock { get; }
        }

        public interface IMissing
        {
        }

        [Fact]
        public void ContainerInjectsConstructorsAndKeepsSingletons()
        {
            IContainer container = new DIContainer();
            container.RegisterSingleton<IClock, Clock>();
            container.RegisterTransient<Scheduler, Scheduler>();
            var fix = new UriFix();
            container.RegisterSingleton<TorviTra.Interfaces.IUriFix>(fix);

            var first = container.Resolve<Scheduler>();
            // The non-generic Resolve returns object, hence the cast.
            var second = (Scheduler)container.Resolve(typeof(Scheduler));

            // The transient registration yields a new Scheduler on each resolve, while both share
            // the one singleton Clock.
            Assert.NotSame(first, second);
            Assert.Same(first.Clock, second.Clock);
            Assert.Same(fix, container.Resolve<TorviTra.Interfaces.IUriFix>());
            // For an unregistered type, the non-generic Resolve gives null, while the generic one
            // throws.
            Assert.Null(container.Resolve(typeof(IMissing)));
            Assert.ThrowsAny<System.Exception>(() => container.Resolve<IMissing>());
        }

        [Fact]
        public void UriFixMapsDomainsAndFixesSchemes()
        {
            var fix = new UriFix();
            // The assertions below rest on these three registrations from DrareTec's constants.
            fix.RegisterPackageId(DrareTec.PackageId);
            fix.RegisterAppStoreId(DrareTec.AppStoreId);
            fix.RegisterSchemeFix(DrareTec.AndroidSchemeFix);

            Assert.Equal("com.teltalin.asbuiltdrawingapp", fix.DomainToPackageId("com.teltalin.as-built-drawing-app"));
            // A domain with no registration comes back unchanged.
            Assert.Equal("unknown.app", fix.DomainToPackageId("unknown.app"));
            Assert.Equal("YOUR_APP_STORE_ID", fix.DomainToAppStoreId("com.teltalin.trace-app"));
            // In the fixed scheme the hyphen is dropped and "ABD" becomes lower case. A link that
            // is already http(s) is left as it is.
            Assert.StartsWith("com.teltalin.traceapp://abd/sketch?data=", fix.FixScheme("com.teltalin.trace-app://ABD/sketch?data=x"));
            Assert.Equal("https://example.org/a", fix.FixScheme("https://example.org/a"));
        }
    }
}
