/*
 * Converts bulletin messages between the stored DO_BulletinMessage form and the Bulletin model.
 * Stored Content maps to FileName and OnNewPage maps to NewPage. Reading assigns a new BulletinID
 * and leaves IsBulletin false. Writing stamps the calendar, the user and a position number.
 */
using System;
using System.Collections.Generic;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class Bulletin
    {
        public Guid BulletinID { get; set; }
        public string Heading { get; set; }
        public string FileName { get; set; }
        public bool IsBulletin { get; set; }
        public bool NewPage { get; set; }

        public static Bulletin Map(DO_BulletinMessage data)
        {
            return new Bulletin()
            {
                BulletinID = Guid.NewGuid(),
                Heading = data.Heading,
                FileName = data.Content,
                NewPage = data.OnNewPage
            };
        }

        /// <summary>
        /// The order is stored as given; BulletinID and IsBulletin are not written, so they do not
        /// survive a round trip.
        /// </summary>
        public static DO_BulletinMessage Map(Bulletin data, int calendarId, int order, int userId)
        {
            return new DO_BulletinMessage()
            {
                CalendarID = calendarId,
                Heading = data.Heading,
                OnNewPage = data.NewPage,
                Content = data.FileName,
                Order = order,
                CreatedBy = userId, 
                CreatedOn = DatesAndTimes.Now, 
                EditedBy = userId, 
                EditedOn = DatesAndTimes.Now
            };
        }

        public static IEnumerable<Bulletin> Map(IEnumerable<DO_BulletinMessage> data)
        {
            List<Bulletin> bulletins = new List<Bulletin>();
            foreach (var message in data)
            {
                bulletins.Add(Map(message));
            }
            return bulletins;
        }

        public static IEnumerable<DO_BulletinMessage> Map(IEnumerable<Bulletin> data, int calendarId, int userId)
        {
            List<DO_BulletinMessage> bulletins = new List<DO_BulletinMessage>();
            // Numbering starts at 1 and the post-increment passes the current value first, so the
            // stored Order follows input order: 1, 2, 3.
            int order = 1;
            foreach (var message in data)
            {
                bulletins.Add(Map(message, calendarId, order++, userId));
            }
            return bulletins;
        }

    }
}
