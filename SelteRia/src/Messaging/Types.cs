/*
 * Holds the delivery channels and recipient kinds used by messaging, plus a manifest that maps
 * each channel to the distributor class that handles it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using SelteRia.Business;
using SelteRia.DBData;
using SelteRia.Model;

namespace SelteRia.Messaging
{
    public class Types
    {
        /// <summary>
        /// Serialized to JSON as the member name, such as "SMS", rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DistributionType
        {
            TDS = 0,
            Email = 1,
            SMS = 2
        }

        /// <summary>
        /// Each of the three channels maps to exactly one distributor type.
        /// </summary>
        public static Dictionary<DistributionType, Type> DistributorManifest = new Dictionary<DistributionType, Type>()
        {
            { DistributionType.TDS, typeof(TDSDistributor) },
            { DistributionType.Email, typeof(EmailDistributor) },
            { DistributionType.SMS, typeof(SMSDistributor) }
        };

        [JsonConverter(typeof(StringEnumConverter))]
        public enum RecipientType
        {
            /// <summary>
            /// Explicit values keep each member's number fixed if members are reordered or added.
            /// </summary>
            User = 0,
            Teacher = 1,
            Student = 2,
            EmergencyTeacher = 3,
            ArchiveStudent = 4,
            StudentContact = 5,
            ArchiveTeacher = 6,
        }

        /// <summary>
        /// Users the system itself sends as; the bot is the sender of system email and two-factor codes.
        /// </summary>
        public enum StandardUser
        {
            Bot = 1
        }
    }
}
