namespace SelteRia.Business {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using SelteRia.DBData.Primary;
  using SelteRia.DBData.Primary.Model;
  using SelteRia.Model.TDArchive;
  using Microsoft.EntityFrameworkCore;

  public partial class TDArchiveData {

    /// <summary>
    /// Arşiv grubuna erişimi kontrol edip, parametrelere göre gün arşivi verisinin olup olmadığını kontrol eden method.
    /// </summary>
    /// <param name="archiveGroupId">Datası kontrol edilecek olan arşiv grubun ID'si.</param>
    /// <param name="order">Datası kontrol edilecek olan gün arşivi.</param>
    /// <param name="userId">Kontrol işlemini gerçekleştiren kullanıcın ID'si.</param>
    /// <returns><code>bool</code> tipinde <see langword="object"/> döner.<br/><code>true</code> ise gün arşivi datası bulunmakta, <code>false</code> ise bulunmamaktadır.</returns>
    public async Task<bool> GetIsDayArchive(int archiveGroupId, int order, int userId) {
      // The access check is awaited before the context is opened, so no query starts until it
      // completes.
      await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, userId);

      bool anyDay = false;
      using (TDSContext entities = new(TDSContext.ConnectionType.Primary)) {
        // The inner join drops days whose Archive_TDID matches no Archive_TD. The result is true
        // if any day with this Order belongs to any archive of the group. Ordering and projecting
        // do not change the outcome of Any().
        anyDay = entities.Archive_Days.Join(entities.Archive_TDs,
                                         p => p.Archive_TDID,
                                         q => q.ID,
                                         (p, q) => new { p, q }
                                        )
                                   .Where(h => h.q.ArchiveGroupID.Equals(archiveGroupId) && h.p.Order.Equals(order))
                                   .OrderBy(h => h.p.ID).Select(h => h.p)
                                   .Any();
      }
      return anyDay;
    }

    /// <summary>
    /// Arşiv grubunun arşivlendiği günleri alan method.
    /// </summary>
    /// <param name="archiveGroupId">Datası kontrol edilecek olan arşiv grubun ID'si.</param>
    /// <param name="page">Verinin çekileceği sayfa numarası. </param>
    /// <param name="pageSize">Verinin çekileceği sayfa sayısı.</param>
    /// <param name="userId">Kontrol işlemini gerçekleştiren kullanıcın ID'si.</param>
    /// <returns><code>IEnumerable&lt;TDS_DaysArchive&gt;</code> tipinde <see langword="object"/> döner.<br/><code>SelteRia.DBData.Primary.Model.Archive_Day</code> model'inde bulunan <see langword="Archive_TD"/> ve  <see langword="Archive_Faculty"/> alanlarına atanmış değerleri arayüzde gösterilecek hale getirir.</returns>
    public async Task<IEnumerable<TDS_DaysArchive>> GetArchiveGroupArchives(int archiveGroupId, int page, int pageSize, int userId) {
      await DataAccessSecurity.CheckArchiveGroupAccess(archiveGroupId, userId);
      List<TDS_DaysArchive> data = new();
      
      using (TDSContext entities = new(TDSContext.ConnectionType.Primary)) {
        // Page is zero-based: page 0 with pageSize 20 skips 0 rows, and page 2 skips 40. Ordering
        // by day ID first keeps pages stable between calls. page * pageSize must fit in an int.
        foreach (Archive_Day day in entities.Archive_Days.Join(entities.Archive_TDs,
                                                              p => p.Archive_TDID,
                                                              q => q.ID,
                                                              (p, q) => new { p, q }
                                                             )
                                                        .Where(h => h.q.ArchiveGroupID.Equals(archiveGroupId))
                                                        .OrderBy(h => h.p.ID).Select(h => h.p)
                                                        .Skip(page * pageSize).Take(pageSize)) {
          // The loop pulls rows while the context is still open. The list holds only the converted
          // TDS_DaysArchive objects, not a query that runs later.
          data.Add(new(day));
        }
      }

      // When the group has no days or the page is past the end, this is an empty list.
      return data;
    }

    /// <summary>
    /// Takvimin arşivlendiği günleri alan method.
    /// </summary>
    /// <param name="calendarId">Datası kontrol edilecek olan takvimin ID'si.</param>
    /// <param name="date">Datası kontrol edilecek olan arşivin tarihi.</param>
    /// <param name="page">Verinin çekileceği sayfa numarası. </param>
    /// <param name="pageSize">Verinin çekileceği sayfa sayısı.</param>
    /// <param name="userId">Kontrol işlemini gerçekleştiren kullanıcın ID'si.</param>
    /// <returns><code>IEnumerable&lt;TDS_DaysArchive&gt;</code> tipinde <see langword="object"/> döner.<br/><code>SelteRia.DBData.Primary.Model.Archive_Day</code> model'inde bulunan <see langword="Archive_TD"/> ve  <see langword="Archive_Faculty"/> alanlarına atanmış değerleri arayüzde gösterilecek hale getirir.</returns>
    public async Task<IEnumerable<TDS_DaysArchive>> GetCalendarArchives(int calendarId, DateTime date, int page, int pageSize, int userId) {
      // Access is checked against the calendar, not an archive group, before any archive rows are
      // read.
      await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
      TDS_DaysArchive[] data = Array.Empty<TDS_DaysArchive>();
      using (TDSContext entities = new(TDSContext.ConnectionType.Primary)) {
        // GetValidArchives gets the same context, so both sides of the join come from one
        // TDSContext. The rows are read with ToArrayAsync before the context is disposed.
        data = await entities.Archive_Days.Join(GetValidArchives(calendarId, date, entities, false),
                                          p => p.Archive_TDID,
                                          q => q.ID,
                                          (p, q) => new { p, q }
                                          )
                                   .OrderBy(h => h.p.ID)
                                   .Select(h => new TDS_DaysArchive(h.p))
                                   .Skip(page * pageSize).Take(pageSize)
                                   .ToArrayAsync();
      }

      return data;
    }

    /// <summary>
    /// Takvimin arşivlendiği fakülteleri alan method.
    /// </summary>
    /// <param name="calendarId">Datası alınacak olan takvimin ID'si.</param>
    /// <param name="date">Datası alınacak olan arşivin tarihi.</param>
    /// <param name="userId">Kontrol işlemini gerçekleştiren kullanıcın ID'si.</param>
    /// <returns><code>IEnumerable&lt;TDS_FacultiesArchive&gt;</code> tipinde <see langword="object"/> döner.<br/><code>SelteRia.DBData.Primary.Model.Archive_Faculty</code> model'inde bulunan <see langword="Archive_TD"/> alanlarına atanmış değerleri arayüzde gösterilecek hale getirir.</returns>
    public async Task<IEnumerable<TDS_FacultiesArchive>> GetCalendarFacultyArchives(int calendarId, DateTime date, int userId) {
      await DataAccessSecurity.CheckCalendarAccess(calendarId, userId);
      List<TDS_FacultiesArchive> data = new();
      using (TDSContext entities = new(TDSContext.ConnectionType.Primary)) {
        // Unlike the day lists, this one is not paged, so every matching faculty for the calendar
        // and date is returned, ordered by faculty ID.
        foreach (Archive_Faculty day in entities.Archive_Faculties.Join(GetValidArchives(calendarId, date, entities, true),
                                                          p => p.Archive_TDID,
                                                          q => q.ID,
                                                          (p, q) => new { p, q }
                                                          )
                                   .OrderBy(h => h.p.ID)
                                   .Select(h => h.p)) {
          data.Add(new(day));
        }
      }

      return data;
    }

  }
}
