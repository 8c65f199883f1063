/*
 * Maps a registered application record to a serializable model and back. It carries the
 * application key, shared secret, client system and optional user. The constructor keeps the
 * record, so ApplicationData updates that same instance; an object built empty gets a new record
 * on first access.
 */
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model;

[DataContract]
public class SIFIntegratedApplication
{
    [DataMember]
    public int ID { get; set; }
    [DataMember]
    public string ApplicationKey { get; set; }
    [DataMember]
    public string SharedSecret { get; set; }
    [DataMember]
    public int ClientSystemID { get; set; }
    [DataMember]
    public ClientSystem ClientSystem { get; set; }
    [DataMember]
    public int? UserID { get; set; }

    public SIFIntegratedApplication() { }

    public SIFIntegratedApplication(RegisteredApplication application)
    {
        ID = application.ID;
        ApplicationKey = application.ApplicationKey;
        SharedSecret = application.SharedSecret;
        ClientSystemID = application.ClientSystemID;
        // ClientSystem is built only when the record has one; otherwise it stays null.
        if (application.ClientSystem is not null)
            ClientSystem = new ClientSystem(application.ClientSystem, false);
        UserID = application.UserID;

        _application = application;
    }

    private RegisteredApplication _application;
    /// <summary>
    /// Only ClientSystemID is written back; the ClientSystem object is not copied into the record.
    /// </summary>
    internal RegisteredApplication ApplicationData =>
        (_application ??= new RegisteredApplication())
        .With(x =>
        {
            x.ID = ID;
            x.ApplicationKey = ApplicationKey;
            x.SharedSecret = SharedSecret;
            x.ClientSystemID = ClientSystemID;
            x.UserID = UserID;
        });
}
