/*
 * IInitialize implementation whose Initialize does nothing when called.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultInitialize : IInitialize
    {
        public void Initialize()
        {
        }
    }
}
