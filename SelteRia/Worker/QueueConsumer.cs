/*
 * A background service that, when a Service Bus connection is configured, runs one receive loop
 * per distinct configured queue. Each message body is split on colons and routed: "Message" bodies
 * go to DistributionFactory, "Publish" bodies go to the TDF, SOF or DOF file manager inside the
 * named database's context, and anything else is logged as unhandled.
 */
using Azure.Messaging.ServiceBus;
using SelteRia.DataManagers;
using SelteRia.DBData.Primary;
using SelteRia.Messaging;
using Settings = ZenvaFen.Settings.Settings;

namespace SelteRia.Worker;

/// <summary>
/// Receives the messages 005 sends through Business.ServiceBus.SendMessage and hands each to the 005 method that does
/// its work: "Publish:{db}:{TDF|SOF|DOF}:{ids}" publishes each file one step (the file manager's Publish, which queues
/// the next step itself), "Message:Process:{id}" distributes the message.
/// </summary>
public class QueueConsumer(ILogger<QueueConsumer> logger) : BackgroundService
{
    /// <summary>
    /// Setting names, not queue names. The queue names are read from these settings at start-up.
    /// </summary>
    private static readonly string[] QueueSettings = ["ServiceBusQueue_Publishing", "ServiceBusQueue_Messaging", "ServiceBusQueue_Integration", "ServiceBusQueue_Cleanup", "ServiceBusQueue_Migration"];

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        string connection = Settings.GetSetting("ServiceBusConnection", "");
        // With no connection configured, the service ends at once and no queue is read.
        if (string.IsNullOrEmpty(connection))
            return;

        await using var client = new ServiceBusClient(connection);
        // Blank settings are dropped. Distinct keeps two settings that name the same queue from
        // getting two receivers.
        await Task.WhenAll(QueueSettings.Select(a => Settings.GetSetting(a, "")).Where(a => a != "").Distinct().Select(queue => Consume(client, queue, stoppingToken)));
    }

    private async Task Consume(ServiceBusClient client, string queue, CancellationToken stoppingToken)
    {
        // ReceiveAndDelete removes each message as it arrives. A message whose handling fails is
        // logged and is not redelivered.
        await using var receiver = client.CreateReceiver(queue, new ServiceBusReceiverOptions { ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete });
        while (!stoppingToken.IsCancellationRequested)
        {
            ServiceBusReceivedMessage message;
            try
            {
                // Waits up to 30 seconds and returns null on timeout, so the loop re-checks the
                // stopping token at least that often.
                message = await receiver.ReceiveMessageAsync(TimeSpan.FromSeconds(30), stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            if (message == null)
                continue;

            // Failures in one message are logged and the loop carries on with the next.
            try
            {
                await Handle(message.Body.ToString());
            }
            catch (Exception e)
            {
                logger.LogError(e, "Handling {Message} failed", message.Body.ToString());
            }
        }
    }

    public async Task Handle(string message)
    {
        // For example, "Publish:db1:TDF:3,7" gives four parts: database "db1", type "TDF", and
        // files 3 and then 7, published one after the other.
        string[] parts = message.Split(':');
        switch (parts[0])
        {
            case "Message":
                await DistributionFactory.DistributeMessages(logger, Guid.Parse(parts[2]));
                break;
            // A Publish body without exactly four parts falls through to the default branch and is
            // only logged.
            case "Publish" when parts.Length == 4:
                // A non-numeric id throws here. Files before it in the list stay published, and
                // Consume logs the error.
                foreach (int fileId in parts[3].Split(',').Select(int.Parse))
                    await TDSContext.SingleDatabaseContext(parts[1], () => Publish(parts[2], fileId), logger);
                break;
            default:
                // LISS/SIF integration runs, file cleanup and school migration have no handler in 005.
                logger.LogWarning("No 005 job handles {Message}", message);
                break;
        }
    }

    // The manager publishes as the user who published the file (DataContainer.PublishedBy).
    private Task Publish(string fileType, int fileId) => fileType switch
    {
        "TDF" => new TDFFileManager(fileId, true, ScheduledJobs.UserID, null, logger).Publish(),
        "SOF" => new SOFFileManager(fileId, true, ScheduledJobs.UserID, null, logger).Publish(),
        "DOF" => new DOFFileManager(fileId, true, ScheduledJobs.UserID, null, logger).Publish(),
        _ => throw new ArgumentException($"Unknown file type {fileType}")
    };
}
