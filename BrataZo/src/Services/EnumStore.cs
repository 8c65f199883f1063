namespace BrataZo.Services
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum ResponseType
    {
        [System.Runtime.Serialization.EnumMember(Value = "Success")]
        Success = 0,

        [System.Runtime.Serialization.EnumMember(Value = "IncorrectUsernamePassword")]
        IncorrectUsernamePassword = 1,

        [System.Runtime.Serialization.EnumMember(Value = "AccountDeactivated")]
        AccountDeactivated = 2,

        [System.Runtime.Serialization.EnumMember(Value = "NoSystemAccess")]
        NoSystemAccess = 3,

        [System.Runtime.Serialization.EnumMember(Value = "Unset")]
        Unset = 4,

        [System.Runtime.Serialization.EnumMember(Value = "Timeout")]
        Timeout = 5,

        [System.Runtime.Serialization.EnumMember(Value = "Locked")]
        Locked = 6,

        [System.Runtime.Serialization.EnumMember(Value = "TwoFactorRequired")]
        TwoFactorRequired = 7,

        [System.Runtime.Serialization.EnumMember(Value = "TwoFactorIncorrect")]
        TwoFactorIncorrect = 8,

        [System.Runtime.Serialization.EnumMember(Value = "NoValidSubscription")]
        NoValidSubscription = 9,

        [System.Runtime.Serialization.EnumMember(Value = "ResetPassword")]
        ResetPassword = 10,

        [System.Runtime.Serialization.EnumMember(Value = "AddSecondFactor")]
        AddSecondFactor = 11,

        [System.Runtime.Serialization.EnumMember(Value = "DatabaseMigration")]
        DatabaseMigration = 12,

    }

    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum SO_ConstraintType
    {
        [System.Runtime.Serialization.EnumMember(Value = "Resource")]
        Resource = 0,

        [System.Runtime.Serialization.EnumMember(Value = "Join")]
        Join = 1,

        [System.Runtime.Serialization.EnumMember(Value = "Exclusive_Join")]
        Exclusive_Join = 2,

        [System.Runtime.Serialization.EnumMember(Value = "Corresponding_Lines")]
        Corresponding_Lines = 3,

        [System.Runtime.Serialization.EnumMember(Value = "More_Than")]
        More_Than = 4,

        [System.Runtime.Serialization.EnumMember(Value = "Less_Than")]
        Less_Than = 5,

        [System.Runtime.Serialization.EnumMember(Value = "Equal_To")]
        Equal_To = 6,

        [System.Runtime.Serialization.EnumMember(Value = "Nominated")]
        Nominated = 7,

        [System.Runtime.Serialization.EnumMember(Value = "Not_Nominated")]
        Not_Nominated = 8,

    }

    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum SystemFileType
    {
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = "TimetableFile")]
        TimetableFile = 1,

        [System.Runtime.Serialization.EnumMember(Value = "StudentOptionsFile")]
        StudentOptionsFile = 2,

        [System.Runtime.Serialization.EnumMember(Value = "Folder")]
        Folder = 3,

        [System.Runtime.Serialization.EnumMember(Value = "DailyOrganiserFile")]
        DailyOrganiserFile = 4,

        [System.Runtime.Serialization.EnumMember(Value = "ArchiveFolder")]
        ArchiveFolder = 5,

        [System.Runtime.Serialization.EnumMember(Value = "ArchiveFile")]
        ArchiveFile = 6,

    }

    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum TT_SettingType
    {
        [System.Runtime.Serialization.EnumMember(Value = "OptimiseSpreadHalves")]
        OptimiseSpreadHalves = 0,

        [System.Runtime.Serialization.EnumMember(Value = "OptimiseSpreadDays")]
        OptimiseSpreadDays = 1,

        [System.Runtime.Serialization.EnumMember(Value = "TwoPeriodGroupsNoConsecDays")]
        TwoPeriodGroupsNoConsecDays = 2,

        [System.Runtime.Serialization.EnumMember(Value = "ThreePeriodGroupsNoConsecDays")]
        ThreePeriodGroupsNoConsecDays = 3,

        [System.Runtime.Serialization.EnumMember(Value = "MinDailyFreePeriods")]
        MinDailyFreePeriods = 4,

        [System.Runtime.Serialization.EnumMember(Value = "MaxDailyConsecPeriods")]
        MaxDailyConsecPeriods = 5,

        [System.Runtime.Serialization.EnumMember(Value = "Year")]
        Year = 6,

        [System.Runtime.Serialization.EnumMember(Value = "DefaultTeacherLoad")]
        DefaultTeacherLoad = 7,

        [System.Runtime.Serialization.EnumMember(Value = "PeriodLoad")]
        PeriodLoad = 8,

        [System.Runtime.Serialization.EnumMember(Value = "DefaultCodeScheme")]
        DefaultCodeScheme = 9,

        [System.Runtime.Serialization.EnumMember(Value = "NoOfSites")]
        NoOfSites = 10,

    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Type
    {

        [System.Runtime.Serialization.EnumMember(Value = "CSV")]
        CSV = 0,

        [System.Runtime.Serialization.EnumMember(Value = "XLS")]
        XLS = 1,

        [System.Runtime.Serialization.EnumMember(Value = "TXT")]
        TXT = 2,

        [System.Runtime.Serialization.EnumMember(Value = "Working")]
        Working = 3,

        [System.Runtime.Serialization.EnumMember(Value = "Published")]
        Published = 4,

        [System.Runtime.Serialization.EnumMember(Value = "Simon")]
        Simon = 5,

        [System.Runtime.Serialization.EnumMember(Value = "EWorkspace")]
        EWorkspace = 6,

        [System.Runtime.Serialization.EnumMember(Value = "JSON")]
        JSON = 7,

    }
}
