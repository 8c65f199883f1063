/*
 * Defines the top-level student options file record. It holds school and campus references, grid
 * settings, spare fields, created and edited stamps, and collections of links, views, lines,
 * subjects, options, constraints and students. The static Projection builds it from the database
 * file entity as an expression tree, so it can run inside a query. That projection fills only the
 * scalar members it names. Every collection property, CampusID and TermDatesID keep their
 * defaults, so a projected file carries no child rows until they are assigned.
 */
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_File
    {
        public int ID { get; set; }
        public int SchoolID { get; set; }
        public int? CampusID { get; set; }
        public int? TermDatesID { get; set; }
        public int? SOFID { get; set; }
        /// <summary>
        /// JsonIgnore keeps the Guid key out of Json.NET output and input. The projection still
        /// copies it, so a projected object has the key but never writes it to or reads it from
        /// JSON.
        /// </summary>
        [JsonIgnore] public Guid Key { get; set; }
        public string Name { get; set; }
        public int Year { get; set; }
        public int DefaultStudentUnits { get; set; }
        public int LinesProposed { get; set; }
        public int DefaultPeriods { get; set; }
        public int Subgrids { get; set; }
        public bool ShowHomeGroup { get; set; }
        public string StudentSpareField1 { get; set; }
        public string StudentSpareField2 { get; set; }
        public string StudentSpareField3 { get; set; }
        public string OptionSpareField1 { get; set; }
        public string OptionSpareField2 { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        public IEnumerable<SO_Link> Links { get; set; }
        public IEnumerable<SO_View> Views { get; set; }
        public IEnumerable<SO_Line> Lines { get; set; }
        public IEnumerable<SO_Subject> Subjects { get; set; }
        public IEnumerable<SO_Option> Options { get; set; }
        public IEnumerable<SO_Constraint> Constraints { get; set; }
        public IEnumerable<SO_Student> Students { get; set; }

        /// <summary>
        /// Each assignment copies a same-named column. A null SOFID stays null.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_File, SO_File>> Projection =>
            file => new SO_File()
            {
                ID = file.ID,
                SchoolID = file.SchoolID,
                SOFID = file.SOFID,
                Key = file.Key,
                Name = file.Name,
                Year = file.Year,
                DefaultStudentUnits = file.DefaultStudentUnits,
                DefaultPeriods = file.DefaultPeriods,
                LinesProposed = file.LinesProposed,
                Subgrids = file.Subgrids,
                ShowHomeGroup = file.ShowHomeGroup,
                StudentSpareField1 = file.StudentSpareField1,
                StudentSpareField2 = file.StudentSpareField2,
                StudentSpareField3 = file.StudentSpareField3,
                OptionSpareField1 = file.OptionSpareField1,
                OptionSpareField2 = file.OptionSpareField2,
                CreatedOn = file.CreatedOn,
                CreatedBy = file.CreatedBy,
                EditedOn = file.EditedOn,
                EditedBy = file.EditedBy
            };
    }
}
