/*
 * Static access point to one lazily built Unity container. The first read of Container registers
 * mappings from the "UnityCore" and then the "Unity" configuration sections, then lets each
 * resolved IDependencyRegistrar add its own. All Resolve methods go through Container, so
 * SetConfiguration must come first.
 */
using Microsoft.Extensions.Configuration;
using System;
using ZenvaFen.Extensions;
using Unity;

namespace ZenvaFen.Dependency
{
    public class DependencyResolver
    {
        private static volatile UnityContainer _container;
        private static readonly object _containerLock = new object();
        public static UnityContainer Container
        {
            get
            {
                // Built under a lock, so threads reading this at the same time share one container.
                if (_container == null)
                {
                    lock (_containerLock)
                    {
                        if (_container == null)
                        {
                            UnityContainer container = new UnityContainer();
                            RegisterDependencies(container);
                            // Published only after every registration, so a reader skipping the
                            // lock never sees a partly filled container; volatile keeps the write
                            // visible across threads.
                            _container = container;
                        }
                    }
                }
                return _container;
            }
        }

        /// <summary>
        /// Null until SetConfiguration runs, yet building the container reads it.
        /// </summary>
        private static IConfiguration _config;

        private static void RegisterDependencies(UnityContainer container)
        {
            // Get returns null for an absent section, which the checks below treat as no entries.
            DependencyConfig depConfig = _config.GetSection("UnityCore").Get<DependencyConfig>();

            if (depConfig?.Entries != null)
            {
                foreach (DependencyConfigEntry entry in depConfig.Entries)
                {
                    // Target joins with Assembly, e.g. "A.B" and "C" give "A.B, C". Source goes to
                    // Type.GetType as written.
                    container.RegisterType(Type.GetType(entry.Source), Type.GetType(entry.Target + ", " + entry.Assembly), entry.Name);
                }
            }

            // Read second, so a "Unity" entry with the same interface and name replaces the
            // "UnityCore" one.
            depConfig = _config.GetSection("Unity").Get<DependencyConfig>();

            if (depConfig?.Entries != null)
            {
                foreach (DependencyConfigEntry entry in depConfig.Entries)
                {
                    container.RegisterType(Type.GetType(entry.Source), Type.GetType(entry.Target + ", " + entry.Assembly), entry.Name);
                }
            }

            // Unity's ResolveAll returns only named registrations, so a registrar needs a Name to
            // run.
            IEnumerable<IDependencyRegistrar> registrars = container.ResolveAll<IDependencyRegistrar>();

            foreach (IDependencyRegistrar reg in registrars)
            {
                reg.RegisterTypes(container);
            }
        }

        public static T Resolve<T>()
        {
            return Container.TryResolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return Container.TryResolve<T>(name);
        }

        public static IEnumerable<T> ResolveAll<T>()
        {
            return Container.TryResolveAll<T>();
        }

        public static object Resolve(Type type, string name)
        {
            return Container.TryResolve(type, name);
        }

        public static IEnumerable<object> ResolveAll(Type type)
        {
            return Container.TryResolveAll(type);
        }

        public static IUnityContainer GetContainer()
        {
            return Container;
        }

        internal static void SetConfiguration(IConfiguration configuration)
        {
            _config = configuration;
        }
    }
}
