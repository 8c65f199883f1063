/*
 * Writes a notification row to the messaging database and links messages to it. Store keeps the
 * instance's Id once assigned and returns it, so that value can be passed as the notification id
 * to StoreNotificationMessage, which inserts one link row per call. Each method opens and disposes
 * its own context and saves straight away.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Messaging
{
     public class MessagingNotification
     {
          public Guid Id { get; set; }
          public string Title { get; set; }
          public DateTime CreatedOn { get; set; }

          public MessagingNotification()
          {
               // Guid.Empty marks an instance that has no id yet, and the first Store call
               // replaces it.
               this.Id = Guid.Empty;
          }
          public async Task<Guid> Store(string title)
          {
               using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
               {
                    // A second Store call on the same instance reuses this Id rather than
                    // generating a new one.
                    this.Id = (this.Id == Guid.Empty) ? Guid.NewGuid() : this.Id;
                    // The row takes the title argument and the current time from
                    // DatesAndTimes.Now. Store never reads or updates this instance's Title or
                    // CreatedOn.
                    var notification = new Messaging_Notification()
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
               using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Messaging))
               {
                    // Uses only its two arguments and never reads this instance's Id.
                    var notificationMessage = new Messaging_Notification_Message()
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
