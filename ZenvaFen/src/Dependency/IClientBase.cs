/*
 * Contract that lets a client's base address be set after it is constructed.
 */
namespace ZenvaFen.Dependency
{
    public interface IClientBase
    {
        void ConfigureBasePath(string baseAddress);
    }
}
