// Stands in for the outside ClickSend SMS gateway that ZenvaFen.ClickSend.ClickSendConnector posts to (setting
// CALLANIX:ClickSendUrl, its base address). It listens on 127.0.0.1 and takes POST /v3/sms/send with basic
// credentials (username and API key) and a JSON body {"messages": [{"source", "body", "to"}]}. Without credentials it
// answers 401 INVALID_CREDENTIALS; otherwise 200 with {http_code, response_code, response_msg, data: {total_price,
// total_count, queued_count, messages: [...], currency}}, each message marked SUCCESS (and kept) or INVALID_RECIPIENT
// when it has no number. Messages are priced per 160-character part.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ClickSendStandIn;

public sealed record Sms(string Username, string From, string To, string Body);

public sealed class SmsGateway : IDisposable
{
    /// <summary>
    /// Every part costs this one fixed amount for any number and account, whereas ClickSend itself
    /// prices by destination and plan.
    /// </summary>
    private const double PricePerPart = 0.077;
    private readonly LoopbackHttp _http;
    private int _nextId;

    public string Url { get; }
    public ConcurrentQueue<Sms> Messages { get; } = new();
    public event Action<Sms> Received;

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one).</summary>
    public SmsGateway(int port = 0)
    {
        _http = new LoopbackHttp(port, Answer);
        Url = _http.Url;
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        int status;
        JsonObject reply;
        // Any username paired with any non-empty key passes, since nothing is checked against an
        // account; the real ClickSend service answers 401 to credentials it doesn't know.
        string username = Username(request.Headers["Authorization"]);
        if (request.HttpMethod != "POST" || request.Url!.AbsolutePath != "/v3/sms/send")
            (status, reply) = (404, Reply(404, "NOT_FOUND", "Resource not found.", null));
        else if (username == null)
            (status, reply) = (401, Reply(401, "INVALID_CREDENTIALS", "Invalid credentials.", null));
        else
        {
            JsonNode body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                try { body = JsonNode.Parse(reader.ReadToEnd()); }
                catch (JsonException) { body = null; }
            if (body?["messages"] is not JsonArray messages || messages.Count == 0)
                (status, reply) = (400, Reply(400, "BAD_REQUEST", "No messages to send.", null));
            else
                (status, reply) = (200, Send(username, messages));
        }
        var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private JsonObject Send(string username, JsonArray messages)
    {
        var answered = new JsonArray();
        int queued = 0;
        double total = 0;
        foreach (var message in messages)
        {
            string from = (string)message?["source"], to = (string)message?["to"], text = (string)message?["body"] ?? "";
            int parts = Math.Max(1, (text.Length + 159) / 160);
            bool valid = !string.IsNullOrWhiteSpace(to);
            double price = valid ? parts * PricePerPart : 0;
            answered.Add(new JsonObject
            {
                ["direction"] = "out",
                ["date"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["to"] = to,
                ["body"] = text,
                ["from"] = from,
                ["schedule"] = "",
                ["message_id"] = valid ? Guid.NewGuid().ToString().ToUpperInvariant() : null,
                ["message_parts"] = parts,
                ["message_price"] = price,
                ["custom_string"] = "",
                ["user_id"] = Interlocked.Increment(ref _nextId),
                ["subaccount_id"] = 1,
                ["country"] = "AU",
                ["carrier"] = "",
                ["status"] = valid ? "SUCCESS" : "INVALID_RECIPIENT"
            });
            if (!valid)
                continue;
            queued++;
            total += price;
            var sms = new Sms(username, from, to, text);
            Messages.Enqueue(sms);
            Received?.Invoke(sms);
        }
        return Reply(200, "SUCCESS", "Messages queued for delivery.", new JsonObject
        {
            ["total_price"] = total,
            ["total_count"] = messages.Count,
            ["queued_count"] = queued,
            ["messages"] = answered,
            ["currency"] = new JsonObject { ["currency_name_short"] = "AUD", ["currency_prefix_d"] = "$", ["currency_prefix_c"] = "¢", ["currency_name_long"] = "Australian Dollars" }
        });
    }

    private static JsonObject Reply(int code, string responseCode, string message, JsonObject data) =>
        new() { ["http_code"] = code, ["response_code"] = responseCode, ["response_msg"] = message, ["data"] = data };

    /// <summary>The username of a basic Authorization header carrying both a username and a key, else null.</summary>
    private static string Username(string authorization)
    {
        if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return null;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())); }
        catch (FormatException) { return null; }
        int colon = pair.IndexOf(':');
        return colon > 0 && colon < pair.Length - 1 ? pair[..colon] : null;
    }

    public void Dispose() => _http.Dispose();
}
