// Stands in for the outside Salesforce server that the daily Salesforce sync reaches through ZenvaFen.Salesforce
// (SalesforceClient over stubs/Salesforce/NetCoreForce.cs; settings CALLANIX:SFTokenRequestEndPointUrl, SFClientId,
// SFClientSecret, SFUserName, SFPassword). It listens on 127.0.0.1 and answers only what the sync calls:
//   POST /services/oauth2/token            OAuth 2.0 password grant: the configured client and user get a bearer
//                                          token and instance_url (this server); anything else invalid_grant.
//   GET  /services/data/<v>/query?q=SOQL   SELECT fields FROM object [WHERE field op value [AND ...]], op = != < <= > >=,
//                                          value a quoted string or TODAY; pages of PageSize records, the rest behind
//                                          nextRecordsUrl (GET /services/data/<v>/query/<cursor>-<offset>).
// Records are held in memory, put in with Add. It holds the objects the sync reads: Account and Contact, and it hands
// out no licences: Products_Subscriptions__c always comes back empty, and an Account carrying a licence (License__c,
// Name_on_CD__c, Username__c, Password__c, Version__c, or SMA_Expiry__c after today) is refused by Add.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SalesforceStandIn;

public sealed class SalesforceServer : IDisposable
{
    private const string SubscriptionObject = "Products_Subscriptions__c";
    private static readonly string[] LicenceFields = ["License__c", "Name_on_CD__c", "Username__c", "Password__c", "Version__c"];
    private static readonly Regex Select = new(@"^\s*SELECT\s+(?<fields>.+?)\s+FROM\s+(?<object>\w+)(\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex Condition = new(@"\G\s*(?<field>\w+)\s*(?<op>=|!=|<=|>=|<|>)\s*(?<value>'(?:[^'\\]|\\.)*'|TODAY)\s*(AND\b|$)", RegexOptions.IgnoreCase);

