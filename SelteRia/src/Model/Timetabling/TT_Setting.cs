/*
 * Holds one typed numeric timetable setting for a file, plus a list of teacher IDs. The loading
 * constructor converts the stored int type to the enum and the decimal value to double. The Data
 * property does the reverse and, unlike the other models here, also writes the ID. Data never
 * writes the teacher list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_Setting
    {
        private DBData.Primary.Model.TT_Setting data;
        internal DBData.Primary.Model.TT_Setting Data
        {
            get
            {
                if (data == null) data = new DBData.Primary.Model.TT_Setting();
                data.Id = ID;
                data.TT_FileID = FileID;
                data.Type = (int)Type;
                // Converting double to decimal throws an OverflowException for NaN, infinity or
                // magnitudes beyond decimal's range.
                data.Value = (decimal)Value;


                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TT_SettingType Type { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Value { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<long> Teachers { get; set; } = new List<long>();

        public TT_Setting() { }

        public TT_Setting(DBData.Primary.Model.TT_Setting ttSetting, IEnumerable<long> teachers)
        {
            ID = ttSetting.Id;
            FileID = ttSetting.TT_FileID;
            Type = (TT_SettingType)ttSetting.Type;
            Value = (double) ttSetting.Value;
            // ToList copies the sequence, so later changes to the input do not reach this list.
            Teachers = teachers.ToList();
            data = ttSetting;
        }






        internal void RefreshIds()
        {
            ID = data.Id;
            FileID = data.TT_FileID;
        }
    }
}
