/*
 * Stores objects in the ASP.NET Core session as JSON strings and reads them back with
 * Newtonsoft.Json.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace ZenvaFen.Extensions
{
    public static class SessionExtensions
    {
        public static void SetObjectAsJson(this ISession session, string key, object value)
        {
            session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static T GetObjectFromJson<T>(this ISession session, string key)
        {
            string value = session.GetString(key);
            // A missing key gives default(T), e.g. 0 for int or null for a class, without
            // deserializing.
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }
    }
}
