/*
 * Builds the initial schema in one migration, which EF Core applies with Up and reverts with Down.
 * Up sets five database file annotations and creates integer sequences in dbo. It then creates
 * five two-column form link tables in dbo and a group of messaging tables with their link tables,
 * seeds fixed reference rows, and adds lookup indexes. Down undoes these steps: it drops the
 * tables (link tables before the tables they reference), then the sequences, then the seeded rows
 * by key, and finally removes the annotations. The two methods share no state; they stay
 * consistent only because every name, schema and key in Down repeats one from Up.
 */
using System;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SelteRia.DBData.Primary;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TDSContext))]
    [Migration("20230703023821_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Down passes these same five values as old annotations. Change both lists together so
            // that reverting restores exactly what Up set. Each file goes under its own logical
            // name, as an operation holds one annotation per name.
            migrationBuilder.AlterDatabase()
                .Annotation("SqlServer:File:User Login Data Set", "User Login Data Set,User_Login_Data_Set.ndf,0,,14336,1024,10")
                .Annotation("SqlServer:File:Messaging", "Messaging,Messaging.ndf,0,,Messaging_log,Messaging_log.ldf,0,,")
                .Annotation("SqlServer:File:data", "data,telehealth_dev.mdf,0,,telehealth_dev_log,telehealth_dev_log.ldf,0,,Messaging")
                .Annotation("SqlServer:File:User_Login_Data_Set", "User_Login_Data_Set,User_Login_Data_Set.ndf,0,,telehealth_dev_log,telehealth_dev_log.ldf,0,,data")
                .Annotation("SqlServer:File:User_Login_Data_Set_log", "User_Login_Data_Set_log,User_Login_Data_Set_log.ldf,0,,Messaging_log,Messaging_log.ldf,0,,Messaging");

            // Without startValue or incrementBy, a sequence starts at 1 and steps by 1. With
            // incrementBy: 10 and the default start, successive NEXT VALUE FOR calls return 1, 11,
            // 21. None of the tables created in this migration draws its Id from these sequences,
            // so a value has to be requested by sequence name and schema.
            migrationBuilder.CreateSequence<int>(
                name: "ConditionSeq",
                schema: "dbo",
                incrementBy: 10);

            // Same settings as ConditionSeq, so the first three values are 1, 11 and 21; the two
            // sequences keep separate counters.
            migrationBuilder.CreateSequence<int>(
                name: "CountrySeq",
                schema: "dbo",
                incrementBy: 10);

            // startValue: 1000L with the default step of 1 yields 1000, 1001, 1002; RegionSeq
            // below uses the same settings. The start is passed as a long because CreateSequence
            // takes it that way even for an int sequence.
            migrationBuilder.CreateSequence<int>(
                name: "DepartmentSeq",
                schema: "dbo",
                startValue: 1000L);

            migrationBuilder.CreateSequence<int>(
                name: "DocumentSeq",
                schema: "dbo",
                incrementBy: 10);

            // EncounterSeq keeps both defaults (1, 2, 3) while EncounterSeq_New below steps by 10
            // (1, 11, 21). Drawing from one never advances the other.
            migrationBuilder.CreateSequence<int>(
                name: "EncounterSeq",
                schema: "dbo");

            migrationBuilder.CreateSequence<int>(
                name: "EncounterSeq_New",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "InstitutionStatusReasonSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "JobTimesheetSeq_New",
                schema: "dbo",
                incrementBy: 10);

            // Like EncounterSeq, NameSeq keeps both defaults and yields 1, 2, 3.
            migrationBuilder.CreateSequence<int>(
                name: "NameSeq",
                schema: "dbo");

            migrationBuilder.CreateSequence<int>(
                name: "PromoCodeSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "RatingNodeSeq",
                schema: "dbo",
                incrementBy: 10);

            // Same start and step as DepartmentSeq: 1000, 1001, 1002.
            migrationBuilder.CreateSequence<int>(
                name: "RegionSeq",
                schema: "dbo",
                startValue: 1000L);

            migrationBuilder.CreateSequence<int>(
                name: "SchoolRegionSeq_New",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SectionAreaClusterSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SectionAreaSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SectionGroupSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SectionPhaseSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SectionSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "SigninLogSeq",
                schema: "dbo",
                incrementBy: 10);

            migrationBuilder.CreateSequence<int>(
                name: "UserActionLogSeq",
                schema: "dbo",
                incrementBy: 10);

            // Each Institution_Form_* table holds only a FormId paired with one other id. None
            // declares a foreign key, so the database does not check that either id exists.
            // Deleting the rows those ids name leaves the pairs in place.
            migrationBuilder.CreateTable(
                name: "Institution_Form_Condition",
                schema: "dbo",
                columns: table => new
                {
                    FormId = table.Column<int>(type: "int", nullable: false),
                    ConditionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes each (FormId, ConditionId) pair unique. Inserting
                    // form 5 with condition 20 twice fails on the second insert, while form 5 with
                    // condition 30 is accepted. The four tables below repeat this shape with their
                    // own second column.
                    table.PrimaryKey("P_INSTITUTION_FORM_CON", x => new { x.FormId, x.ConditionId });
                });

            migrationBuilder.CreateTable(
                name: "Institution_Form_Document",
                schema: "dbo",
                columns: table => new
                {
                    FormId = table.Column<int>(type: "int", nullable: false),
                    DocumentId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("P_INSTITUTION_FORM_DOC", x => new { x.FormId, x.DocumentId });
                });

            migrationBuilder.CreateTable(
                name: "Institution_Form_Name",
                schema: "dbo",
                columns: table => new
                {
                    FormId = table.Column<int>(type: "int", nullable: false),
                    NameId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("P_INSTITUTION_FORM_NAM", x => new { x.FormId, x.NameId });
                });

            migrationBuilder.CreateTable(
                name: "Institution_Form_Signature",
                schema: "dbo",
                columns: table => new
                {
                    FormId = table.Column<int>(type: "int", nullable: false),
                    SignatureId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("P_INSTITUTION_FORM_SIG", x => new { x.FormId, x.SignatureId });
                });

            migrationBuilder.CreateTable(
                name: "Institution_Form_Student",
                schema: "dbo",
                columns: table => new
                {
                    FormId = table.Column<int>(type: "int", nullable: false),
                    StudentEncounterId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // Constraint names are given literally and must be unique within the schema. A
                    // later migration that alters or drops this key has to use exactly this name.
                    table.PrimaryKey("P_INSTITUTION_FORM_USER", x => new { x.FormId, x.StudentEncounterId });
                });

            // The Messaging_* tables pass no schema, so they go to the default schema rather than
            // the explicit dbo used above; Down drops them without a schema too, and the two must
            // stay in step. They are marked memory-optimized through the SqlServer:Memoptimized
            // annotation. Id has no identity or default, so every insert must supply it. CreatedBy
            // is nullable but defaults to 1: an insert that omits it stores 1, while an explicit
            // NULL is kept.
            migrationBuilder.CreateTable(
                name: "Messaging_Attachment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    FileName = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    StorageName = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    CreatedBy = table.Column<int>(type: "int", nullable: true, defaultValue: 1)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__Messagin__3214EC076EF8FANK_Messaging_Attachment", x => x.Id);
                })
                .Annotation("SqlServer:Memoptimized", true);

            // SchoolId is required and defaults to 1, so an insert that omits it still succeeds
            // with 1; StatusId is nullable with the same default. The datetime2(3) columns keep
            // milliseconds, so 10:15:30.1234 is stored as 10:15:30.123. Text columns are varchar
            // (unicode: false), so characters outside the column's code page are not kept as
            // entered.
            migrationBuilder.CreateTable(
                name: "Messaging_Message",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<string>(type: "varchar(30)", unicode: false, maxLength: 30, nullable: true),
                    SchoolId = table.Column<int>(type: "int", nullable: false, defaultValue: 1),
                    Name = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    Description = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    CreatedBy = table.Column<int>(type: "int", nullable: true),
                    CreatedDate = table.Column<DateTime>(type: "datetime2(3)", nullable: true),
                    UpdatedBy = table.Column<int>(type: "int", nullable: true),
                    UpdatedDate = table.Column<DateTime>(type: "datetime2(3)", nullable: true),
                    StatusId = table.Column<int>(type: "int", nullable: true, defaultValue: 1)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__Messagin__3214EC076A2A3061", x => x.Id);
                })
                .Annotation("SqlServer:Memoptimized", true);

            // A notification holds only an id and an optional window. Nothing here requires
            // StartDate to precede EndDate or either to be set.
            migrationBuilder.CreateTable(
                name: "Messaging_Notification",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2(3)", nullable: true),
                    EndDate = table.Column<DateTime>(type: "datetime2(3)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK__Messagin__3214EC07A95F1AC4", x => x.Id);
                })
                .Annotation("SqlServer:Memoptimized", true);

            // The link tables are created after Messaging_Attachment, Messaging_Message and
            // Messaging_Notification because their foreign keys need the referenced tables to
            // exist first.
            migrationBuilder.CreateTable(
                name: "Messaging_Message_Attachment",
                columns: table => new
                {
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    AttachmentId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // One row per (MessageId, AttachmentId). A message can carry many attachments
                    // and an attachment can be linked to many messages, but the same pair cannot
                    // appear twice.
                    table.PrimaryKey("PK__Messagin__3C3ECAD75986AB75", x => new { x.MessageId, x.AttachmentId });
                    // No onDelete is given, so this key takes no action. Deleting an attachment
                    // that is still linked to any message fails until its link rows are removed.
                    table.ForeignKey(
                        name: "FK_Messaging_Message_Attachment_Messaging_Attachment",
                        column: x => x.AttachmentId,
                        principalTable: "Messaging_Attachment",
                        principalColumn: "Id");
                    // Cascade means deleting a message also deletes its rows here, but not the
                    // Messaging_Attachment rows they point to.
                    table.ForeignKey(
                        name: "FK_Messaging_Message_Attachment_Messaging_Message",
                        column: x => x.MessageId,
                        principalTable: "Messaging_Message",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Type is required here because it is part of the key, while the Type column on
            // Messaging_Message is a nullable varchar(30).
            migrationBuilder.CreateTable(
                name: "Messaging_Message_Distribution",
                columns: table => new
                {
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    Type = table.Column<string>(type: "varchar(45)", unicode: false, maxLength: 45, nullable: false),
                    ReadDate = table.Column<DateTime>(type: "datetime2(3)", nullable: true)
                },
                constraints: table =>
                {
                    // The key is (MessageId, Type) and leaves out UserId, so each message has at
                    // most one row per Type value. A second row for message 7 with a Type already
                    // used is rejected even if its UserId differs. UserId may be null.
                    table.PrimaryKey("PK_Messaging_Message_Distribution", x => new { x.MessageId, x.Type });
                    // Deleting a message removes its distribution rows with it.
                    table.ForeignKey(
                        name: "FK_Messaging_Message_Distribution_Messaging_Message",
                        column: x => x.MessageId,
                        principalTable: "Messaging_Message",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Messaging_Notification_Message",
                columns: table => new
                {
                    MessageId = table.Column<int>(type: "int", nullable: false),
                    NotificationId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key leads with NotificationId, so it serves lookups by notification. The
                    // IX_Messaging_Notification_Message index created at the end covers lookups by
                    // MessageId alone.
                    table.PrimaryKey("PK__Messagin__FC48EEDBEE5B6B25", x => new { x.NotificationId, x.MessageId });
                    // Both foreign keys here take no action. A message or notification that still
                    // has a row here cannot be deleted. For a message, that refusal covers the
                    // whole delete, including the cascades to its attachment and distribution
                    // rows.
                    table.ForeignKey(
                        name: "FK_Notification_Message_Messsage",
                        column: x => x.MessageId,
                        principalTable: "Messaging_Message",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Notification_Message_Notification",
                        column: x => x.NotificationId,
                        principalTable: "Messaging_Notification",
                        principalColumn: "Id");
                });

            // Seed rows carry explicit Id values. Down removes each one by the same table and Id,
            // so an Id changed here must also be changed in its DeleteData call.
            migrationBuilder.InsertData(
                table: "Department",
                columns: new[] { "Id", "HeaderTheme", "IsActive", "Locale", "Name", "SchoolId" },
                values: new object[] { 1, 0, true, null, "default department", null });

            // Both timestamps are fixed literals rather than the current clock, so every database
            // this migration runs on gets identical CreatedDate and UpdatedDate values for this
            // row. They differ by 60 ticks, which is 6 microseconds.
            migrationBuilder.InsertData(
                table: "Institution",
                columns: new[] { "Id", "AllowEpice", "AllowPortal", "CompanyName", "CreatedBy", "CreatedDate", "Description", "ExternalId", "Name", "StatusId", "StatusReasonId", "UpdatedBy", "UpdatedDate" },
                values: new object[] { 1, false, false, null, 1, new DateTime(2023, 7, 2, 11, 16, 53, 952, DateTimeKind.Local).AddTicks(3900), null, null, "default institution", 1, null, 1, new DateTime(2023, 7, 2, 11, 16, 53, 952, DateTimeKind.Local).AddTicks(3960) });

            // Four status rows with Ids 1 to 4; only Id 1 has Active set to true.
            migrationBuilder.InsertData(
                table: "InstitutionStatus",
                columns: new[] { "Id", "Active", "Name" },
                values: new object[,]
                {
                    { 1, true, "Active" },
                    { 2, false, "Inactive" },
                    { 3, false, "Suspended" },
                    { 4, false, "Closed" }
                });

            // Uid is a fixed Guid literal, so this location carries the same Uid in every
            // database. Only Id, Address1, IsActive, Locale, Name and Uid are set; every other
            // column, including IsDefault and HasParking, is null.
            migrationBuilder.InsertData(
                table: "Location",
                columns: new[] { "Id", "Address1", "Address2", "Address3", "AreaCode1", "AreaCode2", "Building1", "Building2", "CityCode1", "CityCode2", "DistrictCode1", "DistrictCode2", "HasParking", "IsActive", "IsDefault", "Locale", "MapsUrl", "Name", "Room1", "Room2", "SchoolId", "StateCode1", "StateCode2", "Uid" },
                values: new object[] { 1, "Default Location", null, null, null, null, null, null, null, null, null, null, null, true, null, "eng", null, "Default", null, null, null, null, null, Guid.Parse("f55c4735-a4fe-4392-b675-69a75d31fba7") });

            migrationBuilder.InsertData(
                table: "Section",
                columns: new[] { "Id", "IsActive", "Locale", "Name" },
                values: new object[] { 1, true, "eng", "Default Section" });

            // The Ids are not contiguous (1, 8, 9 and 12), and they are the same four Ids seeded
            // into UserType below.
            migrationBuilder.InsertData(
                table: "SectionGroup",
                columns: new[] { "Id", "IsActive", "Locale", "Name" },
                values: new object[,]
                {
                    { 1, true, "eng", "Default Group" },
                    { 8, true, "eng", "Contingent Worker" },
                    { 9, true, "eng", "Tester" },
                    { 12, true, "eng", "Assigned Volunteers" }
                });

            // Flags differ per row. Id 8 sets IsFaculty, IsStaff and IsVolunteer, Id 12 sets only
            // IsVolunteer, and Id 9 sets none. Id 1 is the only row with IsDefault true, and no
            // row sets IsStudent.
            migrationBuilder.InsertData(
                table: "UserType",
                columns: new[] { "Id", "Description", "IsDefault", "IsFaculty", "IsStaff", "IsStudent", "IsVolunteer", "Name" },
                values: new object[,]
                {
                    { 1, null, true, false, false, false, false, "Default" },
                    { 8, "Contingent Worker", false, true, true, false, true, "Contingent" },
                    { 9, null, false, false, false, false, false, "Software QA Tester" },
                    { 12, null, false, false, false, false, true, "Volunteer" }
                });

            // All four indexes are non-unique. They speed lookups on CreatedBy, UserId and
            // MessageId without limiting duplicate values.
            migrationBuilder.CreateIndex(
                name: "IX_Messaging_Attachment",
                table: "Messaging_Attachment",
                column: "CreatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_Messaging_Message",
                table: "Messaging_Message",
                column: "CreatedBy");

            // The distribution key starts with MessageId, so without this index, finding the rows
            // for one UserId would have to scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_Messaging_Message_Distribution",
                table: "Messaging_Message_Distribution",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Messaging_Notification_Message",
                table: "Messaging_Notification_Message",
                column: "MessageId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops tables first, then sequences, then seed rows. Among the tables, order
            // matters only for the messaging group. Dropping a table also drops its indexes and
            // keys, so the CreateIndex calls in Up need no matching drops.
            migrationBuilder.DropTable(
                name: "Institution_Form_Condition",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Institution_Form_Document",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Institution_Form_Name",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Institution_Form_Signature",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Institution_Form_Student",
                schema: "dbo");

            // The three messaging link tables are dropped first because their foreign keys
            // reference Messaging_Attachment, Messaging_Message and Messaging_Notification. SQL
            // Server refuses to drop a table that such a key still references.
            migrationBuilder.DropTable(
                name: "Messaging_Message_Attachment");

            migrationBuilder.DropTable(
                name: "Messaging_Message_Distribution");

            migrationBuilder.DropTable(
                name: "Messaging_Notification_Message");

            // The referenced messaging tables are dropped only after every link table above is
            // gone.
            migrationBuilder.DropTable(
                name: "Messaging_Attachment");

            migrationBuilder.DropTable(
                name: "Messaging_Message");

            migrationBuilder.DropTable(
                name: "Messaging_Notification");

            // Each drop must use the same name and dbo schema given in CreateSequence. Because the
            // counter is dropped with the sequence, applying Up again restarts it at its start
            // value, for example DepartmentSeq at 1000.
            migrationBuilder.DropSequence(
                name: "ConditionSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "CountrySeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "DepartmentSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "DocumentSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "EncounterSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "EncounterSeq_New",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "InstitutionStatusReasonSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "JobTimesheetSeq_New",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "NameSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "PromoCodeSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "RatingNodeSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "RegionSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SchoolRegionSeq_New",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SectionAreaClusterSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SectionAreaSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SectionGroupSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SectionPhaseSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SectionSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "SigninLogSeq",
                schema: "dbo");

            migrationBuilder.DropSequence(
                name: "UserActionLogSeq",
                schema: "dbo");

            // Each seeded row is deleted by table and Id, in an order that differs from Up's
            // inserts: UserType 8, 9 and 12 here, UserType 1 further down.
            migrationBuilder.DeleteData(
                table: "UserType",
                keyColumn: "Id",
                keyValue: 8);

            migrationBuilder.DeleteData(
                table: "UserType",
                keyColumn: "Id",
                keyValue: 9);

            migrationBuilder.DeleteData(
                table: "UserType",
                keyColumn: "Id",
                keyValue: 12);

            // All four InstitutionStatus rows go, matching the four inserted in Up.
            migrationBuilder.DeleteData(
                table: "InstitutionStatus",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "InstitutionStatus",
                keyColumn: "Id",
                keyValue: 2);

            migrationBuilder.DeleteData(
                table: "InstitutionStatus",
                keyColumn: "Id",
                keyValue: 3);

            migrationBuilder.DeleteData(
                table: "InstitutionStatus",
                keyColumn: "Id",
                keyValue: 4);

            migrationBuilder.DeleteData(
                table: "Location",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "Section",
                keyColumn: "Id",
                keyValue: 1);

            // SectionGroup 1 is removed here; its other three seeded rows are deleted at the end.
            migrationBuilder.DeleteData(
                table: "SectionGroup",
                keyColumn: "Id",
                keyValue: 1);

            // This removes the last of the four UserType rows seeded in Up.
            migrationBuilder.DeleteData(
                table: "UserType",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "Department",
                keyColumn: "Id",
                keyValue: 1);

            migrationBuilder.DeleteData(
                table: "Institution",
                keyColumn: "Id",
                keyValue: 1);

            // Together with SectionGroup 1 above, these three calls remove all four SectionGroup
            // rows seeded in Up.
            migrationBuilder.DeleteData(
                table: "SectionGroup",
                keyColumn: "Id",
                keyValue: 8);

            migrationBuilder.DeleteData(
                table: "SectionGroup",
                keyColumn: "Id",
                keyValue: 9);

            migrationBuilder.DeleteData(
                table: "SectionGroup",
                keyColumn: "Id",
                keyValue: 12);

            // Only OldAnnotation values are passed and no new ones, so this step takes the five
            // file annotations off rather than setting different ones.
            migrationBuilder.AlterDatabase()
                .OldAnnotation("SqlServer:File:User Login Data Set", "User Login Data Set,User_Login_Data_Set.ndf,0,,14336,1024,10")
                .OldAnnotation("SqlServer:File:Messaging", "Messaging,Messaging.ndf,0,,Messaging_log,Messaging_log.ldf,0,,")
                .OldAnnotation("SqlServer:File:data", "data,telehealth_dev.mdf,0,,telehealth_dev_log,telehealth_dev_log.ldf,0,,Messaging")
                .OldAnnotation("SqlServer:File:User_Login_Data_Set", "User_Login_Data_Set,User_Login_Data_Set.ndf,0,,telehealth_dev_log,telehealth_dev_log.ldf,0,,data")
                .OldAnnotation("SqlServer:File:User_Login_Data_Set_log", "User_Login_Data_Set_log,User_Login_Data_Set_log.ldf,0,,Messaging_log,Messaging_log.ldf,0,,Messaging");
        }
    }
}
