/*
 * Registers an assembly's types with a Unity container by service interface. A subclass supplies
 * the assembly, and RegisterTypes scans all of its types once per listed interface, mapping each
 * match under its lowercased class name. DependencyResolver calls RegisterTypes on every resolved
 * registrar while building its container.
 */
using System.Reflection;
using Unity;

namespace ZenvaFen.Dependency
{
    public abstract class DependencyRegistrarBase : IDependencyRegistrar
    {
        protected abstract Assembly GetAssembly();

        public void RegisterTypes(IUnityContainer container)
        {
            Assembly tempAssembly = GetAssembly();

            //Linked Data
            RegisterType(typeof(IDataService<,>), tempAssembly, container);
            RegisterType(typeof(ILinkedDataService<,>), tempAssembly, container);
            RegisterType(typeof(ILinkedDataObjectService<>), tempAssembly, container);
            RegisterType(typeof(IDeferredRequest<,>), tempAssembly, container);

            // One class can match several interfaces here and is then registered under each.
            RegisterType<IService>(tempAssembly, container);
            RegisterType<ICacheWatch>(tempAssembly, container);
            RegisterType<IStatusService>(tempAssembly, container);
            RegisterType<IInitialize>(tempAssembly, container);
            RegisterType<IInterfaceFileSource>(tempAssembly, container);
            RegisterType<IAppInfo>(tempAssembly, container);

            RegisterType<IMenuSource>(tempAssembly, container);
            RegisterType<IConfigSource>(tempAssembly, container);
            RegisterType<ISpreadsheetImport>(tempAssembly, container);
            RegisterType<IFileSource>(tempAssembly, container);
            RegisterType<IFileLockingHandler>(tempAssembly, container);
            RegisterType<ILogInfo>(tempAssembly, container);
            RegisterType<INgApp>(tempAssembly, container);
            RegisterType<IConfigurationSource>(tempAssembly, container);
            RegisterType<ICustomConfigurationSource>(tempAssembly, container);
            RegisterType<ISessionInitialiser>(tempAssembly, container);
            RegisterType<IDateSource>(tempAssembly, container);
            RegisterType<IMapperConfig>(tempAssembly, container);
            RegisterType<IUserSpreadsheetmport>(tempAssembly, container);

        }

        private void RegisterType<T>(Assembly assembly, IUnityContainer container)
        {
            RegisterType(typeof(T), assembly, container);
        }

        private void RegisterType(Type type, Assembly assembly, IUnityContainer container)
        {
            // GetInterfaces includes interfaces inherited from base classes, so a subclass of an
            // implementing class also matches.
            foreach (Type t in assembly.GetTypes())
            {
                // The first test matches exact interfaces. The second matches open generic
                // definitions, which no type lists directly; for example, a class implementing
                // IDataService<A, B> matches typeof(IDataService<,>).
                if (t.GetInterfaces().Contains(type)
                        || t.GetInterfaces().Any(a => a.IsGenericType && a.GetGenericTypeDefinition() == type)
                    )
                {
                    // DefaultMenuSource is registered as "defaultmenusource"; classes sharing a
                    // simple name share a registration name.
                    container.RegisterType(type, t, t.Name.ToLower());
                }
            }
        }
    }
}
