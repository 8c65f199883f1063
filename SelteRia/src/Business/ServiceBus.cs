/*
 * Sends one text message, optionally scheduled, to a named Service Bus queue, and counts a queue's
 * messages by peeking. Both methods read the connection string from the "ServiceBusConnection"
 * setting. Sending returns quietly when the queue name or setting is empty, and it logs errors
 * inside its try block rather than rethrowing them.
 */
using System;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Logging;

namespace SelteRia.Business
{
    public class ServiceBus
    {

        public static async Task SendMessage(string queue, string messageData, DateTimeOffset? enqueuTime = null, ILogger logger = null)
        {
            if (logger != null)
                logger.LogInformation("Sending service bus message to: " + queue);
            System.Diagnostics.Trace.TraceInformation("Sending service bus message to: " + queue);

            // The start message is already logged at this point, so an empty queue name still
            // leaves a trace entry but sends nothing.
            if (string.IsNullOrEmpty(queue))
                return;

            string connstring = ZenvaFen.Settings.Settings.GetSetting("ServiceBusConnection", "");

            if (string.IsNullOrEmpty(connstring))
                return;

            // The client and sender are created outside the try, so the finally block can dispose
            // them, and exceptions here reach the caller.
            ServiceBusClient client = new ServiceBusClient(connstring);
            ServiceBusSender sender = client.CreateSender(queue);
            try
            {



                var message = new ServiceBusMessage(messageData);
                // A new GUID gives each call its own message id, even when the message data
                // repeats.
                message.MessageId = Guid.NewGuid().ToString();

                if (enqueuTime.HasValue)
                    message.ScheduledEnqueueTime = enqueuTime.Value;

                ServiceBusMessageBatch messageBatch = await sender.CreateMessageBatchAsync();

                // The batch holds only this message, and the exception below is caught and logged,
                // not thrown to the caller.
                if (!messageBatch.TryAddMessage(message))
                {
                    throw new Exception($"The message {messageData} is too large to fit in the batch.");
                }


                await sender.SendMessagesAsync(messageBatch);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.LogError("Error sending service bus message: " + ex.Message);
                System.Diagnostics.Trace.TraceError("Error sending service bus message: " + ex.Message);
            }
            finally
            {
                await sender.DisposeAsync();
                await client.DisposeAsync();
                // This runs in finally, so "sent" is logged even after a failed send.
                if (logger != null)
                    logger.LogInformation("Sending service bus message sent");
                System.Diagnostics.Trace.TraceInformation("Sending service bus message sent");
            }

        }

        public static async Task<int> GetQueueMessageCount(string queue)
        {
            await using ServiceBusClient client = new ServiceBusClient(ZenvaFen.Settings.Settings.GetSetting("ServiceBusConnection", ""));

            ServiceBusReceiver receiver = client.CreateReceiver(queue);

            // Peeking leaves messages in the queue and returns at most 100, so the count never
            // exceeds 100.
            var messages = await receiver.PeekMessagesAsync(100);

            return messages.Count;
        }

    }
}
