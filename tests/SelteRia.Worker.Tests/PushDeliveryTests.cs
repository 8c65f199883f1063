/*
 * Sends web push through PushService, which hands out subscriptions and records the pushes it
 * receives. StoreTarget writes new VAPID keys into the CALLANIX:VAPIDKeys setting and stores a
 * push target for the admin in the messaging database. One test stores a message and waits for its
 * push to arrive at the subscription. The other sends to an endpoint the service rejects and
 * expects the target to be deleted.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using PushServiceStandIn;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Messaging;
using SelteRia.Tests;
using ZenvaFen.Settings;

namespace SelteRia.Worker.Tests;

/// <summary>
/// Web push to the push service stand-in: the school's VAPID keys (CALLANIX:VAPIDKeys) and a push target whose endpoint
/// is a subscription the stand-in handed out.
/// </summary>
public class PushDeliveryTests : IClassFixture<WorkerStandIns>, IDisposable
{
    private readonly PushService pushService = new();

    private static async Task<T> WaitFor<T>(Func<T> found) where T : class
    {
        // Polls every 200 ms for up to 60 seconds because the push arrives after Store returns; on
        // timeout it returns null, which Assert.NotNull then reports.
        for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; await Task.Delay(200))
            if (found() is T result)
                return result;
        return null;
    }

    private static Messaging_PushTarget StoreTarget(string endpoint, string p256dh, string auth)
    {
        using var vapid = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var key = vapid.ExportParameters(true);
        // Base64url without padding, the form VAPID keys are written in.
        static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The public key is the uncompressed P-256 point (a 4 byte, then X and Y, 65 bytes), and
        // the private key is the scalar D.
        Settings.GetSection("CALLANIX")!["VAPIDKeys"] = JsonSerializer.Serialize(new { subject = "mailto:office@school.example", publicKey = Base64Url([4, .. key.Q.X!, .. key.Q.Y!]), privateKey = Base64Url(key.D!) });
        var target = new Messaging_PushTarget { Id = Guid.NewGuid(), UserID = WorkerStandIns.AdminID, Endpoint = endpoint, P256DH = p256dh, Auth = auth };
        // Push targets are stored in the messaging database, which is separate from the school
        // database.
        using var messaging = new TDSContext(StandIn.Prefix + "_messaging", noRetry: true);
        messaging.Messaging_PushTargets.Add(target);
        messaging.SaveChanges();
        return target;
    }

    [Fact]
    public async Task AMessageSentByAUserIsPushedToTheRecipientsBrowser()
    {
        var subscription = pushService.Subscribe();
        StoreTarget(subscription.Endpoint, subscription.P256DH, subscription.Auth);

        var id = await new Message
        {
            SchoolID = WorkerStandIns.SchoolID,
            ClientSystemID = 1,
            Sender = WorkerStandIns.AdminID,
            Title = "Timetable changes",
            Content = "<p>Room 12 is closed tomorrow.</p>",
            Distribution = [Types.DistributionType.TDS],
            Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = WorkerStandIns.AdminID }],
            Attachments = []
        }.Store();

        // Matched by endpoint, so a push sent to another subscription is not taken for this one.
        Push push = await WaitFor(() => pushService.Pushes.FirstOrDefault(a => a.Endpoint == subscription.Endpoint));
        Assert.NotNull(push);
        using var payload = JsonDocument.Parse(push.Text);
        Assert.Equal("message", payload.RootElement.GetProperty("type").GetString());
        Assert.Equal(id, payload.RootElement.GetProperty("id").GetGuid());
        // The pushed content is plain text without the paragraph tags.
        Assert.Equal("Room 12 is closed tomorrow.", payload.RootElement.GetProperty("content").GetString());
    }

    [Fact]
    public async Task APushTargetThePushServiceNoLongerKnowsIsRemoved()
    {
        var subscription = pushService.Subscribe();
        // The endpoint is the service's /push/ended path, paired with a real subscription's keys
        // so the message can still be encrypted.
        var target = StoreTarget(pushService.Url + "/push/ended", subscription.P256DH, subscription.Auth);

        await Messaging.WebPush.SendPushMessage([target], "{}");

        using var messaging = new TDSContext(StandIn.Prefix + "_messaging", noRetry: true);
        // After the service's reply the target is gone; a new context reads this from the
        // database.
        Assert.False(await messaging.Messaging_PushTargets.AnyAsync(a => a.Id == target.Id));
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so each test's PushService is disposed when that
    /// test ends.
    /// </summary>
    public void Dispose() => pushService.Dispose();
}
