// Stands in for a browser's web push service (RFC 8030), which 005's web push (WebPush.SendPushMessage, through
// Lib.Net.Http.WebPush) posts to at each push target's Endpoint. It listens on 127.0.0.1 and hands out subscriptions as
// a browser would (an endpoint here, the browser's P-256 public key and auth secret, base64url), keeping their private
// keys. It takes POST /push/{id}: an id it never gave out answers 410 Gone; a missing TTL header 400; a
// missing or bad VAPID authorisation (RFC 8292: "vapid t=<jwt>, k=<key>" or "WebPush <jwt>" with Crypto-Key
// p256ecdsa=<key>; ES256 signature, aud the origin with or without its port, exp not passed) 403; a body not in aes128gcm 415.
// Otherwise it decrypts the payload (RFC 8291/8188), keeps it and answers 201 Created with a Location.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PushServiceStandIn;

public sealed record Subscription(string Endpoint, string P256DH, string Auth);

public sealed record Push(string Endpoint, int Ttl, string Urgency, string Topic, string Text);

public sealed class PushService : IDisposable
{
    private readonly LoopbackHttp _http;
    private readonly ConcurrentDictionary<string, (ECDiffieHellman Key, byte[] Auth)> _subscriptions = new();

    public string Url { get; }
    public ConcurrentQueue<Push> Pushes { get; } = new();
    public event Action<Push> Received;

    /// <summary>Starts listening on 127.0.0.1:port (port 0 takes a free one).</summary>
    public PushService(int port = 0)
    {
        _http = new LoopbackHttp(port, Answer);
        Url = _http.Url;
    }

    /// <summary>A new subscription, as a browser's PushManager.subscribe gives it.</summary>
    public Subscription Subscribe()
    {
        string id = Guid.NewGuid().ToString("N");
        var key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var auth = RandomNumberGenerator.GetBytes(16);
        _subscriptions[id] = (key, auth);
        return new Subscription($"{Url}/push/{id}", Base64Url(PublicKey(key)), Base64Url(auth));
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        string path = request.Url!.AbsolutePath;
        byte[] body;
        using (var buffer = new MemoryStream())
        {
            request.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
        }
        if (request.HttpMethod != "POST" || !path.StartsWith("/push/"))
            response.StatusCode = 404;
        else if (!_subscriptions.TryGetValue(path[6..], out var subscription))
            response.StatusCode = 410;
        else if (!int.TryParse(request.Headers["TTL"], out int ttl))
            response.StatusCode = 400;
        else if (!Authorised(request))
            response.StatusCode = 403;
        else if (request.Headers["Content-Encoding"] != "aes128gcm" || Decrypt(body, subscription.Key, subscription.Auth) is not byte[] text)
            response.StatusCode = 415;
        else
        {
            var push = new Push(Url + path, ttl, request.Headers["Urgency"] ?? "normal", request.Headers["Topic"], Encoding.UTF8.GetString(text));
            Pushes.Enqueue(push);
            Received?.Invoke(push);
            response.StatusCode = 201;
            response.AddHeader("Location", $"{Url}/message/{Guid.NewGuid():N}");
        }
        response.Close();
    }

    /// <summary>The VAPID token is signed by its key, names this origin as its audience and has not expired.</summary>
    private bool Authorised(HttpListenerRequest request)
    {
        string authorization = request.Headers["Authorization"] ?? "", token = null, key = null;
        if (authorization.StartsWith("vapid ", StringComparison.OrdinalIgnoreCase))
            foreach (var part in authorization[6..].Split(',', StringSplitOptions.TrimEntries))
            {
                if (part.StartsWith("t=")) token = part[2..];
                if (part.StartsWith("k=")) key = part[2..];
            }
        else if (authorization.StartsWith("WebPush ", StringComparison.OrdinalIgnoreCase))
        {
            token = authorization[8..].Trim();
            key = (request.Headers["Crypto-Key"] ?? "").Split(';', ',').Select(a => a.Trim()).FirstOrDefault(a => a.StartsWith("p256ecdsa="))?[10..];
        }
        var parts = token?.Split('.');
        if (parts?.Length != 3 || key == null)
            return false;
        try
        {
            var publicKey = FromBase64Url(key);
            using var signer = ECDsa.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = publicKey[1..33], Y = publicKey[33..65] } });
            if (!signer.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256))
                return false;
            using var claims = JsonDocument.Parse(FromBase64Url(parts[1]));
            // The audience is this origin; Lib.Net.Http.WebPush leaves the port out of it.
            return claims.RootElement.GetProperty("aud").GetString() is string audience && (audience == Url || audience == "http://127.0.0.1")
                && DateTimeOffset.FromUnixTimeSeconds(claims.RootElement.GetProperty("exp").GetInt64()) > DateTimeOffset.UtcNow;
        }
        catch (Exception) { return false; }
    }

    /// <summary>The plaintext of an aes128gcm body encrypted for the subscription's key (RFC 8291), else null.</summary>
    private static byte[] Decrypt(byte[] body, ECDiffieHellman key, byte[] auth)
    {
        try
        {
            var salt = body[..16];
            int recordSize = (body[16] << 24) | (body[17] << 16) | (body[18] << 8) | body[19];
            int idLength = body[20];
            var serverKey = body[21..(21 + idLength)];
            using var server = ECDiffieHellman.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = serverKey[1..33], Y = serverKey[33..65] } });
            var secret = key.DeriveRawSecretAgreement(server.PublicKey);
            var keyInfo = Encoding.ASCII.GetBytes("WebPush: info\0").Concat(PublicKey(key)).Concat(serverKey).ToArray();
            var ikm = HKDF.Expand(HashAlgorithmName.SHA256, HKDF.Extract(HashAlgorithmName.SHA256, secret, auth), 32, keyInfo);
            var prk = HKDF.Extract(HashAlgorithmName.SHA256, ikm, salt);
            var contentKey = HKDF.Expand(HashAlgorithmName.SHA256, prk, 16, Encoding.ASCII.GetBytes("Content-Encoding: aes128gcm\0"));
            var nonce = HKDF.Expand(HashAlgorithmName.SHA256, prk, 12, Encoding.ASCII.GetBytes("Content-Encoding: nonce\0"));
            using var aes = new AesGcm(contentKey, 16);
            var text = new List<byte>();
            var records = body[(21 + idLength)..];
            for (long sequence = 0; records.Length > 0; sequence++)
            {
                var record = records[..Math.Min(recordSize, records.Length)];
                records = records[record.Length..];
                var recordNonce = (byte[])nonce.Clone();
                for (int i = 0; i < 8; i++)
                    recordNonce[11 - i] ^= (byte)(sequence >> (8 * i));
                var plain = new byte[record.Length - 16];
                aes.Decrypt(recordNonce, record[..^16], record[^16..], plain);
                // Padding: the delimiter (2 on the last record, 1 before) then zeros.
                int end = Array.FindLastIndex(plain, a => a != 0);
                if (end < 0 || plain[end] != (records.Length == 0 ? 2 : 1))
                    return null;
                text.AddRange(plain[..end]);
            }
            return text.ToArray();
        }
        catch (Exception) { return null; }
    }

    private static byte[] PublicKey(ECDiffieHellman key)
    {
        var q = key.ExportParameters(false).Q;
        return [4, .. q.X!, .. q.Y!];
    }

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string text)
    {
        text = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text + new string('=', (4 - text.Length % 4) % 4));
    }

    public void Dispose()
    {
        _http.Dispose();
        foreach (var subscription in _subscriptions.Values)
            subscription.Key.Dispose();
    }
}
