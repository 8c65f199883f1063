/*
 * Contract over a Unity container: it resolves one, a named or all registrations of a type, and
 * exposes the container and its registration entries by type.
 */
using System;
using System.Collections.Generic;
using Unity;

namespace ZenvaFen.Dependency
{
    public interface IDependencyResolver
    {
        T Resolve<T>();
        T Resolve<T>(string name);
        IEnumerable<T> ResolveAll<T>();
        IUnityContainer GetContainer();
        IEnumerable<IContainerRegistration> GetEntries<T>();
        IEnumerable<IContainerRegistration> GetEntries(Type type);
    }
}
