/*
 * Stores session values as JSON text encoded with Encoding.Default and reads them back the same
 * way. The readers swallow every exception, so a null session, a missing key, bad JSON or a
 * mismatched type all yield null or default(T).
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace ZenvaFen.Session
{
    public static class SessionExtensions
    {
        public static object GetValue(this ISession session, string key)
        {
            if (session == null) return null;

            try
            {
                if (session.TryGetValue(key, out byte[] value))
                {
                    // Without a target type, Json.NET returns its own token types, such as a
                    // JObject for an object.
                    return JsonConvert.DeserializeObject(Encoding.Default.GetString(value));
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        public static T GetValue<T>(this ISession session, string key)
        {
            if (session == null) return default(T);

            try
            {
                if (session.TryGetValue(key, out byte[] value))
                {
                    return (T)JsonConvert.DeserializeObject(Encoding.Default.GetString(value), typeof(T));
                }
            }
            catch (Exception)
            {
                
            }

            return default(T);
        }

        public static void Set(this ISession session, string key, object value)
        {
            // This resolves to ISession's instance Set(string, byte[]), not to this method,
            // because instance methods win over extensions. A null session is ignored.
            if (session != null) session.Set(key, Encoding.Default.GetBytes(JsonConvert.SerializeObject(value)));
        }
    }
}
