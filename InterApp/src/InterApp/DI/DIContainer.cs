/*
 * Adapts a Ninject StandardKernel to IContainer, so callers register and resolve services through
 * that interface alone; the settings stop Ninject from loading extension modules automatically.
 */
using System;
using Ninject;

namespace InterApp.DI
{
    public class DIContainer : StandardKernel, IContainer
    {
        public DIContainer() : base(new NinjectSettings
        {
            LoadExtensions = false
        })
        {
        }

        public T Resolve<T>() where T : class => (T)Get<T>();
        /// <summary>
        /// Yields null when nothing resolves or the object is not a T, unlike the parameterless
        /// Resolve, whose Get throws on failure.
        /// </summary>
        public T Resolve<T>(Type type) where T : class => TryGet(type) as T;
        public Object Resolve(Type type) => TryGet(type);
        public void RegisterSingleton<T, Y>() where Y : class, T => Bind<T>().To<Y>().InSingletonScope();
        public void RegisterSingleton<T>(T implementation) => Bind<T>().ToConstant(implementation);
        public void RegisterTransient<T, Y>() where Y : class, T => Bind<T>().To<Y>();
    }
}
