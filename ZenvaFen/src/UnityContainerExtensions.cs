using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace ZenvaFen
{
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Resolve if found ELSE null if not found
        /// </summary>
        public static T TryResolve<T>(this IUnityContainer container)
        {
            // Any exception is swallowed, including one thrown by a service constructor. A broken
            // registration therefore looks the same as a missing one.
            try
            {
                // When several registrations exist, the last one in the sequence wins. An empty
                // sequence gives default.
                var service = container.ResolveAll<T>().LastOrDefault();
                return service ?? default;
            }
            catch (Exception)
            {
                // For a value type T this is the type's default value, such as 0, not null.
                return default;
            }
        }

        /// <summary>
        /// Resolve if found ELSE null if not found
        /// </summary>
        public static object TryResolve(this IUnityContainer container, Type type)
        {
            try
            {
                var service = container.ResolveAll(type).LastOrDefault();
                return service ?? null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolve if found by name ELSE null if not found
        /// </summary>
        public static T TryResolve<T>(this IUnityContainer container, string name)
        {
            try
            {
                // Only the registration with this exact name is resolved.
                var service = container.Resolve<T>(name);
                return service ?? default;
            }
            catch (Exception)
            {
                // For a value type T this returns the type's default value, not null.
                return default;
            }
        }

        /// <summary>
        /// Resolve if found by name ELSE null if not found
        /// </summary>
        public static object TryResolve(this IUnityContainer container, Type type, string name)
        {
            try
            {
                var service = container.Resolve(type, name);
                return service ?? null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolve if found else null if not found
        /// </summary>
        public static IEnumerable<T> TryResolveAll<T>(this IUnityContainer container)
        {
            try
            {
                // On failure the result is null, not an empty sequence, so callers must check for
                // null before enumerating.
                return container.ResolveAll<T>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolve if found else null if not found
        /// </summary>
        public static IEnumerable<object> TryResolveAll(this IUnityContainer container, Type type)
        {
            try
            {
                // On failure the result is null, not an empty sequence, so check for null before
                // enumerating.
                return container.ResolveAll(type);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
