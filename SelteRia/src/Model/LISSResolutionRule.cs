/*
 * Moves a resolution rule between its stored record and a serializable form. Building from a
 * record copies its fields, gets the validator for its RequirementID to supply Name and the
 * available resolutions, and picks the chosen action among them by ActionID.
 * LISSResolutionRuleData writes the editable fields back into that same record. RefreshIds then
 * reads the ID from it, so it needs a record from the data constructor or from an earlier read of
 * LISSResolutionRuleData.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using SelteRia.DBData.Primary.Model;
using SelteRia.LISSValidation;

namespace SelteRia.Model;

[DataContract]
public class LISSResolutionRule
{
    [DataMember]
    public long ID { get; set; }

    [DataMember]
    public int LISSConsumptionID { get; set; }

    [DataMember]
    public int RequirementID { get; set; }

    [DataMember]
    public int? ActionID { get; set; }

    [DataMember]
    public string? ActionData1 { get; set; }

    [DataMember]
    public string? ActionData2 { get; set; }

    [DataMember]
    public bool ExecuteForAll { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public LISSResolutionAction[] AvailableResolutions { get; set; }

    [DataMember]
    public LISSResolutionAction? Action { get; set; }


    /// <summary>
    /// Set by the data constructor or created on the first read of LISSResolutionRuleData; while it
    /// is still null, RefreshIds throws a NullReferenceException.
    /// </summary>
    private DBData.Primary.Model.LISSResolutionRule? _resolutionRule;
    [JsonIgnore]
    internal DBData.Primary.Model.LISSResolutionRule LISSResolutionRuleData =>
        (_resolutionRule ??= new DBData.Primary.Model.LISSResolutionRule())
        .With(x =>
        {
            x.ID = ID;
            x.LISSConsumptionID = LISSConsumptionID;
            x.RequirementID = RequirementID;
            x.ActionID = ActionID;
            x.ActionData1 = ActionData1;
            x.ActionData2 = ActionData2;
            x.ExecuteForAll = ExecuteForAll;
        });

    public LISSResolutionRule() { }

    public LISSResolutionRule(DBData.Primary.Model.LISSResolutionRule data)
    {
        var validator = LISSValidatorFactory.GetValidator<object>(data.RequirementID);

        ID = data.ID;
        LISSConsumptionID = data.LISSConsumptionID;
        RequirementID = data.RequirementID;
        ActionID = data.ActionID;
        ActionData1 = data.ActionData1;
        ActionData2 = data.ActionData2;
        // The stored ExecuteForAll must have a value, because .Value throws on null.
        ExecuteForAll = data.ExecuteForAll!.Value;
        Name = validator.InvalidMessage;
        AvailableResolutions = [.. validator.AvailableResolutions.Select(x => new LISSResolutionAction(x))];
        // First throws if no available resolution has the stored ActionID.
        Action = data.ActionID is not null
            ? new LISSResolutionAction(validator.AvailableResolutions.First(x => x.ID == data.ActionID))
            : null;

        _resolutionRule = data;
    }

    internal void RefreshIds() => ID = _resolutionRule!.ID;
}
