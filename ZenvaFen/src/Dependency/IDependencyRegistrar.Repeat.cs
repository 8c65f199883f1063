/*
 * Contract for a module that registers its types into a Unity container.
 */
using Unity;

namespace ZenvaFen.Dependency
{
    public interface IDependencyRegistrar
    {
        void RegisterTypes(IUnityContainer container);
    }
}
