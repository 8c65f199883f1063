/*
 * Contract for a component that needs a separate parameterless initialization step.
 */
namespace ZenvaFen.Dependency
{
    public interface IInitialize
    {
        void Initialize();
    }
}
