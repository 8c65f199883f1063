/*
 * Mirrors a stored consumer session for serialization and adds a last access date that the record
 * does not carry. The data constructor copies the fields and keeps the record. ApplicationData
 * writes the current ID, tokens, consumer name and instance ID back into that record, or into a
 * new one when the object was built empty.
 */
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class SIFApplicationSession
{
    private ConsumerSession _session;
    internal ConsumerSession ApplicationData =>
        (_session ??= new ConsumerSession())
        .With(x =>
        {
            x.ID = ID;
            x.EnvironmentToken = EnvironmentToken;
            x.SessionToken = SessionToken;
            x.ConsumerName = ConsumerName;
            x.InstanceID = InstanceID;
        });

    [DataMember]
    public long ID { get; set; }
    [DataMember]
    public string EnvironmentToken { get; set; }
    [DataMember]
    public string SessionToken { get; set; }
    [DataMember]
    public string ConsumerName { get; set; }
    [DataMember]
    public string InstanceID { get; set; }
    /// <summary>
    /// Set only from the constructor argument; ApplicationData does not write it back.
    /// </summary>
    [DataMember]
    public DateTime? LastAccessDate { get; set; }

    public SIFApplicationSession() { }

    public SIFApplicationSession(ConsumerSession session, DateTime? lastAccess)
    {
        ID = session.ID;
        EnvironmentToken = session.EnvironmentToken;
        SessionToken = session.SessionToken;
        ConsumerName = session.ConsumerName;
        InstanceID = session.InstanceID;
        LastAccessDate = lastAccess;

        _session = session;
    }
}
