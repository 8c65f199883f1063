/*
 * Reflection checks that tell whether the runtime type itself declares the PerformGet or
 * PerformPagedList hooks.
 */
namespace ZenvaFen.Persistance;

public class Service
{
    protected virtual bool SupportsGet()
    {
        var type = GetType();
        // Type names are compared, so a hook overridden only in a parent of the runtime type gives
        // false.
        return (type.GetMethod("PerformGet", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.DeclaringType?.Name == type.Name);
    }

    protected virtual bool SupportsPagedList()
    {
        var type = GetType();
        return (type.GetMethod("PerformPagedList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.DeclaringType?.Name == type.Name);
    }
}
