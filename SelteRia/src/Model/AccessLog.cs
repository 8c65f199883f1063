/*
 * Turns a stored access-log row, together with its user and client application, into a
 * serializable record that carries names instead of references and a timestamp marked as UTC.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Authentication.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class AccessLog
    {
        [DataMember]
        public Guid Id { set; get; }

        [DataMember]
        public string User { set; get; }

        [DataMember]
        public string IPAddress { set; get; }

        [DataMember]
        public string Location { set; get; }

        [DataMember]
        public string Application { set; get; }

        [DataMember]
        public string Browser { set; get; }

        [DataMember]
        public string Platform { set; get; }

        [DataMember]
        public string Source { set; get; }

        [DataMember]
        public string Status { set; get; }

        [DataMember]
        public DateTime Logged { set; get; }

        public AccessLog() { }

        public AccessLog(DBData.Authentication.Model.AccessLog log, User user, ClientApplication app)
        {
            this.Id = log.ID;
            this.User = user.Username;
            this.IPAddress = log.IPAddress;
            this.Location = log.Location;
            // A null app gives the name "Unknown" instead of a NullReferenceException.
            this.Application = app?.Name ?? "Unknown";
            this.Browser = log.Browser;
            this.Platform = log.Platform;
            this.Source = log.Source;
            this.Status = log.Status;
            // SpecifyKind relabels without converting: a stored 09:30 stays 09:30 but is marked
            // UTC, so serializers write it with a UTC marker instead of as unspecified time.
            this.Logged = DateTime.SpecifyKind(log.Logged, DateTimeKind.Utc);
        }
    }
}
