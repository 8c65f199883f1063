// Stands in for the WebPush package (web-push-libs), which is not served: only the members the messaging code
// calls, handing the delivery on to Lib.Net.Http.WebPush (VAPID signing, payload encryption, HTTP to the push service).
using System;
using System.Net;
using System.Threading.Tasks;
using LibPush = Lib.Net.Http.WebPush;

namespace WebPush
{
    /// <summary>
    /// These properties are read-only and set only through the constructor. In the WebPush package,
    /// VapidDetails and PushSubscription also have parameterless constructors and settable
    /// properties.
    /// </summary>
    public class VapidDetails(string subject, string publicKey, string privateKey)
    {
        public string Subject { get; } = subject;
        public string PublicKey { get; } = publicKey;
        public string PrivateKey { get; } = privateKey;
    }

    public class PushSubscription(string endpoint, string p256dh, string auth)
    {
        public string Endpoint { get; } = endpoint;
        public string P256DH { get; } = p256dh;
        public string Auth { get; } = auth;
    }

    public class WebPushException(string message, HttpStatusCode statusCode, Exception inner) : Exception(message, inner)
    {
        public HttpStatusCode StatusCode { get; } = statusCode;
    }

    public class WebPushClient
    {
        private readonly LibPush.PushServiceClient client = new();

        public async Task SendNotificationAsync(PushSubscription subscription, string payload, VapidDetails vapidDetails)
        {
            var target = new LibPush.PushSubscription { Endpoint = subscription.Endpoint };
            target.SetKey(LibPush.PushEncryptionKeyName.P256DH, subscription.P256DH);
            target.SetKey(LibPush.PushEncryptionKeyName.Auth, subscription.Auth);
            var vapid = new LibPush.Authentication.VapidAuthentication(vapidDetails.PublicKey, vapidDetails.PrivateKey) { Subject = vapidDetails.Subject };
            try
            {
                await client.RequestPushMessageDeliveryAsync(target, new LibPush.PushMessage(payload), vapid);
            }
            catch (LibPush.PushServiceClientException ex)
            {
                throw new WebPushException(ex.Message, ex.StatusCode, ex);
            }
        }
    }
}
