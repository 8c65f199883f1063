/*
 * Base SignalR hub that authenticates each connection, reads query-string parameters and hands the
 * connection to a ConnectionHandler the subclass creates. On connect it resolves a context id, the
 * FileID for file-based apps and otherwise the school id, builds the handler, stores it in
 * Context.Items and opens it; Message forwards text to that handler and disconnect disposes it.
 * Every entry point first sets the session's CurrentContext from the hub's HTTP context.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ZenvaFen.Communication;
using ZenvaFen.Dependency;

namespace ZenvaFen.Communication
{
    using static Dependency.DependencyResolver;
    using static Session.SessionAccess;
    public abstract class CALLANIXHub : Hub
    {
        /// <summary>
        /// Names registered with AddParameter, filled from the query string on connect, where
        /// FileID and CurrentDate are added too.
        /// </summary>
        private readonly Dictionary<string, string> _parameters;
        protected virtual bool IgnoreSessionIdentity { get; set; } = false;

        public CALLANIXHub()
        {
            _parameters = new Dictionary<string, string>();
        }

        public override async Task OnConnectedAsync()
        {
            CurrentContext = Context.GetHttpContext();
            // Unauthenticated callers are aborted before any handler exists, unless a subclass
            // sets IgnoreSessionIdentity.
            if (!IgnoreSessionIdentity && !CurrentContext.User.Identity.IsAuthenticated)
            {
                Context.Abort();
                return;
            }

            // Add any query string parameters
            foreach (var parameter in _parameters)
                _parameters[parameter.Key] = CurrentContext.Request.Query[parameter.Key];

            // Add File ID
            _parameters["FileID"] = CurrentContext.Request.Query["FileID"];
            _parameters["CurrentDate"] = CurrentContext.Request.Query["CurrentDate"];

            bool fileBased = Resolve<IAppInfo>()?.IsFileBased ?? false;
            // Query values of "null" or "undefined" come back as null, which this line turns into
            // 0.
            long fileId = GetParameter<long?>("FileID") ?? 0;
            // Only the date part is kept, so any time sent with CurrentDate is dropped.
            DateTime? currentDate = GetParameter<DateTime?>("CurrentDate")?.Date;
            int schoolId = await GetSchoolId() ?? 0;
            long contextId = fileId;
            // Example: a file-based app with FileID 42 uses 42; with FileID 0, or in an app that
            // is not file-based, the school id is used instead.
            if (!fileBased || contextId == 0)
                contextId = schoolId;

            // A FileID of 0 is passed on as null, while contextId always has a value; ID fills the
            // sessionId parameter.
            var connection = await GetConnectionHandler(contextId, fileId == 0 ? null : fileId, currentDate, schoolId, ID, Context.ConnectionId, Clients, CurrentContext);
            // When the subclass returns null no handler is stored and base.OnConnectedAsync is
            // skipped, so later messages find nothing to forward to.
            if (connection != null)
            {
                Context.Items.Add("Handler", connection);
                await connection.OnOpen();
                await base.OnConnectedAsync();
            }
        }

        protected abstract Task<int?> GetSchoolId();

        protected abstract Task<ConnectionHandler> GetConnectionHandler(long? contextId, long? fileId, DateTime? currentDate, long schoolId, string sessionId, string connectionId, IHubCallerClients clients, HttpContext context);

        public async Task Message(string message)
        {
            CurrentContext = Context.GetHttpContext();
            if (Context.Items["Handler"] != null)
                await ((ConnectionHandler)Context.Items["Handler"]).OnMessage(message);
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            CurrentContext = Context.GetHttpContext();
            // Check for any dependent connection.
            if (Context.Items["Handler"] != null)
            {
                ((ConnectionHandler) Context.Items["Handler"]).Dispose();
                // Removing the entry keeps a disposed handler from being reached through
                // Context.Items afterwards.
                Context.Items.Remove("Handler");
            }

            return base.OnDisconnectedAsync(exception);
        }

        protected void AddParameter(string name)
        {
            // Must run before a client connects so the name is filled from the query string;
            // registering the same name twice throws, since Dictionary.Add rejects duplicate keys.
            _parameters.Add(name, null);
        }

        protected string GetParameter(string name)
        {
            // Throws KeyNotFoundException for a name that was never registered or filled on
            // connect.
            return _parameters[name];
        }

        protected T GetParameter<T>(string name)
        {
            if (_parameters[name] == "null" || _parameters[name] == "undefined")
                return default;
            // Converts the text with the type's TypeDescriptor converter, so text that does not
            // parse, such as "abc" for long?, throws rather than returning a default.
            return (T) TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(_parameters[name]);
        }
    }
}
