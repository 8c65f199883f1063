/*
 * Holds a pairing of a teacher and a yard duty area as a data contract bound to its database
 * entity. It carries no ID or archive ID, so unlike the other archive records it has no
 * RefreshIds. The getter writes only TeacherID and YardDutyAreaID onto the held entity or onto a
 * new one.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.TDArchive
{
    [DataContract]
    public class TDS_YardDutyAreaUnavailablesArchive
    {
        private Archive_YardDutyAreaUnavailable yardDutyAreaUnavailable = null; //store any live data links
        /// <summary>
        /// Once an entity exists, every read returns that same instance, updated with the current
        /// pair.
        /// </summary>
        internal Archive_YardDutyAreaUnavailable YardDutyAreaUnavailablesData 
        { 
            get 
            {
                
                if (yardDutyAreaUnavailable == null)
                {
                    yardDutyAreaUnavailable = new Archive_YardDutyAreaUnavailable() { };
                }
                yardDutyAreaUnavailable.TeacherID = TeacherID;
                yardDutyAreaUnavailable.YardDutyAreaID = YardDutyAreaID;
                return yardDutyAreaUnavailable;
            }
        }
        [DataMember] public int TeacherID { get; set; }
        [DataMember] public int YardDutyAreaID { get; set; }
        public TDS_YardDutyAreaUnavailablesArchive() { }
        internal TDS_YardDutyAreaUnavailablesArchive(Archive_YardDutyAreaUnavailable yardDutyAreaUnavailable)
        {
            this.TeacherID = yardDutyAreaUnavailable.TeacherID;
            this.YardDutyAreaID = yardDutyAreaUnavailable.YardDutyAreaID;
            this.yardDutyAreaUnavailable = yardDutyAreaUnavailable;
        }
    }
}
