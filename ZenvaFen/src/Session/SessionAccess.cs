/*
 * Static entry point for per-user state. CurrentSession picks the HTTP session when one exists and
 * the shared MockSession otherwise. The claim helpers read from the signed-in user's claims or, in
 * Transient mode, from that session instead. Outside Transient mode, claim writes go to the
 * IIdentityProvider resolved from DependencyResolver, with values JSON-encoded for GetClaim<T> to
 * decode. Configure must run first to supply the context accessor; until then calls use
 * MockSession and claim reads return null.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Security.Claims;
using ZenvaFen.Dependency;
using Microsoft.Extensions.Hosting;

namespace ZenvaFen.Session
{
    public class SessionAccess
    {
        static IHttpContextAccessor? _contextAccessor;
        private static string? _environmentMode;
        #region Transient support

        private static bool _transient = false;

        /// <summary>
        /// A missing claim gives "" rather than null.
        /// </summary>
        public static string? ID => GetClaim("AuthID") ?? "";
        public static int UserID => GetUserId();
        public static string? EnvironmentMode => _environmentMode;

        public static bool Transient
        {
            get { return _transient; }
            set
            {
                // Clearing before the switch means values written in one mode are not visible
                // after the mode changes.
                Clear();
                _transient = value;
            }
        }

        public static ISession? CurrentSession
        {
            get
            {
                try
                {
                    // Reading HttpContext.Session throws when session middleware is not set up,
                    // and the catch turns that into the MockSession fallback.
                    if (_contextAccessor != null && _contextAccessor.HttpContext != null && _contextAccessor.HttpContext.Session != null)
                        return _contextAccessor?.HttpContext?.Session;
                    return MockSession.Instance;
                }
                catch
                {
                    return MockSession.Instance;
                }
            }
        }

        public static HttpContext? CurrentContext
        {
            get
            {
                return _contextAccessor?.HttpContext;
            }
            set
            {
                if (_contextAccessor != null)
                    _contextAccessor.HttpContext = value;
            }
        }

        public static object? Get(string key)
        {
            return CurrentSession?.GetValue(key);
        }

        public static T? Get<T>(string key)
        {
            return CurrentSession != null ? CurrentSession.GetValue<T>(key) : default(T);
        }

        public static void Set(string key, object? value)
        {
            CurrentSession?.Set(key, value!);
        }

        public static void Clear()
        {
            CurrentSession?.Clear();
        }

        /// <summary>
        /// Each incoming claim type replaces every current claim of that type. For example, current
        /// {Role:A, Name:B} with incoming {Role:C} gives {Name:B, Role:C}. The current claims come
        /// from the context user, and the result is a lazily evaluated sequence.
        /// </summary>
        public static IEnumerable<Claim> MergeClaims(IEnumerable<Claim> claims)
        {
            var currentClaims = CurrentContext?.User?.Claims ?? Enumerable.Empty<Claim>();
            foreach (var claim in claims)
                currentClaims = currentClaims.Where(c => c.Type != claim.Type);
            return currentClaims.Concat(claims);
        }

        #endregion

        #region Claims

        public static string GetClaim(string type)
        {
            // In Transient mode, claims are plain session values.
            if (Transient)
                return Get(type)?.ToString()!;
            try
            {
                // A claim type that is absent yields null. An empty string is returned only when
                // reading the claims throws.
                return CurrentContext?.User?.Claims?.FirstOrDefault(a => a.Type == type)?.Value!;
            }
            catch (Exception)
            {
                // Not trapping repeated errors 
            }
            return string.Empty;
        }

        /// <summary>
        /// Outside Transient mode the value is always JSON-serialized, strings included. So "abc"
        /// is stored as "\"abc\"", and GetClaim&lt;string&gt; returns abc.
        /// </summary>
        public static async Task SetClaim<T>(string type, T value)
        {
            if (Transient)
                Set(type, value);
            else
                await DependencyResolver.Resolve<IIdentityProvider>().AddClaimToIdentity(type, Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }

        public static async Task SetClaims(IDictionary<string, object?> claims)
        {
            if (Transient)
            {
                foreach (var claim in claims)
                    Set(claim.Key, claim.Value);
            }
            else
            {
                // Strings are stored unquoted and other values as JSON. Each value must be
                // non-null because GetType is called on it.
                var newClaims = claims.Select(entry => new Claim(entry.Key, entry.Value!.GetType() == typeof(string) ? (string)entry.Value : JsonConvert.SerializeObject(entry.Value)));
                // All claims go to the identity provider in a single UpdateIdentity call.
                await DependencyResolver.Resolve<IIdentityProvider>().UpdateIdentity(newClaims);
            }
        }

        public static T? GetClaim<T>(string type)
        {
            if (Transient)
                return Get<T>(type);
            var result = GetClaim(type);
            // Only null skips deserialization. Text that is not valid JSON for T lands in the
            // catch and yields default.
            if (result != null)
            {
                try
                {
                    return (T?)JsonConvert.DeserializeObject(result, typeof(T));
                }
                catch (Exception)
                {
                    // Although this is not a great way to handle as the original issue would be masked by an exception here,
                    // we are seeing issues where the DB encrypted value can be cut when using standard MSSQL connection
                    // we are working around this through a twofold approach:
                    // 1) Log the error (which we do to knowledgebase in Auth service account cookie handling)
                    // 2) Return null 
                    // This is just for protection - user might get logged repeatedly
                    return default(T);
                }
            }
            return default(T);
        }

        public static async Task RemoveClaim(string type)
        {
            // Transient removal stores null under the key instead of deleting it.
            if (Transient)
                Set(type, null);
            else
                await DependencyResolver.Resolve<IIdentityProvider>().RemoveClaimFromIdentity(type);
        }

        #region Common convenient values
        public static string? GetUsername()
        {
            return GetClaim(ClaimTypes.NameIdentifier);
        }

        public static int GetUserId()
        {
            var result = GetClaim("UserID");
            // A missing claim gives 0. Any text that is present goes through int.Parse, which
            // throws on non-numeric input.
            return result != null ? int.Parse(result) : 0;
        }

        public static Guid GetTDSAuthorization()
        {
            var result = GetClaim("TDSAuthorization");
            // A missing claim gives Guid.Empty. Text that is present must parse as a Guid, or the
            // constructor throws.
            return result != null ? new Guid(result) : Guid.Empty;
        }

        public static long? GetFileId()
        {
            // The file ID and date are plain session values, not claims. They ignore Transient
            // mode and follow whichever session CurrentSession picks.
            return Get<long?>("FileID");
        }

        public static DateTime? GetDate()
        {
            return Get<DateTime?>("CurrentDate");
        }

        public static void SetFileId(long? fileId)
        {
            Set("FileID", fileId);
        }

        public static void SetDate(DateTime? date)
        {
            Set("CurrentDate", date);
        }

        public static void SetFileIdAndDate(long fileId, DateTime date)
        {
            Set("FileID", fileId);
            Set("CurrentDate", date);
        }

        public static void ClearFileId()
        {
            Set("FileID", null);
        }

        public static void ClearDate()
        {
            Set("CurrentDate", null);
        }
        #endregion
        #endregion

        internal static void Configure(IHttpContextAccessor contextAccessor, IHostEnvironment environment)
        {
            _contextAccessor = contextAccessor;
            // Any environment that is neither Development nor Staging, including custom names,
            // maps to "production".
            _environmentMode = environment.IsDevelopment() ? "development" : environment.IsStaging() ? "staging" : "production";
        }
    }

    /// <summary>
    /// This class was written to detect a signin loop of some kind, It possibly limits certain things some.
    /// </summary>
    public class SessionAttempts
    {
        const int _maxAttempts = 5;
        const int _bounceSeconds = 5;
        const string _cookieName = "Bounce_Detect.Session";
        /// <summary>
        /// Maps each session fingerprint to its attempt count and the UTC time of its last attempt.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, DateTime>> _attempts = new Dictionary<string, Tuple<int, DateTime>>();

        public static bool Bouncing()
        {
            var tripped = false;
            var fp = Guid.NewGuid().ToString();
            // The fingerprint lives in the session under the cookie name. The first call stores a
            // fresh GUID and later calls reuse it, so counts are kept per session.
            var fpcookie = SessionAccess.Get<string>(_cookieName);
            if (string.IsNullOrEmpty(fpcookie))
                SessionAccess.Set(_cookieName, fp);
            else
                fp = fpcookie;
            // The lock guards the shared static dictionary across concurrent requests.
            lock (_attempts)
            {
                if (_attempts.ContainsKey(fp))
                {
                    var entry = _attempts[fp];
                    System.Diagnostics.Trace.WriteLine($"Session {fp} has had {entry.Item1} attempts, last at {entry.Item2:o}");
                    // A gap longer than _bounceSeconds since the last call restarts the count at
                    // 1.
                    if (entry.Item2.AddSeconds(_bounceSeconds) < DateTime.UtcNow)
                    {
                        entry = new Tuple<int, DateTime>(1, DateTime.UtcNow);
                    }
                    else
                    {
                        entry = new Tuple<int, DateTime>(entry.Item1 + 1, DateTime.UtcNow);
                        // Trace: calls at 0, 1, 2, 3 and 4 seconds give counts 1 to 5. The fifth
                        // reaches _maxAttempts, returns true and resets the count to 1, so the
                        // next four calls pass again.
                        if (entry.Item1 >= _maxAttempts)
                        {
                            entry = new Tuple<int, DateTime>(1, DateTime.UtcNow);
                            tripped = true;
                        }
                    }
                    _attempts[fp] = entry;
                }
                else
                {
                    _attempts[fp] = new Tuple<int, DateTime>(1, DateTime.UtcNow);
                }

                return tripped;
            }
        }
    }
}
