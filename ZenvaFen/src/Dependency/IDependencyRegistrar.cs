using ZenvaFen.Session;
using ZenvaFen.Settings;
using Unity;
using Unity.Injection;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Registering of types is required if they depend on Unity in any way
    /// or are not common support libraries. Consider that whenever application
    /// interaction is required it will need to be called to the Interface. Most
    /// services are likely to be database services based on the Context
    /// </summary>
    public interface IDependencyRegistrar
    {
        /// <summary>
        /// Serface registration for a client to register an interface to a resolver 
        /// in a client where this will likely be decleared.
        /// </summary>
        /// <param name="container">The global container to register against</param>
        void RegisterTypes(IUnityContainer container);
    }
}
