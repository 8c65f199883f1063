/*
 * Checks that a message stored with the SMS distribution is picked up by a running QueueConsumer
 * and sent to the SmsGateway with the school's gateway account. It then checks that the message is
 * marked sent in the messaging database. The WorkerStandIns fixture supplies the school database
 * and queue settings. Each test gets its own SmsGateway, disposed after the test, and its address
 * is written to CALLANIX:ClickSendUrl. Delivery happens on the consumer's own schedule, so results
 * are polled with WaitFor.
 */
using ClickSendStandIn;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using SelteRia.Tests;
using ZenvaFen.Settings;

namespace SelteRia.Worker.Tests;

public class SmsDeliveryTests(WorkerStandIns standIns) : IClassFixture<WorkerStandIns>, IDisposable
{
    private const string Mobile = "+61400111222";
    private readonly SmsGateway gateway = new();

    /// <summary>
    /// Calls found at once and then every 200 ms until it returns non-null, giving up after 240 s
    /// with null; callers assert the result is not null.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<T> found) where T : class
    {
        for (var until = DateTime.UtcNow.AddSeconds(240); DateTime.UtcNow < until; await Task.Delay(200))
            if (found() is T result)
                return result;
        return null;
    }

    [Fact]
    public async Task AMessageSentByAUserIsDeliveredAsSms()
    {
        // The school's gateway account (the global SMS settings) and the admin's mobile number.
        using (var school = new TDSContext(standIns.SchoolDatabase, noRetry: true))
        {
            school.NVPs.AddRange(
                new DBData.Primary.Model.NVP { SchoolID = WorkerStandIns.SchoolID, Name = "SMSAccountSID", Value = "school-account", CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow },
                new DBData.Primary.Model.NVP { SchoolID = WorkerStandIns.SchoolID, Name = "SMSAuthToken", Value = "school-api-key", CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow },
                new DBData.Primary.Model.NVP { SchoolID = WorkerStandIns.SchoolID, Name = "SMSNumber", Value = "WorkerSch", CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow });
            // The number is saved before the PersonNumber is added so its generated ID exists for
            // the link.
            var number = new DBData.Primary.Model.Number { PhoneNumber = Mobile, Type = (int)Model.NORLAVEX_Number.NumberType.Mobile, CreatedBy = WorkerStandIns.AdminID, EditedBy = WorkerStandIns.AdminID, CreatedOn = DateTime.UtcNow, EditedOn = DateTime.UtcNow };
            school.Numbers.Add(number);
            school.SaveChanges();
            school.PersonNumbers.Add(new DBData.Primary.Model.PersonNumber { PersonID = WorkerStandIns.AdminID, NumberID = number.ID });
            school.SaveChanges();
        }
        Settings.GetSection("CALLANIX")!["ClickSendUrl"] = gateway.Url;
        var consumer = new QueueConsumer(NullLogger<QueueConsumer>.Instance);
        await consumer.StartAsync(CancellationToken.None);
        try
        {
            // The recipient is the admin with no CustomTarget, so the SMS can only reach the
            // mobile above through the admin's person record; Store returns the message ID used to
            // find its distribution row.
            var id = await new Message
            {
                SchoolID = WorkerStandIns.SchoolID,
                ClientSystemID = 1,
                Sender = WorkerStandIns.AdminID,
                Title = "Timetable changes",
                Content = "<p>Room 12 is closed tomorrow.</p>",
                Distribution = [Types.DistributionType.SMS],
                Recipients = [new MessageRecipient { RecipientType = Types.RecipientType.User, RecipientID = WorkerStandIns.AdminID }],
                Attachments = []
            }.Store();

            Sms sms = await WaitFor(() => gateway.Messages.FirstOrDefault(a => a.To == Mobile));
            Assert.NotNull(sms);
            // Username and From must come from the SMSAccountSID and SMSNumber values written
            // above.
            Assert.Equal("school-account", sms.Username);
            Assert.Equal("WorkerSch", sms.From);
            Assert.Contains("Room 12 is closed tomorrow.", sms.Body);
            // The gateway's answer is read: the message's SMS distribution is marked sent.
            var sent = await WaitFor(() =>
            {
                // A new context on each poll, read with AsNoTracking, so every attempt sees the
                // rows as they are now.
                using var messaging = new TDSContext(StandIn.Prefix + "_messaging", noRetry: true);
                return messaging.Messaging_Message_Distributions.AsNoTracking().FirstOrDefault(a => a.MessageId == id && a.Type == (int)Types.DistributionType.SMS && a.Sent != null);
            });
            Assert.NotNull(sent);
        }
        finally
        {
            // Stopped in finally so a failed assertion does not leave the consumer running into
            // later tests.
            await consumer.StopAsync(CancellationToken.None);
        }
    }

    public void Dispose() => gateway.Dispose();
}
