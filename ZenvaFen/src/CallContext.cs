/*
 * Stores named ambient values that flow with async execution, one AsyncLocal per name, created on
 * the first SetData for that name; GetData returns null for a name never set. CallInAuthContext
 * runs a function on the thread pool with "TDSAuthorization" set to a token, so code the function
 * awaits can read it through GetData.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ZenvaFen
{
    public static class CallContext
    {
        private static ConcurrentDictionary<string, AsyncLocal<object>> state =
            new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static void SetData(string name, object data)
        {
            lock (state)
            {
                // Assigning Value changes only the current execution context and the contexts that
                // flow from it, so the caller of Task.Run keeps its own value.
                state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;
            }
        }

        public static object GetData(string name)
        {
            lock (state)
            {
                return state.TryGetValue(name, out var data) ? data.Value : default(object);
            }
        }

        // Call any function in any authorization context
        public static Task CallInAuthContext(Guid authToken, Func<Task> func)
        {
            return Task.Run(
                async () =>
                {
                    try
                    {
                        SetData("TDSAuthorization", authToken);
                        await func();
                    }
                    finally
                    {
                        // Runs even if func throws, so the entry is reset to null before the task
                        // completes.
                        SetData("TDSAuthorization", null);
                    }
                });
        }

        public static Task<T> CallInAuthContext<T>(Guid authToken, Func<Task<T>> func)
        {
            return Task.Run(async () =>
            {
                try
                {
                    SetData("TDSAuthorization", authToken);
                    return await func();
                }
                finally
                {
                    SetData("TDSAuthorization", null);
                }
            });
        }
    }
}
