/*
 * Holds one lesson date together with its group row ID and timeframe order number.
 */
using System;
using System.Threading.Tasks;using SelteRia.Model.CourseManager;


namespace SelteRia.Model.CollectionModels
{
    public class LessonDateData
    {
        public DateTime Date { get; set; }

		public string GroupRowID { get; set; }

        public int TimeframeOrderNo { get; set; }

    }
}
