/*
 * Marker attribute with no data, placed on classes such as CachedService to flag them as cached
 * services.
 */
using System;
using ZenvaFen.Extensions;
using ZenvaFen.Persistance;

namespace ZenvaFen.Caching
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CachedServiceAttribute : Attribute
    {
        public CachedServiceAttribute()
        {
        }
    }
}
