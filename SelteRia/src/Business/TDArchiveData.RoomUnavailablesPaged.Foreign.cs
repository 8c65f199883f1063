/*
 * Reads archived room data. The first method finds the time period for a date and timeframe order
 * number and the calendar's room with a given code, then returns the room with its
 * unavailabilities in that period. The second finds a room by code within one archive. Both add
 * archive details to the room before wrapping it, and both return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using SelteRia.Model.IOMapping;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class TDArchiveData
    {
        public static async Task<RoomClass> GetRoomUnavailablesByRoomIDAndDatePaged(int calendarId, DateTime date, int timeframeOrderNo, string roomCode, int userId)
        {
            RoomClass out_room = null;

            // The date is turned into the text form held in the time period's Day column, so the
            // match below compares strings.
            string mySqlDate = TDSDateTimeHelper.GetMySqlDate(date);

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The period is matched on day and order number alone; FirstOrDefault gives null
                // when none exists.
                Archive_TimePeriod tp = db.Archive_TimePeriods.Where(s => s.Day == mySqlDate &&
                                                                s.OrderNumber == timeframeOrderNo)
                                                        .FirstOrDefault();

                // The room must belong to an archive of this calendar. If several archives hold
                // the code, the first one found is used.
                Archive_Room room = db.Archive_Rooms.Where(s => s.InternalCode == roomCode &&
                                                    s.Archive_TD.ArchiveCalendarID == calendarId)
                                                        .FirstOrDefault();

                // If either lookup found nothing, the access check is skipped and null is
                // returned.
                if (tp != null && room != null)
                {
                    // Access is checked against the room's own archive, not against the calendar.
                    await DataAccessSecurity.CheckTDArchivesAccessAsync(room.Archive_TDID, userId);

                    Archive_RoomUnavailable[] unavails = db.Archive_RoomUnavailables
                                                                .Where(s => s.PeriodID == tp.ID && s.RoomID == room.ID)
                                                                .ToArray();


                    // The archive details are added before the wrapper is built, so RoomClass
                    // receives them with the room.
                    await TDArchiveData.AddArchiveToRoomProperties(calendarId, room);

                    out_room = new RoomClass(room, unavails);
                }
            }

            return out_room;
        }

        public static async Task<TDS_RoomsArchive> GetRoomByTDIDCode(int calendarId, DateTime date, string code, int userId)
        {
            // Here calendarId is passed to the archive access check and matched against
            // Archive_TDID below, so it serves as an archive ID. The date is never read.
            await DataAccessSecurity.CheckTDArchivesAccessAsync(calendarId, userId);

            TDS_RoomsArchive out_room = null;

            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                Archive_Room room = db.Archive_Rooms
                                        .Where(s => s.Archive_TDID == calendarId
                                                && s.InternalCode == code)
                                        .FirstOrDefault();

                // With no room of that code in the archive, null is returned.
                if (room != null)
                {
                    await TDArchiveData.AddArchiveToRoomProperties(calendarId, room);

                    out_room = new TDS_RoomsArchive(room);
                }
            }

            return out_room;
        }
    }
}
