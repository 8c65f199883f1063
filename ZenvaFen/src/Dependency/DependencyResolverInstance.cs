/*
 * Instance wrapper over the static DependencyResolver, registered as the IDependencyResolver
 * singleton, that can also list container registrations by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ZenvaFen.Dependency
{
    public class DependencyResolverInstance : IDependencyResolver
    {
        public T Resolve<T>()
        {
            return DependencyResolver.Resolve<T>();
        }

        public T Resolve<T>(string name)
        {
            return DependencyResolver.Resolve<T>(name);
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            return DependencyResolver.ResolveAll<T>();
        }

        public IUnityContainer GetContainer()
        {
            return DependencyResolver.GetContainer();
        }


        public IEnumerable<Unity.IContainerRegistration> GetEntries<T>()
        {
            return GetEntries(typeof(T));
        }


        public IEnumerable<Unity.IContainerRegistration> GetEntries(Type type)
        {
            // RegisteredType is compared exactly, so named and unnamed registrations both appear,
            // and open generics need a form like typeof(IDataService<,>).
            return DependencyResolver.Container.Registrations.Where(a => a.RegisteredType == type);
        }
    }
}
