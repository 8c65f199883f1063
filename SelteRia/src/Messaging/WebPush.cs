/*
 * Stores browser push subscriptions per session user in the messaging database and sends Web Push
 * messages signed with VAPID keys. The keys are read from the "VAPIDKeys" JSON setting. HasTarget,
 * StoreTarget and GetTargets each prune subscriptions past their expiration time before touching
 * the table. SendPushMessage delivers to each target and deletes targets whose push service
 * answers 410, 404 or 403.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen.Settings;
using ZenvaFen.Session;
using WebPush;

namespace SelteRia.Messaging
{
    /// <summary>
    /// Shape of the VAPIDKeys setting, a JSON object with subject, publicKey and privateKey fields.
    /// </summary>
    public class VAPIDKeys
    {
        [System.Text.Json.Serialization.JsonPropertyName("subject")]
        public string Subject { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("publicKey")]
        public string PublicKey { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("privateKey")]
        public string PrivateKey { get; set; }
    }

    public class WebPush
    {
        public static string GetVAPIDPublicKey()
        {
            // Parses the whole setting on each call and returns only the public key, which is the
            // part a browser needs in order to subscribe.
            return JsonSerializer.Deserialize<VAPIDKeys>(Settings.GetSetting("VAPIDKeys", "")).PublicKey;
        }

        internal static VAPIDKeys GetVAPIDKeys()
        {
            return JsonSerializer.Deserialize<VAPIDKeys>(Settings.GetSetting("VAPIDKeys", ""));
        }

        public static async Task SendPushMessage(IEnumerable<Messaging_PushTarget> targets, string message)
        {
            VAPIDKeys keys = JsonSerializer.Deserialize<VAPIDKeys>(Settings.GetSetting("VAPIDKeys", ""));

            // Built once and reused for every target; signing uses the subject and the private
            // key.
            VapidDetails vapidDetails = new VapidDetails(keys.Subject, keys.PublicKey, keys.PrivateKey);

            WebPushClient webPushClient = new WebPushClient();
            //Send Notification

            foreach (Messaging_PushTarget target in targets)
            {
                // Targets are sent one after another. A WebPushException for one target is caught
                // so the rest still get the message, while any other exception ends the loop.
                try
                {
                    PushSubscription subscription = new PushSubscription(target.Endpoint, target.P256DH, target.Auth);
                    await webPushClient.SendNotificationAsync(subscription, message, vapidDetails);
                }
                catch (WebPushException exception)
                {
                    /*
                        If the service reports that the subscription is either expired (http error code 410) 
                        or invalid (http error code 404) we remove it
                      */
                    if (exception.StatusCode == System.Net.HttpStatusCode.Gone || exception.StatusCode == System.Net.HttpStatusCode.NotFound || exception.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        // Forbidden also leads to removal, alongside the codes named above; each
                        // removal uses its own short-lived context.
                        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
                        {
                            db.Messaging_PushTargets.Remove(await db.Messaging_PushTargets.FirstOrDefaultAsync(a => a.Id == target.Id));
                            await db.SaveChangesAsync();
                        }
                    }

                    // Logged for every push failure, whether or not the target was removed.
                    System.Diagnostics.Trace.WriteLine("Web Push Http STATUS code" + exception.StatusCode);
                }
            }
        }

        public static async Task CleanupExpiredPushTargets()
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                // Rows without an ExpirationTime are kept, and expiry is compared with the current
                // UTC time.
                db.Messaging_PushTargets.RemoveRange(await db.Messaging_PushTargets.Where(a => a.ExpirationTime.HasValue && a.ExpirationTime.Value < DateTime.UtcNow).ToArrayAsync());
                await db.SaveChangesAsync();
            }
        }

        public static async Task<bool> HasTarget(PushTarget target)
        {
            // Expired rows are pruned first, so an expired subscription for this endpoint reports
            // false.
            await CleanupExpiredPushTargets();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                // Matches only the session user's rows, so the same endpoint stored under another
                // user counts as absent.
                return await db.Messaging_PushTargets.AnyAsync(a => a.UserID == SessionAccess.UserID && a.Endpoint == target.Endpoint);
            }
        }

        public static async Task StoreTarget(PushTarget target)
        {
            await CleanupExpiredPushTargets();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                // An existing row for this user and endpoint is left as it is, even if its keys
                // differ, so repeated subscribes add no duplicates.
                if (!await db.Messaging_PushTargets.AnyAsync(a => a.UserID == SessionAccess.UserID && a.Endpoint == target.Endpoint))
                {
                    // No ExpirationTime is set here, so the expiry cleanup never removes these
                    // rows; they are deleted when a push to them fails.
                    Messaging_PushTarget newTarget = new Messaging_PushTarget()
                    {
                        Id = Guid.NewGuid(),
                        UserID = SessionAccess.UserID,
                        Endpoint = target.Endpoint,
                        P256DH = target.Keys.P256DH,
                        Auth = target.Keys.Auth
                    };
                    await db.Messaging_PushTargets.AddAsync(newTarget);
                    await db.SaveChangesAsync();
                }
            }
        }

        public static async Task<IEnumerable<Messaging_PushTarget>> GetTargets(IEnumerable<int> userIds)
        {
            await CleanupExpiredPushTargets();
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                // Results are materialized before the context is disposed, and an empty userIds
                // list yields an empty array.
                return await db.Messaging_PushTargets.Where(a => userIds.Contains(a.UserID)).ToArrayAsync();
            }
        }

    }
}