    private readonly LoopbackHttp _http;
    private readonly string _clientId, _clientSecret, _username, _password;
    private readonly ConcurrentDictionary<string, bool> _tokens = new();
    private readonly ConcurrentDictionary<string, List<JsonObject>> _cursors = new();
    private readonly Dictionary<string, List<JsonObject>> _records = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Account"] = [], ["Contact"] = [], [SubscriptionObject] = []
    };

    public string Url { get; }
    public string TokenEndpointUrl => Url + "/services/oauth2/token";
    /// <summary>Records per query page.</summary>
    public int PageSize { get; set; } = 2000;

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one) for the given connected app and user.</summary>
    public SalesforceServer(string clientId, string clientSecret, string username, string password, int port = 0)
    {
        (_clientId, _clientSecret, _username, _password) = (clientId, clientSecret, username, password);
        _http = new LoopbackHttp(port, Answer);
        Url = _http.Url;
    }

    /// <summary>Puts a record of an Account or Contact in; one without an Id is given one. Licences are refused.</summary>
    public string Add(string type, JsonObject record)
    {
        if (type.Equals(SubscriptionObject, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("This stand-in hands out no product subscriptions.");
        if (type.Equals("Account", StringComparison.OrdinalIgnoreCase) && (LicenceFields.Any(a => Field(record, a) != null)
            || DateTime.TryParse(Field(record, "SMA_Expiry__c"), CultureInfo.InvariantCulture, out var expiry) && expiry.Date > DateTime.UtcNow.Date))
            throw new InvalidOperationException("This stand-in hands out no licences.");
        if (!_records.TryGetValue(type, out var records))
            throw new InvalidOperationException($"This stand-in holds no {type} records.");
        lock (records)
        {
            // An Id given here is 15 characters, made of the type's first three letters, "SF" and
            // a ten-digit count, unlike Salesforce, which issues 18-character Ids whose prefix
            // marks the object type.
            record["Id"] ??= $"{type[..3].ToUpperInvariant()}SF{records.Count + 1:D10}";
            records.Add(record);
        }
        return Field(record, "Id")!;
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath;
        int status;
        JsonNode body;
        if (request.HttpMethod == "POST" && path == "/services/oauth2/token")
            (status, body) = Token(request);
        else if (request.HttpMethod != "GET" || !Regex.IsMatch(path, @"^/services/data/v[\d.]+/query(/[^/]+)?$"))
            (status, body) = (404, Errors("NOT_FOUND", "The requested resource does not exist"));
        else if (request.Headers["Authorization"] is not string authorization || !authorization.StartsWith("Bearer ")
            || !_tokens.ContainsKey(authorization["Bearer ".Length..]))
            (status, body) = (401, Errors("INVALID_SESSION_ID", "Session expired or invalid"));
        else
        {
            try
            {
                var version = path.Split('/')[3];
                if (path.EndsWith("/query"))
                    (status, body) = (200, Page(version, Guid.NewGuid().ToString("N"), Query(request.QueryString["q"] ?? ""), 0));
                else
                {
                    var (cursor, offset) = (path[(path.LastIndexOf('/') + 1)..].Split('-')[0], int.Parse(path.Split('-')[^1]));
                    (status, body) = _cursors.TryGetValue(cursor, out var records)
                        ? (200, (JsonNode)Page(version, cursor, records, offset))
                        : (400, Errors("INVALID_QUERY_LOCATOR", "invalid query locator"));
                }
            }
            catch (FormatException e)
            {
                (status, body) = (400, Errors("MALFORMED_QUERY", e.Message));
            }
            catch (KeyNotFoundException e)
            {
                (status, body) = (400, Errors("INVALID_TYPE", e.Message));
            }
        }
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private (int, JsonNode) Token(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var form = System.Web.HttpUtility.ParseQueryString(reader.ReadToEnd());
        if (form["grant_type"] != "password" || form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
            return (400, new JsonObject { ["error"] = "invalid_client", ["error_description"] = "invalid client credentials" });
        if (form["username"] != _username || form["password"] != _password)
            return (400, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "authentication failure" });
        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
        // Tokens are kept until the server is disposed and never expire here, unlike Salesforce
        // sessions, which time out.
        _tokens[token] = true;
        return (200, new JsonObject { ["access_token"] = token, ["instance_url"] = Url, ["token_type"] = "Bearer" });
    }

    /// <summary>The records of a SOQL query, each with the selected fields as stored (null where the record has none).</summary>
    private List<JsonObject> Query(string soql)
    {
        var select = Select.Match(soql);
        if (!select.Success) throw new FormatException($"unexpected query: {soql}");
        var type = select.Groups["object"].Value;
        if (!_records.TryGetValue(type, out var records))
            throw new KeyNotFoundException($"sObject type '{type}' is not supported.");
        var fields = select.Groups["fields"].Value.Split(',').Select(a => a.Trim()).ToArray();
        var conditions = new List<Func<JsonObject, bool>>();
        if (select.Groups["where"].Success)
        {
            var where = select.Groups["where"].Value;
            int at = 0;
            for (var match = Condition.Match(where); match.Success && at < where.Length; match = Condition.Match(where, at))
            {
                conditions.Add(Compare(match.Groups["field"].Value, match.Groups["op"].Value, match.Groups["value"].Value));
                at = match.Index + match.Length;
            }
            if (at < where.Length) throw new FormatException($"unexpected condition: {where[at..]}");
        }
        lock (records)
            return records.Where(a => conditions.All(c => c(a))).Select(record =>
            {
                // The attributes url always names v59.0, whatever version the request used, while
                // Salesforce gives the version of the request.
                var result = new JsonObject { ["attributes"] = new JsonObject { ["type"] = type, ["url"] = $"/services/data/v59.0/sobjects/{type}/{Field(record, "Id")}" } };
                foreach (var field in fields)
                    result[field] = record.FirstOrDefault(a => a.Key.Equals(field, StringComparison.OrdinalIgnoreCase)).Value?.DeepClone();
                return result;
            }).ToList();
    }

    private static Func<JsonObject, bool> Compare(string field, string op, string value)
    {
        bool today = value.Equals("TODAY", StringComparison.OrdinalIgnoreCase);
        string text = today ? null : Regex.Replace(value[1..^1], @"\\(.)", "$1");
        return record =>
        {
            var stored = Field(record, field);
            if (stored == null) return op == "!=" && !today;
            int order;
            if (today)
            {
                if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, out var date)) return false;
                order = date.Date.CompareTo(DateTime.UtcNow.Date);
            }
            else order = string.CompareOrdinal(stored, text);
            return op switch { "=" => order == 0, "!=" => order != 0, "<" => order < 0, "<=" => order <= 0, ">" => order > 0, _ => order >= 0 };
        };
    }

    private JsonObject Page(string version, string cursor, List<JsonObject> records, int offset)
    {
        var page = records.Skip(offset).Take(PageSize).ToList();
        bool done = offset + page.Count >= records.Count;
        if (done) _cursors.TryRemove(cursor, out _);
        else _cursors[cursor] = records;
        var result = new JsonObject { ["totalSize"] = records.Count, ["done"] = done, ["records"] = new JsonArray(page.Select(a => (JsonNode)a.DeepClone()).ToArray()) };
        if (!done) result["nextRecordsUrl"] = $"/services/data/{version}/query/{cursor}-{offset + page.Count}";
        return result;
    }

    /// <summary>A field's value as text (Salesforce field names are not case sensitive).</summary>
    private static string Field(JsonObject record, string name)
    {
        var value = record.FirstOrDefault(a => a.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
        return value == null ? null : value is JsonValue plain && plain.TryGetValue(out string text) ? text : value.ToJsonString();
    }

    private static JsonArray Errors(string code, string message) => [new JsonObject { ["errorCode"] = code, ["message"] = message }];

    public void Dispose() => _http.Dispose();
}
