/*
 * Flat record of one field in a numbered view together with its order, plus a Projection
 * expression that builds it from a database SO_View row and maps SO_FileID to FileID.
 */
using System;
using SelteRia.DBData;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_View
    {
        public long ID { get; set; }

        public int FileID { get; set; }

        public int View { get; set; }

        public string Field { get; set; }

        public int OrderNo { get; set; }

        public static System.Linq.Expressions.Expression<Func<SelteRia.DBData.Primary.Model.SO_View, SO_View>> Projection { get { return view => new SO_View { ID = view.ID, FileID = view.SO_FileID, View = view.View, Field = view.Field, OrderNo = view.OrderNo }; } }
    }
}
