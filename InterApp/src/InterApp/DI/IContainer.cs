/*
 * Lists how services are resolved, by generic or runtime type, and registered: transient,
 * singleton, or one fixed instance.
 */
using System;
namespace InterApp.DI
{
    public interface IContainer
    {
        T Resolve<T>() where T : class;
        T Resolve<T>(Type type) where T : class;
        Object Resolve(Type type);
        void RegisterTransient<T, Y>() where Y : class, T;
        void RegisterSingleton<T, Y>() where Y : class, T;
        void RegisterSingleton<T>(T implementation);
    }
}
