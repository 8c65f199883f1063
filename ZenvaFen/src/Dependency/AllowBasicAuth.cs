using System;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Marks the class as available for basic authentication
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowBasicAuth : Attribute
    { }
}
