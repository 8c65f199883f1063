namespace BrataZo.Services {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum DataType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"Address")]
        Address = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Class")]
        Class = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ClassEvent")]
        ClassEvent = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ClassEventTeacher")]
        ClassEventTeacher = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ClassStudent")]
        ClassStudent = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ClientSystem")]
        ClientSystem = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CompletedSubject")]
        CompletedSubject = 6,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Constraint")]
        Constraint = 7,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Contact")]
        Contact = 8,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Day")]
        Day = 9,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmailAddress")]
        EmailAddress = 10,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Faculty")]
        Faculty = 11,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Folder")]
        Folder = 12,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Number")]
        Number = 13,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Period")]
        Period = 14,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Person")]
        Person = 15,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Preference")]
        Preference = 16,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PreferenceGroup")]
        PreferenceGroup = 17,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PreferenceReceipt")]
        PreferenceReceipt = 18,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Prerequisite")]
        Prerequisite = 19,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PrerequisiteLogic")]
        PrerequisiteLogic = 20,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Restriction")]
        Restriction = 21,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Room")]
        Room = 22,
        
        [System.Runtime.Serialization.EnumMember(Value = @"School")]
        School = 23,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOF")]
        SOF = 24,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Student")]
        Student = 25,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentGroup")]
        StudentGroup = 26,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentSet")]
        StudentSet = 27,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Subject")]
        Subject = 28,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TDF")]
        TDF = 29,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Teacher")]
        Teacher = 30,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Timetable")]
        Timetable = 31,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Line")]
        Line = 32,
        
        [System.Runtime.Serialization.EnumMember(Value = @"User")]
        User = 33,
        
        [System.Runtime.Serialization.EnumMember(Value = @"UserGroup")]
        UserGroup = 34,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Calendar")]
        Calendar = 35,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivity")]
        CalendarActivity = 36,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityTeacher")]
        CalendarActivityTeacher = 37,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityStudent")]
        CalendarActivityStudent = 38,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TeacherAbsence")]
        TeacherAbsence = 39,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LessonCancellation")]
        LessonCancellation = 40,
        
        [System.Runtime.Serialization.EnumMember(Value = @"None_1")]
        None_1 = 41,
        
        [System.Runtime.Serialization.EnumMember(Value = @"AttendanceChange")]
        AttendanceChange = 42,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomAvailabilityReason")]
        RoomAvailabilityReason = 43,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CancellationReason")]
        CancellationReason = 44,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityTeacherRoomLink")]
        CalendarActivityTeacherRoomLink = 45,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DOF")]
        DOF = 46,
        
        [System.Runtime.Serialization.EnumMember(Value = @"None_2")]
        None_2 = 47,
        
        [System.Runtime.Serialization.EnumMember(Value = @"None_3")]
        None_3 = 48,
        
        [System.Runtime.Serialization.EnumMember(Value = @"None_4")]
        None_4 = 49,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Task")]
        Task = 50,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PublishAction")]
        PublishAction = 51,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Occurrence")]
        Occurrence = 52,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Execution")]
        Execution = 53,
        
        [System.Runtime.Serialization.EnumMember(Value = @"YearLevel")]
        YearLevel = 54,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RollClass")]
        RollClass = 55,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ClassGroup")]
        ClassGroup = 56,
        
        [System.Runtime.Serialization.EnumMember(Value = @"MRCG")]
        MRCG = 57,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmergencyTeacherYardDutyAvailability")]
        EmergencyTeacherYardDutyAvailability = 58,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityDay")]
        CalendarActivityDay = 59,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityTimeframe")]
        CalendarActivityTimeframe = 60,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityRollClass")]
        CalendarActivityRollClass = 61,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityRoom")]
        CalendarActivityRoom = 62,
        
        [System.Runtime.Serialization.EnumMember(Value = @"None_5")]
        None_5 = 63,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityAdditionalTeacher")]
        CalendarActivityAdditionalTeacher = 64,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ReminderMessage")]
        ReminderMessage = 65,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentAttendanceChange")]
        StudentAttendanceChange = 66,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmergencyTeacherAvailability")]
        EmergencyTeacherAvailability = 67,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarActivityAdditionalRoom")]
        CalendarActivityAdditionalRoom = 68,
        
        [System.Runtime.Serialization.EnumMember(Value = @"BulletinMessage")]
        BulletinMessage = 69,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LoadAdjustment")]
        LoadAdjustment = 70,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomAvailability")]
        RoomAvailability = 71,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomEdit")]
        RoomEdit = 72,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomReplacement")]
        RoomReplacement = 73,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TeacherDetails")]
        TeacherDetails = 74,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomExtension")]
        RoomExtension = 75,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PeriodReplacement")]
        PeriodReplacement = 76,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarDayEdit")]
        CalendarDayEdit = 77,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TeacherReplacement")]
        TeacherReplacement = 78,
        
        [System.Runtime.Serialization.EnumMember(Value = @"UnsupervisedClass")]
        UnsupervisedClass = 79,
        
        [System.Runtime.Serialization.EnumMember(Value = @"YardDutyCancellation")]
        YardDutyCancellation = 80,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TeacherAbsenceReason")]
        TeacherAbsenceReason = 81,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmergencyTeacher")]
        EmergencyTeacher = 82,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DOSetting")]
        DOSetting = 83,
        
        [System.Runtime.Serialization.EnumMember(Value = @"RoomArchive")]
        RoomArchive = 84,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PeriodArchive")]
        PeriodArchive = 85,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DayArchive")]
        DayArchive = 86,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TimetableArchive")]
        TimetableArchive = 87,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentsArchive")]
        StudentsArchive = 88,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmailServer")]
        EmailServer = 89,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SendFromAddress")]
        SendFromAddress = 90,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Email")]
        Email = 91,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmailRecipient")]
        EmailRecipient = 92,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Query")]
        Query = 93,
        
        [System.Runtime.Serialization.EnumMember(Value = @"AlertAction")]
        AlertAction = 94,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SAMLIdentityProvider")]
        SAMLIdentityProvider = 95,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ArchiveGroup")]
        ArchiveGroup = 96,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Lock")]
        Lock = 97,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CalendarPublished")]
        CalendarPublished = 98,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STFile")]
        STFile = 99,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STTeacher")]
        STTeacher = 100,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STSubject")]
        STSubject = 101,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STFaculty")]
        STFaculty = 102,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STClass")]
        STClass = 103,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STConstraint")]
        STConstraint = 104,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Site")]
        Site = 105,
        
        [System.Runtime.Serialization.EnumMember(Value = @"OrganisationUnit")]
        OrganisationUnit = 106,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ProductSubscription")]
        ProductSubscription = 107,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LissConsumption")]
        LissConsumption = 108,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTFile")]
        TTFile = 109,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTDay")]
        TTDay = 110,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTPeriod")]
        TTPeriod = 111,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTRoom")]
        TTRoom = 112,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTFaculty")]
        TTFaculty = 113,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTSubject")]
        TTSubject = 114,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTTeacher")]
        TTTeacher = 115,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTYearLevel")]
        TTYearLevel = 116,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTRollClass")]
        TTRollClass = 117,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTClass")]
        TTClass = 118,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTCourse")]
        TTCourse = 119,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTRollClassGroup")]
        TTRollClassGroup = 120,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTStudent")]
        TTStudent = 121,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTMultiRollClassGroup")]
        TTMultiRollClassGroup = 122,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTMeeting")]
        TTMeeting = 123,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOFile")]
        SOFile = 124,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOSubject")]
        SOSubject = 125,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOStudent")]
        SOStudent = 126,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPFile")]
        WPFile = 127,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPSubject")]
        WPSubject = 128,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPStudent")]
        WPStudent = 129,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPGroup")]
        WPGroup = 130,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPRule")]
        WPRule = 131,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPStream")]
        WPStream = 132,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTField")]
        TTField = 133,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTYardDutyArea")]
        TTYardDutyArea = 134,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTYardDutySession")]
        TTYardDutySession = 135,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STYearLevel")]
        STYearLevel = 136,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TTSetting")]
        TTSetting = 137,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LISSConsumptionConfig")]
        LISSConsumptionConfig = 138,
        
        [System.Runtime.Serialization.EnumMember(Value = @"MaintenanceMessage")]
        MaintenanceMessage = 139,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LISSResolutionRule")]
        LISSResolutionRule = 140,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmailAction")]
        EmailAction = 141,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ReportAction")]
        ReportAction = 142,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StatusAction")]
        StatusAction = 143,
        
        [System.Runtime.Serialization.EnumMember(Value = @"STTeacherClassAssociation")]
        STTeacherClassAssociation = 144,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPParentConfirmation")]
        WPParentConfirmation = 145,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPClass")]
        WPClass = 146,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPLine")]
        WPLine = 147,
        
        [System.Runtime.Serialization.EnumMember(Value = @"WPConstraint")]
        WPConstraint = 148,
        
        [System.Runtime.Serialization.EnumMember(Value = @"CMFile")]
        CMFile = 149,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Dashboard")]
        Dashboard = 150,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Campus")]
        Campus = 151,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TermDates")]
        TermDates = 152,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOLine")]
        SOLine = 153,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOOption")]
        SOOption = 154,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOConstraint")]
        SOConstraint = 155,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOSubgridConstraint")]
        SOSubgridConstraint = 156,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOView")]
        SOView = 157,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOLink")]
        SOLink = 158,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Undefined")]
        Undefined = 159,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum FileType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"TDF")]
        TDF = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"SOF")]
        SOF = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DOF")]
        DOF = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentOptions")]
        StudentOptions = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TimetableDevelopment")]
        TimetableDevelopment = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"PreferencesManager")]
        PreferencesManager = 5,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum FilterTypes {
        
        [System.Runtime.Serialization.EnumMember(Value = @"BeginsWith")]
        BeginsWith = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EndsWith")]
        EndsWith = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Contains")]
        Contains = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DoesntContain")]
        DoesntContain = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Equals")]
        Equals = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"DoesntEqual")]
        DoesntEqual = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"GreaterThan")]
        GreaterThan = 6,
        
        [System.Runtime.Serialization.EnumMember(Value = @"GreaterThanOrEqual")]
        GreaterThanOrEqual = 7,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LessThan")]
        LessThan = 8,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LessThanOrEqual")]
        LessThanOrEqual = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum NumberType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"Phone")]
        Phone = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Home")]
        Home = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Mobile")]
        Mobile = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Business")]
        Business = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Other")]
        Other = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum OperationType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"Equals")]
        Equals = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"NotEquals")]
        NotEquals = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"GreaterThan")]
        GreaterThan = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LessThan")]
        LessThan = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"GreaterThanEqual")]
        GreaterThanEqual = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"LessThanEqual")]
        LessThanEqual = 5,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum OrganisationUnitType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"School")]
        School = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Campus")]
        Campus = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"YearLevel")]
        YearLevel = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Faculty")]
        Faculty = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Department")]
        Department = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum QueryFieldType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"Integer")]
        Integer = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Float")]
        Float = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Date")]
        Date = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Varchar")]
        Varchar = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Boolean")]
        Boolean = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum QueuedExportSubType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"CSV")]
        CSV = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TD_CSV")]
        TD_CSV = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"XLSX")]
        XLSX = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"TD_Simon")]
        TD_Simon = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EWorkspace")]
        EWorkspace = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"V8")]
        V8 = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"V9")]
        V9 = 6,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Undefined")]
        Undefined = 7,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RecipientType {
        
        [System.Runtime.Serialization.EnumMember(Value = @"User")]
        User = 0,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Teacher")]
        Teacher = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"Student")]
        Student = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"EmergencyTeacher")]
        EmergencyTeacher = 3,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ArchiveStudent")]
        ArchiveStudent = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"StudentContact")]
        StudentContact = 5,
        
        [System.Runtime.Serialization.EnumMember(Value = @"ArchiveTeacher")]
        ArchiveTeacher = 6,
    }
}
