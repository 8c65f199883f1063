/*
 * Reads room and teacher replacement data for one calendar from the primary database and turns it
 * into model objects for the DOF file manager. Each method opens its own TDSContext and runs one
 * query that joins replacement rows to their availability or absence rows and filters by calendar.
 * Results are loaded with ToArrayAsync before the context is disposed, then mapped into model
 * types in memory. Room edits and room replacements split the room data on
 * RoomAvailabilityReasonID being 1 or not 1. The methods share no state, so they can be called in
 * any order.
 */
using AutoMapper;

using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
  public partial class DOFFileManager : DataFileManager<SelteRia.Model.DOF, DOFFileReaderWriter>
  {
    public async Task<IEnumerable<RoomEdit>> GetRoomEditData(int calendarId)
    {
      // This empty array is always replaced by the query result, and the query also gives an empty
      // array when nothing matches.
      RoomEdit[] roomEdits = new RoomEdit[0];

      using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Only availabilities with reason ID 1 count as edits here. GetRoomReplacementData reads
        // the other rows of the same join, those with any other reason ID.
        roomEdits = await (
          from p in context.DO_RoomReplacements
          join q in context.DO_RoomAvailabilities
            on p.RoomAvailabilityID equals q.Id
          where q.CalendarID.Equals(calendarId)
            && q.RoomAvailabilityReasonID == 1
          select new RoomEdit
          {
            // Date and timeframe come from the availability row, while the group row and room code
            // come from the replacement row.
            Date = q.Date,
            ClassGroupRowID = p.GroupRowID,
            ReplacementRoomCode = p.ReplacementRoomCode,
            TimeframeOrderNo = q.TimeframeOrderNo
          }
        ).ToArrayAsync();
      }

      return roomEdits;
    }

    public async Task<IEnumerable<RoomReplacement>> GetRoomReplacementData(int calendarId)
    {
      using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        var matchingReplacements = await (
          from p in context.DO_RoomReplacements
          join q in context.DO_RoomAvailabilities
            on p.RoomAvailabilityID equals q.Id
          where q.CalendarID == calendarId
            && q.RoomAvailabilityReasonID != 1
          select p
        ).ToArrayAsync();

        // Select runs lazily over the array that was already fetched, so it still works after the
        // context is disposed. GroupRowID is turned into a string in memory rather than in SQL.
        return matchingReplacements.Select(r => new RoomReplacement
        {
          ClassID = r.ClassID,
          Date = r.Date,
          EndPeriodOrderNo = r.EndPeriodOrderNo,
          ReplacementRoomCode = r.ReplacementRoomCode,
          Source = r.Source,
          SourceID = r.SourceID,
          StartPeriodOrderNo = r.StartPeriodOrderNo,
          TimeframeOrderNo = r.TimeframeOrderNo,
          TeacherCode = r.TeacherCode,
          YardDutyPeriodID = r.YardDutyPeriodID,
          ClassGroupRowID = r.GroupRowID.ToString(),
          Description = r.Description
        });
      }
    }

    /// <summary>
    /// Pairs each replacement row Id in the calendar with a new random Guid. A second call gives
    /// different Guids for the same rows, so callers must reuse one returned dictionary to keep the
    /// Guids consistent.
    /// </summary>
    public async Task<Dictionary<int, Guid>> GetTeacherReplacementIds(int calendarId)
    {
      Dictionary<int, Guid> uniqueReplacementIDs = new();

      using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        var matchingReplacements = await (
          from p in context.DO_TeacherReplacements
          join q in context.DO_TeacherAbsences
            on p.TeacherAbsenceID equals q.Id
          where q.CalendarID.Equals(calendarId)
          select p
        ).ToArrayAsync();

        foreach (var item in matchingReplacements)
        {
          // Dictionary.Add throws if the same Id appears twice in the results.
          uniqueReplacementIDs.Add(item.Id, Guid.NewGuid());
        }
      }

      return uniqueReplacementIDs;
    }

    /// <summary>
    /// isYardDuty picks between two queries, and both return the same PeriodReplacementLookup
    /// shape.
    /// </summary>
    public async Task<IEnumerable<PeriodReplacementLookup>> GetPeriodReplacementData(int calendarId, bool isYardDuty)
    {
      using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        if (!isYardDuty)
        {
          // Absences with reason ID 1 are excluded here. EndPeriodOrderNo comes from the
          // replacement's type through a navigation property, which EF turns into an extra join.
          var matchingReplacements = await (
            from p in context.DO_TeacherReplacements
            join q in context.DO_TeacherAbsences
              on p.TeacherAbsenceID equals q.Id
            where q.CalendarID == calendarId
              && q.TeacherAbsenceReasonID != 1
            select new
            {
              p.ClassID,
              p.Date,
              p.DO_TeacherReplacementType.EndPeriodOrderNo,
              p.ReplacementRoomCode,
              p.Source,
              p.SourceID,
              p.StartPeriodOrderNo,
              p.TeacherCode,
              p.GroupRowID,
              p.Description
            }
          ).ToArrayAsync();

          return matchingReplacements.Select(r => new PeriodReplacementLookup
          {
            ClassID = r.ClassID,
            Date = r.Date,
            EndPeriodOrderNo = r.EndPeriodOrderNo,
            ReplacementRoomCode = r.ReplacementRoomCode,
            Source = r.Source,
            SourceID = r.SourceID,
            StartPeriodOrderNo = r.StartPeriodOrderNo,
            TeacherCode = r.TeacherCode,
            ClassGroupRowID = r.GroupRowID.ToString(),
            Description = r.Description
          });
        }
        else
        {
          // Keeps only absences that have an archived yard duty session and a matching reason row.
          // An absence with several archived sessions yields its replacement once per session.
          // Start and end periods are fixed at 0, and the description is the reason code. There is
          // no reason-ID filter on this path.
          var matchingReplacementsWithArchivedYardDurties = await (
            from p in context.DO_TeacherReplacements
            join q in context.DO_TeacherAbsences
              on p.TeacherAbsenceID equals q.Id
            join ar in context.Archive_YardDutySessions
              on q.Id equals ar.TeacherAbsenceID
            join reason in context.DO_TeacherAbsenceReasons
              on q.TeacherAbsenceReasonID equals reason.Id
            where q.CalendarID == calendarId
            select new
            {
              p.ClassID,
              p.Date,
              EndPeriodOrderNo = 0, 
              p.ReplacementRoomCode,
              p.Source,
              p.SourceID,
              StartPeriodOrderNo = 0, 
              p.TeacherCode,
              p.GroupRowID,
              Description = reason.Code
            }).ToArrayAsync();

          return matchingReplacementsWithArchivedYardDurties.Select(r => new PeriodReplacementLookup
          {
            ClassID = r.ClassID,
            Date = r.Date,
            EndPeriodOrderNo = r.EndPeriodOrderNo,
            ReplacementRoomCode = r.ReplacementRoomCode,
            Source = r.Source,
            SourceID = r.SourceID,
            StartPeriodOrderNo = r.StartPeriodOrderNo,
            TeacherCode = r.TeacherCode,
            ClassGroupRowID = r.GroupRowID.ToString(),
            Description = r.Description
          });
        }
      }
    }

    public async Task<IEnumerable<Teacher>> GetTeachers(int calendarId)
    {
      using (var context = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Loads the whole Teachers table into an array while the context is still open.
        return await context.Teachers.ToArrayAsync();
      }
    }
  }
}
