/*
 * Records a notification in the messaging database and links notifications to messages through a
 * join row. Store runs first to fix the notification Id. StoreNotificationMessage then takes that
 * Id with each message Id. Each method opens and disposes its own context.
 */
using System;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;
using static SelteRia.Messaging.Types;

namespace SelteRia.Messaging
{
    public class MessagingNotification
    {
        public MessagingNotification()
        {
            // Guid.Empty means no Id has been chosen yet, and Store replaces it with a new Guid.
            Id = Guid.Empty;
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public DateTime CreatedOn { get; set; }

        public async Task<Guid> Store(string title)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                // A preset Id is kept, so a caller can choose the key; once generated, the Id
                // stays on this instance for later calls.
                Id = Id == Guid.Empty ? Guid.NewGuid() : Id;

                // The row takes the title argument and the current time, not the Title or
                // CreatedOn properties, which this method leaves unchanged.
                Messaging_Notification notification = new Messaging_Notification()
                {
                    Id = this.Id,
                    Title = title,
                    CreatedOn = DatesAndTimes.Now
                };
                db.Messaging_Notifications.Add(notification);
                await db.SaveChangesAsync();
                return notification.Id;
            }
        }

        public async Task StoreNotificationMessage(Guid notificationId, Guid messageId)
        {
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging, false, false))
            {
                Messaging_Notification_Message notificationMessage = new Messaging_Notification_Message()
                {
                    MessageId = messageId,
                    NotificationId = notificationId
                };
                db.Messaging_Notification_Messages.Add(notificationMessage);
                await db.SaveChangesAsync();
            }
        }
    }
}
