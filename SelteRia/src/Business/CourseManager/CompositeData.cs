/*
 * Reads, adds, updates and deletes course-manager composites for a school, where each composite
 * ties a class code and subgrid to a file by name and gives a capacity. Every method first awaits
 * DataAccessSecurity.CheckSchoolAccess for the requestor and then works inside its own short-lived
 * primary TDSContext. The two file-level reads join the file to composites through the file name,
 * then join to classes through the class code, and attach student counts from WP_Lines. Updates
 * and deletes find rows by the key of CompositeId, file name, class code and subgrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary.Model;
using ZenvaFen.Extensions;

namespace SelteRia.Business.CourseManager
{
    public class CompositeData
    {
         /// <summary>
         /// Returns the number of composite rows with this SchoolID, counted in the database after
         /// the access check.
         /// </summary>
         async  public static Task<int> GetCM_CompositeCount(int schoolId,int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            int count = 0;
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                count = await db.CM_Composites.CountAsync(a => a.SchoolID == schoolId);
            }
            return count;
        }
        /// <summary>
        /// Maps each of the school's composite rows through CM_Composite.Load inside the query, so
        /// the projection is part of the database call.
        /// </summary>
        async public static Task<IEnumerable<Model.CourseManager.CM_Composite>> GetCM_Composite_ListForSchool(int schoolId,int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId,requestorId);
            var result = new Model.CourseManager.CM_Composite[] { };
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                 result = await db.CM_Composites.Where(a=>a.SchoolID==schoolId).Select(Model.CourseManager.CM_Composite.Load).ToArrayAsync();
                
            }
            return result.ToArray();
        }

         /// <summary>
         /// Each result row is one composite of the file joined to a class whose Code equals the
         /// composite's ClassCode. The class join has no school or file filter, so a code shared by
         /// two classes yields two rows for one composite.
         /// </summary>
         public static async Task<IEnumerable<Model.CourseManager.CM_Composite>> GetCM_Composite_ListForFile(int schoolId, int fileId, int requestorId)
         {
             await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
             var result = new Model.CourseManager.CM_Composite[] { };
             using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
             {
                 // The three counts are per-row subqueries over lines of this file and class. Only
                 // "M" and "F" are counted by gender, so a class with lines M, M, F and one other
                 // value gives Total 4, Male 2 and Female 1.
                 result = await db.WP_Files.Where(a => a.SchoolID == schoolId && a.ID == fileId)

      .Join(db.CM_Composites,
         wp_file => wp_file.Name,
         cm_composite => cm_composite.WP_FileName,
         (wp_file, cm_composite) => new
         {
             wp_file = wp_file,
             cm_composite = cm_composite,
         })
      .Join(db.WP_Classes,
         prev => prev.cm_composite.ClassCode,
         wp_class => wp_class.Code,
         (prev, wp_class) => new
         {
             wp_file = prev.wp_file,
             cm_composite = prev.cm_composite,
             wp_class = wp_class,
         })

     .Select(a => new Model.CourseManager.CM_Composite
     {
         SchoolID = a.wp_file.SchoolID,
         FileId = a.wp_file.ID,
         FileName = a.wp_file.Name,
         CompositeId = a.cm_composite.CompositeId,
         ClassId = a.wp_class.ID,
         Subgrid = a.cm_composite.Subgrid,
         ClassCode = a.cm_composite.ClassCode,
         Capacity = a.cm_composite.Capacity,
         TotalStudentCount = db.WP_Lines.Count(wp_line => wp_line.WP_FileID == a.wp_file.ID && wp_line.WP_ClassID == a.wp_class.ID),
         MaleStudentCount = db.WP_Lines.Count(wp_line => wp_line.WP_FileID == a.wp_file.ID && wp_line.WP_ClassID == a.wp_class.ID && wp_line.Gender == "M"),
         FemaleStudentCount = db.WP_Lines.Count(wp_line => wp_line.WP_FileID == a.wp_file.ID && wp_line.WP_ClassID == a.wp_class.ID && wp_line.Gender == "F"),
     }).ToArrayAsync();
             }
             return result.ToArray();



         }


        /// <summary>
        /// Builds the same file-to-composite-to-class rows as the list method, but counts lines in
        /// memory. It returns one digest per CompositeId, with zero counts when a class has no
        /// lines.
        /// </summary>
        async public static Task<IEnumerable<Model.CourseManager.CM_CompositeDigest>> GetCM_CompositeDigest_ListForFile(int schoolId, int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);
            var result = new Model.CourseManager.CM_CompositeDigest[] { };
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var preResult = db.WP_Files.Where(a => a.SchoolID == schoolId && a.ID == fileId)
                            .Join(db.CM_Composites,
                               wp_file => wp_file.Name,
                               cm_composite => cm_composite.WP_FileName,
                               (wp_file, cm_composite) => new
                               {
                                   wp_file = wp_file,
                                   cm_composite = cm_composite,
                               })
                            .Join(db.WP_Classes,
                               prev => prev.cm_composite.ClassCode,
                               wp_class => wp_class.Code,
                               (prev, wp_class) => new
                               {
                                   wp_file = prev.wp_file,
                                   cm_composite = prev.cm_composite,
                                   wp_class = wp_class,
                               }).Select(a => new { wp_file = a.wp_file, cm_composite = a.cm_composite, wp_class = a.wp_class })
                               ;


                // Loads the joined rows once; preResult is still a query and is used again below.
                var cm_composites = await preResult.ToArrayAsync();

                // Running the projection gives the class IDs to filter lines by. The cast to long?
                // gives the array the element type used in the Contains filter.
                var classIds = preResult.Select(a => (long?)a.wp_class.ID).ToArray();



                // Lines are filtered by class ID and by file. Only class ID and gender are fetched,
                // and the counting happens in memory.
                var wp_lines = await db.WP_Lines.Where(a => classIds.Contains(a.WP_ClassID) && a.WP_FileID == fileId).Select(a => new { a.WP_ClassID, a.Gender }).ToArrayAsync();

                // Groups the fetched lines by class. Every line counts toward the total, and only
                // the exact values "M" and "F" count toward the gender totals.
                var wp_lines_grouping = wp_lines.GroupBy(k => k.WP_ClassID).Select(b => new

                {
                    ClassID = b.Key,
                    TotalStudentCount = b.Count(a => a != null),
                    MaleStudentCount = b.Count(a => a?.Gender == "M"),
                    FemaleStudentCount = b.Count(a => a?.Gender == "F"),
                }).ToArray();



                // A left join in memory. GroupJoin pairs each joined row with its class's stats,
                // and DefaultIfEmpty keeps rows whose class has no lines, giving stats of null.
                var joinedResult = cm_composites.GroupJoin(
                      wp_lines_grouping,
                      a => a.wp_class.ID,
                      a => a.ClassID, (a, b) => new { cm_composite = a, lines = b }
                      ).SelectMany(
                            b => b.lines.DefaultIfEmpty(),
                             (a, b) => new
                             {
                                 cm_composite = a.cm_composite,
                                 stats = b,
                             });




                // Grouping by class ID and joining back to joinedResult yields each joined row
                // again. DistinctBy then keeps one row per CompositeId, and a null stats becomes 0
                // for Actual, Females and Males.
                result = joinedResult.GroupBy(a => a.cm_composite.wp_class.ID)
                                    .Select(b => new
                                    {
                                        compositeId = b.Key,

                                    }).Join(joinedResult,
                                        groups => groups.compositeId,
                                        item => item.cm_composite.wp_class.ID,
                                        (groups, item) => new { item = item }).DistinctBy(a => a.item.cm_composite.cm_composite.CompositeId)
                                        .Select(d => new Model.CourseManager.CM_CompositeDigest
                                    {
                                        CompositeId = d.item.cm_composite.cm_composite.CompositeId,
                                        SchoolID = d.item.cm_composite.wp_file.SchoolID,
                                        FileId = d.item.cm_composite.wp_file.ID,
                                        FileName = d.item.cm_composite.wp_file.Name,
                                        Capacity = d.item.cm_composite.cm_composite.Capacity,
                                        Code = d.item.cm_composite.cm_composite.ClassCode,
                                        ClassId = d.item.cm_composite.wp_class.ID,
                                        Subgrid = d.item.cm_composite.cm_composite.Subgrid,
                                        Actual = d.item.stats?.TotalStudentCount ?? 0,
                                        Females = d.item.stats?.FemaleStudentCount ?? 0,
                                        Males = d.item.stats?.MaleStudentCount ?? 0
                                    }).ToArray();



            }
            return result.ToArray();
        }

        /// <summary>
        /// Wraps the single item in an array and uses the batch insert, so the same empty-input and
        /// access rules apply.
        /// </summary>
        async public static Task AddCM_Composite(Model.CourseManager.CM_Composite item, int schoolId, int requestorId)
        {
            await AddCM_Composites(new Model.CourseManager.CM_Composite[] { item },schoolId, requestorId);
        }

        async public static Task AddCM_Composites(IEnumerable<Model.CourseManager.CM_Composite> items, int schoolId, int requestorId)
        {
            // Empty input returns at once, without an access check or a database call.
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {
                    // SchoolID comes from the parameter, not from the item, so every inserted row
                    // belongs to the checked school. The item's FileName is stored as WP_FileName.
                    db.CM_Composites.AddRange(items.Select(a => new DBData.Primary.Model.CM_Composite
                    {
                        CompositeId = a.CompositeId,
                        SchoolID = schoolId,
                        WP_FileName = a.FileName,
                        ClassCode = a.ClassCode,
                        Subgrid = a.Subgrid,
                        Capacity = a.Capacity,
                    }));
                    // All rows are inserted in one SaveChangesAsync call.
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Only Capacity changes. A row is found by the full key of CompositeId, file name, class
        /// code and subgrid, and an item with no matching row is skipped.
        /// </summary>
        async public static Task UpdateCM_Composites(IEnumerable<Model.CourseManager.CM_Composite> items, int schoolId,int requestorId)
        {
            if (items.Any())
            {
                await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

                using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
                {

                    var compositeIds = items.Select(a => a.CompositeId).Distinct().AsEnumerable();

                    // Narrows the candidates in the database by CompositeId. The four-part key
                    // match happens in memory in the join below.
                    var allComposites = db.CM_Composites.Where(a => compositeIds.Contains(a.CompositeId)).AsEnumerable();
                    // dbItems is lazy, so the checks and the loop below each enumerate this join
                    // again.
                    var dbItems = allComposites.Join(items,a=>new {
                        CompositeId=a.CompositeId,
                        FileName=a.WP_FileName,
                        ClassCode=a.ClassCode,
                        Subgrid=a.Subgrid
                    },
                    b=>new {
                        CompositeId=b.CompositeId,
                        FileName=b.FileName,
                        ClassCode=b.ClassCode,
                        Subgrid=b.Subgrid
                    } ,
                    (a,b)=>a
                    );

                   // A matched row owned by another school stops the whole update before any
                   // change, and the exception lists those CompositeIds.
                   var invalidIds= dbItems.Where(a=>a.SchoolID!=schoolId).Select(a=>a.CompositeId);
                    if (invalidIds.Any())
                        throw new UnauthorizedAccessException("You do not access to composites " + string.Join(",",invalidIds));

                    foreach (var item in items)
                    {
                        // Matching uses the same four fields as the join. If duplicate rows share
                        // a key, only the first one gets the new capacity.
                        var dbItem=dbItems.Where(a=>a.CompositeId == item.CompositeId 
                        && a.WP_FileName==item.FileName && a.ClassCode==item.ClassCode && a.Subgrid==item.Subgrid 
                        ).FirstOrDefault();

                        if(dbItem!=null)
                        dbItem.Capacity = item.Capacity;
                    }

                    // Saves the capacity changes made to the matched entities.
                    await db.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Deletes one composite through the batch method, using the SchoolID carried by the item.
        /// </summary>
        async public static Task DeleteCM_Composite(Model.CourseManager.CM_Composite item,int requestorId)
        {
            await DeleteCM_Composites(new Model.CourseManager.CM_Composite[] { item }, requestorId);
        }


        /// <summary>
        /// There is no early return for empty input, unlike add and update. Access is checked for
        /// every SchoolID found in the items, not for a single school parameter.
        /// </summary>
        async public static Task DeleteCM_Composites(IEnumerable<Model.CourseManager.CM_Composite> items,int requestorId)
        {
            await DataAccessSecurity.CheckSchoolAccess(items.Select(a => a.SchoolID).ToArray(), requestorId);
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
            {
                var compositeIds = items.Select(a => a.CompositeId).Distinct().AsEnumerable();
                // Loads the rows that share any requested CompositeId. The exact key match and the
                // ownership filter are then applied in memory.
                var allComposites = db.CM_Composites.Where(a => compositeIds.Contains(a.CompositeId)).AsEnumerable();

                // Only a row that matches all four key fields and has the same SchoolID as its
                // item is removed. A row whose key matches but whose SchoolID differs is left
                // alone without an error.
                var removeComposites = allComposites.Join(items, a => new { CompositeId=a.CompositeId, FileName=a.WP_FileName, ClassCode= a.ClassCode, Subgrid =a.Subgrid }, b => new { CompositeId = b.CompositeId, FileName = b.FileName, ClassCode = b.ClassCode, Subgrid = b.Subgrid }, (a, b) => new { a, b })
                    .Where(x => x.a.SchoolID == x.b.SchoolID)
                    .Select(x => x.a);

                // Marks all matching rows for removal and deletes them in one SaveChangesAsync
                // call.
                db.CM_Composites.RemoveRange(removeComposites);
                await db.SaveChangesAsync();
            }
        }
    }
}
