/*
 * Loads and saves which second-factor types a school offers and which it requires, as two
 * dictionaries keyed by every value of TwoFactorTypes. The reading constructor turns the school's
 * rows into a full map with one entry per type. Store writes the dictionaries back, keeping a row
 * only for supported types and carrying the required flag on it. Store must be given the same
 * school ID the object holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;
using TwoFactorTypes = SelteRia.DBData.Authentication.Model.UserTwoFactor.TwoFactorTypes;

namespace SelteRia.Authentication
{
    /// <summary>
    /// Class encapsulating the TwoFactor settings for a school
    ///  Encapsulates this information for easy web/client use
    /// </summary>
    [DataContract]
    public class SchoolTwoFactor
    {
        /// <summary>
        /// The ID of this school entry
        /// </summary>
        [DataMember]
        public int SchoolID { get; set; }
        /// <summary>
        /// The supported authentication types 
        /// </summary>
        [DataMember]
        public Dictionary<TwoFactorTypes, bool> SupportedTypes { get; set; }
        /// <summary>
        /// The required authentication types 
        /// </summary>
        [DataMember]
        public Dictionary<TwoFactorTypes, bool> RequiredTypes { get; set; }

        /// <summary>
        /// For deserialisers (the settings as sent): nothing is read.
        /// </summary>
        public SchoolTwoFactor() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public SchoolTwoFactor(int schoolId)
        {
            SchoolID = schoolId;

            SupportedTypes = new();
            RequiredTypes = new();

            using (TDSContext db = new TDSContext())
            {
                var items = db.Authentication_SchoolSecondFactors.Where(a => a.SchoolId == schoolId).ToList();

                // Left join of every enum value with the rows, so a type without a row still
                // yields one item with Include and Required false. The cast to int[] relies on the
                // enum being int-backed.
                foreach (var type in
                    ((int[])Enum.GetValues(typeof(TwoFactorTypes)))
                    .GroupJoin(items, a => a, b => b.Type, (a, b2) => new { a, b2 })
                    .SelectMany(a => a.b2.DefaultIfEmpty(), (a, b) => new { Type = (TwoFactorTypes)a.a, Include = b != null, Required = b != null && b.MustUse }))
                {
                    // Each type may have at most one row per school, since Add throws on a
                    // repeated key.
                    SupportedTypes.Add(type.Type, type.Include);
                    // Required is true only when the type is also supported; a row with MustUse
                    // set counts as both supported and required.
                    RequiredTypes.Add(type.Type, type.Include && type.Required);
                }
            }

        }

        /// <summary>
        /// Store the changes
        /// </summary>
        public async Task Store(int schoolId)
        {
            if (SchoolID != schoolId)
                throw new Exception("The two factor settings passed were not for the given school");

            using (TDSContext db = new TDSContext())
            {
                foreach (var type in (int[])Enum.GetValues(typeof(TwoFactorTypes)))
                {
                    // A type absent from SupportedTypes is treated as unsupported, so its rows are
                    // removed.
                    if (SupportedTypes.ContainsKey((TwoFactorTypes)type) && SupportedTypes[(TwoFactorTypes)type])
                    {
                        var current = db.Authentication_SchoolSecondFactors.Where(a => a.Type == type && a.SchoolId == schoolId).FirstOrDefault();
                        if (current == null)
                        {
                            current = new Authentication_SchoolSecondFactor() { SchoolId = schoolId, Type = type };
                            db.Authentication_SchoolSecondFactors.Add(current);
                        }

                        // Required is read only for supported types, and a missing key means not
                        // required.
                        current.MustUse = RequiredTypes.ContainsKey((TwoFactorTypes)type) && RequiredTypes[(TwoFactorTypes)type];
                    }
                    else
                    {
                        db.Authentication_SchoolSecondFactors.RemoveRange(db.Authentication_SchoolSecondFactors.Where(a => a.SchoolId == schoolId && a.Type == type));
                    }
                }
                // All inserts, updates and removals for every type are committed in one save.
                await db.SaveChangesAsync();
            }
        }
    }
}
