/*
 * Converts a stored period row into a serializable model and back. The loading constructor copies
 * the period's columns and, when the day navigation is loaded, the day's number and code. The Data
 * property writes the period's own columns back onto the held entity, creating one if needed.
 * DayNumber and DayCode are display copies only: Data never writes them, so changing them here has
 * no effect on the entity. RefreshIds copies the entity's ID back.
 */
using System;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_Period
    {
        private DBData.Primary.Model.TT_Period data;
        internal DBData.Primary.Model.TT_Period Data
        {
            get
            {
                // The entity is reused after it is first created; ID is never written, so the
                // entity keeps its own ID.
                if (data == null) data = new DBData.Primary.Model.TT_Period();

                data.Key = Key;
                data.TT_FileID = FileID;
                data.TT_DayID = DayID;
                data.Number = Number;
                data.Name = Name;
                data.Code = Code;
                data.Doubles = Doubles;
                data.Triples = Triples;
                data.Quadruples = Quadruples;
                data.SiteMove = SiteMove;
                data.Load = Load;
                data.Index = Index;
                data.StartTime = StartTime;
                data.EndTime = EndTime;

                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long DayID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Number { get; set; }

        /// <summary>
        /// Stays 0 when the day navigation was not loaded.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int DayNumber { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DayCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Doubles { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Triples { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Quadruples { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool SiteMove { get; set; }

        [System.Runtime.Serialization.DataMember]
        public decimal Load { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Index { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan StartTime { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Excluded from data contract serialization, as it has no DataMember attribute.
        /// </summary>
        public Guid Key { get; set; }

        public TT_Period() { }

        internal TT_Period(DBData.Primary.Model.TT_Period data)
        {
            ID = data.ID;
            FileID = data.TT_FileID;
            DayID = data.TT_DayID;
            Number = data.Number;
            Name = data.Name;
            Code = data.Code;
            Doubles = data.Doubles;
            Triples = data.Triples;
            Quadruples = data.Quadruples;
            SiteMove = data.SiteMove;
            Load = data.Load;
            Index = data.Index;
            StartTime = data.StartTime;
            EndTime = data.EndTime;
            Key = data.Key;

            // Skipped when the day was not loaded with the period; DayNumber then stays 0 and
            // DayCode null, while DayID is still set from the foreign key.
            if (data.TT_Day != null)
            {
                DayNumber = data.TT_Day.Number;
                DayCode = data.TT_Day.Code;
            }

            this.data = data;
        }

        internal void RefreshIds()
        {
            // Needs data, which is set by the loading constructor or the first read of Data;
            // otherwise this line throws.
            ID = data.ID;
        }
    }
}
