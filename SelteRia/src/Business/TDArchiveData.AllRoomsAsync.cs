using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.TDArchive;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    /// <summary>
    /// Dati relativi all'archivio storico degli orari
    /// </summary>
    public partial class TDArchiveData
    {
        /// <summary>
        /// Ottiene una pagina delle stanze dell'archivio storico associate a un determinato calendario e valide alla data indicata
        /// </summary>
        /// <param name="calendarId">ID del calendario</param>
        /// <param name="date">Data rispetto la quale avviene il confronto</param>
        /// <param name="page">Pagina</param>
        /// <param name="pageSize">Dimensione della pagina</param>
        /// <param name="userId">ID utente richiedente</param>
        /// <returns>Le stanze dell'archivio associate al calendario e valide alla data indicata</returns>
        public async static Task<IEnumerable<TDS_RoomsArchive>> GetAllRoomsAsync(int calendarId, DateTime date, int page, int pageSize, int userId)
        {
            // The access check is awaited before any context is opened, so no archive query starts
            // until it has completed.
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (var obj = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Pages are zero-based: page 0 with pageSize 20 skips 0 rows, page 2 skips 40.
                int start = page * pageSize;

                // The inner join keeps only rooms whose archive is among the valid archives for
                // the calendar and date. Ordering by ID before Skip/Take keeps pages stable, so a
                // room cannot appear on two pages or be skipped. ToArrayAsync runs the query
                // before the context is disposed at the end of the using block.
                TDS_RoomsArchive[] rooms = await obj.Archive_Rooms
                    .Join(
                        GetValidArchives(calendarId, date, obj),
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .OrderBy(x => x.p.ID)
                    .Skip(start)
                    .Take(pageSize)
                    .Select(x => new TDS_RoomsArchive(x.p))
                    .ToArrayAsync();

                return rooms;
            }
        }

        /// <summary>
        /// Ottiene il numero totale di stanze dell'archivio storico associate a un determinato calendario
        /// </summary>
        /// <param name="calendarId">ID del calendario</param>
        /// <param name="date">Data rispetto la quale avviene il confronto</param>
        /// <param name="userId">ID utente richiedente</param>
        /// <returns>Numero totale di stanze dell'archivio associate al calendario e valide alla data indicata</returns>
        public async static Task<int> GetTotalAllRoomsAsync(int calendarId, DateTime date, int userId)
        {

            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (var obj = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Counts the same inner join of rooms to valid archives, so rooms of archives not
                // valid at the date are excluded.
                int total = await obj.Archive_Rooms
                    .Join(
                        GetValidArchives(calendarId, date, obj, false),
                        p => p.Archive_TDID,
                        td => td.ID,
                        (p, td) => new { p, td })
                    .OrderBy(x => x.p.ID)
                    .Select(x => x.p)
                    .CountAsync();

                return total;
            }
        }

        /// <summary>
        /// Ottiene la stanza dell'archivio a partire dal suo codice, se presente in archivio
        /// </summary>
        /// <param name="calendarId">ID del calendario di appartenenza della stanza</param>
        /// <param name="date">Data rispetto la quale avviene il confronto</param>
        /// <param name="code">Codice identificativo della stanza</param>
        /// <param name="userId">ID utente che effettua la richiesta</param>
        /// <returns>Archivio associato a una stanza con un determinato codice</returns>
        public async static Task<TDS_RoomsArchive> GetRoomAsync(int calendarId, DateTime date, string code, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (var obj = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // When several valid archives hold a room with the same code, the ordering by ID
                // makes the match with the lowest ID the one returned.
                Archive_Room room = await obj.Archive_Rooms
                    .Join(
                        GetValidArchives(calendarId, date, obj, false),
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .OrderBy(x => x.p.ID)
                    .Select(x => x.p)
                    .FirstOrDefaultAsync(x => x.Code == code);

                // Null means no room with this code exists in any archive valid at the date.
                if (room != null)
                    return new TDS_RoomsArchive(room);
                else
                    return null;
            }
        }

        /// <summary>
        /// Ottiene tutti gli orari dell'archivio storico di una determinata stanza associati a un determinato calendario
        /// </summary>
        /// <param name="calendarId">ID del calendario</param>
        /// <param name="date">Data rispetto la quale avviene il confronto</param>
        /// <param name="roomId">ID della stanza di cui si vogliono ottenere i TimeTables</param>
        /// <param name="userId">ID dell'utente</param>
        /// <returns>Tutti gli orari dell'archivio associati al calendario e alla stanza indicata</returns>
        public async static Task<IEnumerable<TDS_TimetablesArchive>> GetAllTimeTablesAsync(int calendarId, DateTime date, int roomId, int userId)
        {
            await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);

            using (var obj = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Entries are filtered to the given room and ordered by ID. The result is an empty
                // list, not null, when nothing matches.
                List<TDS_TimetablesArchive> timetables = await obj.Archive_Timetables
                    .Join(
                        GetValidArchives(calendarId, date, obj, false),
                        p => p.Archive_TDID,
                        q => q.ID,
                        (p, q) => new { p, q })
                    .OrderBy(x => x.p.ID)
                    .Where(x => x.p.RoomID == roomId)
                    .Select(x => new TDS_TimetablesArchive(x.p))
                    .ToListAsync();

                return timetables;
            }
        }
    }
}
