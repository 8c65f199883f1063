/*
 * Serializable view of a state record holding its ID, its country ID and its name, copied one way
 * from the stored State.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_State
    {
        #region Properties
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public int CountryID { get; set; }

        [DataMember]
        public string Name { get; set; }
        #endregion

        #region Constructors
        public TDS_State()
        {

        }

        /// <summary>
        /// Keeps no reference to the entity, so this class offers no way to write back to a State.
        /// </summary>
        public TDS_State(State state)
        {
            ID = state.ID;
            CountryID = state.CountryID;
            Name = state.Name;
        }
        #endregion
    }
}
