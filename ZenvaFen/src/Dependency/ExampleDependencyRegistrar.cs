using Unity;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Registers ExampleDataSource under the name "example", so resolving it takes that name; an
    /// unnamed resolve of the open generic will not find it.
    /// </summary>
    public class ExampleDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Example implementation to be used in projects as a starting point for 
        /// injection registrations
        /// </summary>
        /// <param name="container">The global container to register against</param>
        public void RegisterTypes(IUnityContainer container)
        {
            // Register a named dependency
            container.RegisterType(typeof(IDataService<,>), typeof(ExampleDataSource), "example");
        }
    }
}
