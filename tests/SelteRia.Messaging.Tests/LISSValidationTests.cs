/*
 * Loads the LISS validation rules from the XML in Config and runs them on LissRow objects. Config
 * is deserialized into a LISSValidationConfig, and each validator element under its single schema
 * and type becomes a LISSValidator<LissRow>. The tests call IsValid, IsValidAll and the
 * resolutions' Transform on those validators. Each test picks a validator by its id attribute from
 * a fresh deserialization, so rows changed in one test never reach another.
 */
using System.Xml.Serialization;
using SelteRia.LISSValidation;
using SelteRia.LISSValidation.XMLModels;

namespace SelteRia.Messaging.Tests;

/// <summary>
/// Its class name matches the type element in Config. Code and Name are the properties the rules
/// read and rewrite.
/// </summary>
public class LissRow
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

/// <summary>LISS validation rules as the factory reads them: a schema of per-type validators with their resolutions.</summary>
public class LISSValidationTests
{
    /// <summary>
    /// Rule 1 needs Code to be uppercase letters and digits, and its resolution deletes any other
    /// character. Rule 2 bounds Code to 2 to 4 characters, with a truncate-or-extend resolution.
    /// Rule 3 wants Name unique. Rule 4, with isMatch false, rejects a Name that contains a digit.
    /// </summary>
    private const string Config = """
        <lissValidationConfig>
          <schema name="Default">
            <validationTypes>
              <type name="LissRow">
                <regexValidator id="1" propertyName="Code" regex="^[A-Z0-9]+$">
                  <regexResolution id="11" propertyName="Code" regex="[^A-Z0-9]" replacement="" />
                </regexValidator>
                <lengthValidator id="2" propertyName="Code" minLength="2" maxLength="4">
                  <truncateExtendResolution id="21" propertyName="Code" minLength="2" maxLength="4" />
                </lengthValidator>
                <uniqueValidator id="3" propertyName="Name" />
                <regexValidator id="4" propertyName="Name" regex="[0-9]" isMatch="false" />
              </type>
            </validationTypes>
          </schema>
        </lissValidationConfig>
        """;

    private static LISSValidator<LissRow>[] Validators()
    {
        var config = (LISSValidationConfig)new XmlSerializer(typeof(LISSValidationConfig)).Deserialize(new StringReader(Config))!;
        // Single() fails unless the config has exactly one schema and one type. GetLISSValidator
        // turns each configured validator into one typed for LissRow.
        return config.Schemas.Single().ValidationTypes.Single().Validators.Select(v => v.GetLISSValidator<LissRow>()).ToArray();
    }

    [Fact]
    public void ShippedRulesLoadAndUnknownRequirementsHaveNoValidator()
    {
        // The factory's own rules know no requirement 999, have no validators for LissRow and list
        // no error codes. So these lookups give null or empty rather than throwing.
        Assert.Null(LISSValidatorFactory.GetValidator<object>(999));
        Assert.Empty(LISSValidatorFactory.GetValidatorsForType<LissRow>());
        Assert.Empty(LISSValidatorFactory.GetErrorCodes());
    }

    [Fact]
    public void RegexRejectsValuesThatDoNotMatchAndWithIsMatchFalseThoseThatDo()
    {
        var regex = Validators().Single(v => v.ID == 1);
        var bad = new LissRow { Code = "ab-1" };
        // IsValidAll returns false and hands back only the rows that fail. Here that is just the
        // row with lowercase letters and a dash.
        Assert.False(regex.IsValidAll([new LissRow { Code = "AB1" }, bad], out var invalid));
        Assert.Same(bad, Assert.Single(invalid));
        Assert.True(regex.IsValid(new LissRow { Code = "Z9" }));

        var noDigits = Validators().Single(v => v.ID == 4);
        Assert.False(noDigits.IsValid(new LissRow { Name = "Room 12" }));
        Assert.True(noDigits.IsValid(new LissRow { Name = "Library" }));
    }

    [Fact]
    public void RegexResolutionFixesTheValuesItIsGivenAndPassesOverAMissingOne()
    {
        var fix = Assert.Single(Validators().Single(v => v.ID == 1).AvailableResolutions);
        var bad = new LissRow { Code = "AB-1" };
        var missing = new LissRow { Code = null! };
        // The row whose Code is null is passed over and keeps its null. The other row loses its
        // dash.
        fix.Transform([missing, bad], [missing, bad], null!, null!);
        Assert.Equal("AB1", bad.Code);
        Assert.Null(missing.Code);
    }

    [Fact]
    public void LengthRuleNamesItsBoundsAndItsResolutionTruncatesOrPads()
    {
        var length = Validators().Single(v => v.ID == 2);
        Assert.Equal("Code must be between 2 and 4 characters long", length.InvalidMessage);
        var longRow = new LissRow { Code = "ABCDEF" };
        var shortRow = new LissRow { Code = "X" };
        // ABCDEF is too long, X is too short and ABC fits, so exactly two rows come back as
        // invalid.
        Assert.False(length.IsValidAll([longRow, shortRow, new LissRow { Code = "ABC" }], out var invalid));
        Assert.Equal(2, invalid.Length);

        var fix = Assert.Single(length.AvailableResolutions);
        // The invalid rows are passed as both arguments. ABCDEF is cut to its first four
        // characters and X becomes XX, after which both rows pass the same rule.
        fix.Transform(invalid, invalid, null!, null!);
        Assert.Equal("ABCD", longRow.Code);
        Assert.Equal("XX", shortRow.Code);
        Assert.True(length.IsValidAll([longRow, shortRow], out _));
    }

    [Fact]
    public void UniqueRuleReturnsEveryMemberOfADuplicateGroup()
    {
        var unique = Validators().Single(v => v.ID == 3);
        // Both rows named A come back, not only the later duplicate, while the B row is valid.
        Assert.False(unique.IsValidAll([new LissRow { Name = "A" }, new LissRow { Name = "B" }, new LissRow { Name = "A" }], out var invalid));
        Assert.Equal(2, invalid.Length);
        Assert.All(invalid, r => Assert.Equal("A", r.Name));
    }
}
