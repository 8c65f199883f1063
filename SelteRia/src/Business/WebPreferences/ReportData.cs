/*
 * Builds the data objects that report templates render for one preference file. Each public method
 * loads the file's students, subjects, groups, streams, rules or users through the data classes,
 * filters and orders them, and returns an anonymous object whose model member holds the rows and,
 * for some reports, column definitions. Most student reports order a student's Preference receipts
 * newest first and treat the newest as the primary one. Several compare an entry with the entry at
 * the same Order in the next older receipt to flag manager overrides. The tallies, wait-list and
 * preferences-by-subject reports walk students in a fixed order and decrement a per-subject or
 * per-group place counter; once it goes negative, later matches are wait listed.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model.WebPreferences;
using SelteRia.Model;
using SelteRia.Configuration;

namespace SelteRia.Business.WebPreferences
{
    ///<summary>
    ///WebPref report dataset business logic encapsulation
    ///</summary>
    public static class ReportData
    {
        /// <summary>
        /// Report kinds with explicit numeric values 1 to 16, so reordering or inserting members
        /// does not change the number an existing kind carries.
        /// </summary>
        public enum ReportTypes
        {
            PreferenceGroupsReport = 1,
            SubjectRulesReport = 2,
            CompletedSubjectsReport = 3,
            SubjectDescriptionsReport = 4,
            StudentAccessGuides = 5,
            StudentDetailsReport = 6,
            StudentStatusReport = 7,
            StudentandPreferencesReport = 8,
            AllReceiptsbyStudentReport = 9,
            TextEntryandPreferencesReport = 10,
            TextEntryListing = 11,
            SubmittedStudentReceipts = 12,
            TalliesReport = 13,
            WaitListedSubjectsReport = 14,
            StudentPreferencesbySubjectReport = 15,
            CompletedSubjectsandPreferencesReport = 16,
        }

        /// <summary>
        /// Formats a subject as "Code / Name" and tags it with a type number.
        /// PreferenceGroupsReportData always passes 1, while SubjectRulesReportData passes the
        /// rule's Type so the rows can be split into columns later. A null subject throws here,
        /// because its Code is read directly.
        /// </summary>
        private readonly static System.Func<WP_Subject, int, DisplaySub> Projection = (sub, type) =>
            new DisplaySub { Display = string.Format("{0} / {1}", sub.Code, sub.Name), Type = type };
        /// <summary>
        /// Row shape shared by Projection and the rule logic rows. Display is the text the template
        /// prints, and Type is the number the rows are grouped by.
        /// </summary>
        private class DisplaySub
        {
            // Properties, not fields: the report templates see only public properties.
            public string Display { get; set; }
            public int Type { get; set; }
        }

        /// <summary>
        /// Lists the file's groups in ascending Order, each with its name, its three limit values
        /// and the subjects its entries point to. Entries without a SubjectID, which other reports
        /// treat as free-text questions, are left out of the subject lists.
        /// </summary>
        public async static Task<object> PreferenceGroupsReportData(int fileId, int requestor)
        {
            var studentGroup = await FileData.GetWP_File(fileId, requestor);
            // A null filter loads every subject of the file, so any SubjectID on a group entry can
            // be looked up below.
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            var data = new
            {
                model = new
                {
                    data = groups.OrderBy(x => x.Order).Select(group =>
                        new
                        {
                            Name = group.Name ?? "",
                            group.MinPreferences,
                            group.PreferenceTotal,
                            group.ReserveTotal,
                            Subjects = group.Subjects
                                .Where(sub => sub.SubjectID.HasValue)
                                .Select(sub =>
                                {
                                    // Linear lookup per entry. Every entry's SubjectID must exist
                                    // in the subject list, because a missing one reaches
                                    // Projection as null and throws.
                                    var subject = subjects.FirstOrDefault(s => s.ID == sub.SubjectID);
                                    // The fixed type 1 is only there to satisfy DisplaySub; this
                                    // report does not split rows by type.
                                    return Projection(subject, 1);
                                })
                                .ToList()
                        }
                    ).ToList()
                }
            };

            // Shape read by the template: model.data is a list of groups, each holding a Subjects
            // list of Display/Type rows.
            return data;
        }

        /// <summary>
        /// Lists, for each subject that passes the filter, the subjects its rules point to, split
        /// into corequisites, restrictions and prerequisites, plus the names of the type 4 rules
        /// that list the subject as a child. Subjects that produce no rule rows at all are left
        /// out.
        /// </summary>
        public async static Task<object> SubjectRulesReportData(int fileId, int requestor, Filter filter = null)
        {
            var studentGroup = await FileData.GetWP_File(fileId, requestor);
            // The filter limits both the subjects reported and the pool searched for rule
            // children, so a child subject outside the filter gets no row.
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, filter);
            var rules = await RuleData.GetWP_Rule_List(fileId, true, requestor);

            var subjectData = new List<dynamic>();
            foreach (var subject in subjects)
            {
                // A rule belongs to this subject when any of its Parents carries the subject's ID,
                // whatever the rule's Type.
                var rulesForSub = rules.Where(rule => rule.Parents.Any(p => p.ItemID == subject.ID)).ToArray();
                var childrenData = new List<DisplaySub>();

                foreach (var rule in rulesForSub)
                {
                    // Children keep the order of the subject list, not the order of the rule's
                    // Children collection.
                    var childrenSubs = subjects
                        .Where(sub => rule.Children.Any(r => r.ItemID == sub.ID))
                        .ToArray();

                    // Each child row carries its rule's Type. This is what later places it in the
                    // corequisite, restriction or prerequisite list.
                    childrenData.AddRange(
                        childrenSubs
                            .Select(sub => Projection(sub, rule.Type))
                            .ToList()
                    );

                    // A logic row is added only after a rule with two or more matched children.
                    // For example, a rule with children A and B gives rows A, B and then the Logic
                    // text, while a rule with a single child gives that child alone.
                    if (childrenSubs.Length > 1)
                    {
                        // The logic row takes the rule's Type so it lands in the same list as the
                        // children it joins.
                        childrenData.Add(new DisplaySub { Display = rule.Logic, Type = rule.Type });
                    }
                }

                // Type 4 rules are matched the other way round, by the subject appearing among
                // their Children. Only their names are listed.
                var areaRules = rules.Where(rule => rule.Type == 4 && rule.Children.Any(c => c.ItemID == subject.ID)).ToArray();

                // The test counts rows of every type, including type 4 children, which match none
                // of the three lists below. Such a subject is still included, with empty lists.
                if (childrenData.Count > 0 || areaRules.Length > 0)
                {
                    // equals are the corequisites, excludes the restrictions and requires the
                    // prerequisites the template lists.
                    var subData = new
                    {
                        Code = subject.Code ?? "",
                        Name = subject.Name ?? "",
                        Corequisites = childrenData.Where(s => s.Type == 1).ToList(),
                        Restrictions = childrenData.Where(s => s.Type == 2).ToList(),
                        Prerequisites = childrenData.Where(s => s.Type == 3).ToList(),
                        SubjectAreas = areaRules.Select(r => new { Name = r.Name ?? "" }).ToList(),
                    };

                    subjectData.Add(subData);
                }
            }

            // Shape read by the template: model.data holds one row per subject that has at least
            // one rule row or area rule.
            return new
            {
                model = new
                {
                    data = subjectData,
                }
            };
        }
        /// <summary>
        /// Lists every student in Code order with the subjects of their first Completed receipt.
        /// Students with no such receipt are listed with an empty list.
        /// </summary>
        public async static Task<object> CompletedSubjectsReportData(int fileId, int requestor)
        {
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);
            // Students are sorted by Code before the loop, so the report rows follow that order.
            var students = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);

            var studentsData = new List<object>();
            foreach (var student in students)
            {
                // A student with no Completed receipt is listed without completed subjects.
                var prefs = student.Receipts.FirstOrDefault(r => r.Type == WP_Receipt.ReceiptTypes.Completed)?.Preferences ?? [];
                var subjectData = new List<object>();

                foreach (var pref in prefs)
                {
                    // Matches on the subject, whatever the subgrid; First throws if no subject
                    // matches.
                    var prefSub = subjects.First(s => s.ID == pref.SubjectID);

                    // Uses the same "Code / Name" text as Projection, but with a Display member
                    // only.
                    var completdSubData = new { Display = $"{prefSub.Code} / {prefSub.Name}" };
                    subjectData.Add(completdSubData);
                }

                // A null FirstName or LastName becomes an empty string in the interpolation. The
                // name then keeps its separating space, for example " Smith".
                var studentData = new {
                    Code = student.Code ?? "",
                    Display = $"{student.FirstName} {student.LastName}",
                    CompletedSubjects = subjectData,
                };
                studentsData.Add(studentData);
            }

            return new
            {
                model = new
                {
                    data = studentsData
                }
            };
        }
        /// <summary>
        /// Lists every subject of the file in Code order with its "Code / Name" text and
        /// description, using an empty string for a missing description.
        /// </summary>
        public async static Task<object> SubjectDescriptionsReportData(int fileId, int requestor)
        {
            var subjects = (await SubjectData.GetSubjectList(fileId, requestor, null)).OrderBy(s => s.Code);

            return new
            {
                model = new
                {
                    data = subjects.Select(sub => new { Display = $"{sub.Code} / {sub.Name}", Description = sub.Description ?? "" }).ToList()
                }
            };
        }
        /// <summary>
        /// Lists the filtered students in Code order with their code, full name and the four
        /// grouping fields. Each null text value becomes an empty string.
        /// </summary>
        public async static Task<object> StudentInstructionsReportData(int fileId, int requestor, Filter filter)
        {
            var students = (await StudentData.GetWP_Student_List(fileId, true, requestor, filter)).OrderBy(s => s.Code);

            return new
            {
                model = new
                {
                    data = students.Select(student => new { Code = student.Code ?? "", Display = $"{student.FirstName} {student.LastName}", House = student.House ?? "", YearLevel = student.YearLevel ?? "", HomeGroup = student.HomeGroup ?? "", RollClass = student.RollClass ?? ""}).ToList()
                }
            };
        }
        /// <summary>
        /// One row per student, built as an ExpandoObject because the ContactEmail0 to
        /// ContactEmail3 keys are produced in a loop. The template reads the row's keys as members.
        /// </summary>
        public async static Task<object> StudentDetailsReportData(int fileId, int requestor)
        {
            var students = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);

            var studentsData = new List<object>();
            foreach (var student in students)
            {
                var studentData = new ExpandoObject() as IDictionary<string, object>;

                studentData.Add("Code", student.Code);
                studentData.Add("FullName", $"{student.FirstName} {student.LastName}");
                studentData.Add("House", student.House ?? "");
                studentData.Add("YearLevel", student.YearLevel ?? "");
                studentData.Add("HomeGroup", student.HomeGroup ?? "");
                studentData.Add("RollClass", student.RollClass ?? "");
                studentData.Add("Status", student.Status);
                // ReceiptCount counts Preference receipts only. PreferenceCount is the number of
                // entries in the newest Preference receipt, which includes reserves and answers,
                // and it is 0 when there is no such receipt.
                studentData.Add("ReceiptCount", student.Receipts.Count(r => r.Type == WP_Receipt.ReceiptTypes.Preference));
                studentData.Add("PreferenceCount", student.Receipts.Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference).OrderByDescending(r => r.CreatedOn).FirstOrDefault()?.Preferences.Count ?? 0);
                // Exactly four contact columns are always added. For example, a student with two
                // contacts gets their addresses in ContactEmail0 and ContactEmail1 and empty
                // strings in ContactEmail2 and ContactEmail3, and any contacts past the fourth are
                // not shown.
                for (int i = 0; i < 4; i++)
                {
                    var email = "";
                    if (i < student.StudentContacts.Count)
                    {
                        email = student.StudentContacts[i].EmailAddress;
                    }
                    studentData.Add($"ContactEmail{i}", email);
                }

                studentsData.Add(studentData);
            }

            // Shape read by the template: model.data is the list of student rows.
            return new
            {
                model = new
                {
                    data = studentsData.ToList()
                }
            };
        }

        /// <summary>
        /// Sorts the filtered students into three lists by their newest Preference receipt:
        /// unconfirmed, preferenced, or unpreferenced when the student has no such receipt. It also
        /// reports whether the file-level setting requires confirmation.
        /// </summary>
        public async static Task<object> StudentStatusReportData(int fileId, int requestor, Filter filter = null)
        {
            var file = await FileData.GetWP_File(fileId, requestor);
            // The school's Timezone id is looked up on the system. FindSystemTimeZoneById throws
            // for an id the system does not know, which fails the whole report.
            var school = await SchoolData.GetSchool(file.SchoolID, requestor);
            var students = (await StudentData.GetWP_Student_List(fileId, true, requestor, filter)).OrderBy(s => s.Code);
            var studentGroup = await FileData.GetWP_File(fileId, requestor);
            var streams = await StreamData.GetWP_Stream_List(fileId, true, requestor);

            var unconfirmed = new List<object>();
            var preferenced = new List<object>();
            var unpreferenced = new List<object>();

            // Row for students with a receipt. CreatedOn is first brought to UTC, where
            // ToUniversalTime treats a value of unspecified kind as server-local time, and then
            // converted into the school's zone. The result is printed as day/month/year with a
            // 12-hour clock and AM/PM.
            var projection = (WP_Student student, WP_Receipt receipt) => new
            {
                Display = $"{student.FirstName} {student.LastName}",
                Code = $"{student.Code}",
                ReceiptDate =  TimeZoneInfo
                    .ConvertTimeFromUtc(receipt.CreatedOn.ToUniversalTime(), TimeZoneInfo.FindSystemTimeZoneById(school.Timezone)).ToString("dd/MM/yyyy hh:mm:ss tt"),
            };
            // Uses the SignatureRequiredMode of the receipt's stream, or the file's when no stream
            // matches or the receipt is null. The result is true only when every bit of mode is
            // set. For example, a stored mode of 3 with mode 2 gives 3 & 2 = 2, which is true,
            // while a stored mode of 1 gives 0, which is false.
            System.Func<WP_Receipt, int, bool> parentConfirmRequired = (WP_Receipt receipt, int mode) =>
            {
                var stream = streams.FirstOrDefault(s => s.ID == receipt?.StreamID);
                return ((stream?.SignatureRequiredMode ?? studentGroup.SignatureRequiredMode) & mode) == mode;
            };

            // Students are visited in Code order, so each of the three lists keeps that order.
            foreach (var student in students)
            {
                var receipt = student.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .FirstOrDefault();

                if (receipt != null)
                {
                    // A receipt counts as unconfirmed only when all four conditions hold. If any
                    // one fails, for example when an administrator has already confirmed it, the
                    // student is listed as preferenced.
                    if (parentConfirmRequired(receipt, 2) &&
                        receipt.PendingConfirmations &&
                        (student.ConfirmationRequired ?? false) &&
                        !receipt.AdminConfirmed)
                    {
                        unconfirmed.Add(projection(student, receipt));
                    }
                    else
                    {
                        preferenced.Add(projection(student, receipt));
                    }
                }
                else
                {
                    // Unpreferenced rows use a different shape from the projection rows, with
                    // FullName and grouping fields but no receipt date.
                    unpreferenced.Add(new { FullName = $"{student.FirstName} {student.LastName}", House = student.House ?? "", HomeGroup = student.HomeGroup ?? "", RollClass = student.RollClass ?? "" });
                }
            }

            // The parentConfirmRequired flag is evaluated with a null receipt, so it reflects only
            // the file-level SignatureRequiredMode.
            return new
            {
                model = new
                {
                    parentConfirmRequired = parentConfirmRequired(null, 2),
                    unconfirmed,
                    preferenced,
                    unpreferenced,
                }
            };
        }

        /// <summary>
        /// For each filtered student with at least one Preference receipt, lists the newest
        /// receipt's reserves and preferences, flagging preferences changed by a manager override
        /// since the previous receipt.
        /// </summary>
        public async static Task<object> StudentsAndPreferencesReportData(int fileId, int requestor, Filter filter)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor, filter)).OrderBy(s => s.Code);
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);

            var studentsData = new List<dynamic>();
            // This filter guarantees that receipts[0] exists for every student in the loop.
            foreach (var student in allStudents.Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference)))
            {
                var prefData = new List<dynamic>();
                var reserveData = new List<dynamic>();

                var receipts = student.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .ToArray();

                // Reserve rows show only the subject name. They keep the same member set as
                // preference rows, with a fixed false override flag and an empty EditedOn, so the
                // template can render both lists alike.
                foreach (var reserve in receipts[0].Preferences.Where(p => p.SubjectID.HasValue && p.Reserve))
                {
                    // A SubjectID that is missing from the subject list gives null here, and
                    // reading Name from it throws.
                    var sub = subjects.FirstOrDefault(s => s.ID == reserve.SubjectID);
                    reserveData.Add(
                        new
                        {
                            Subject = new
                            {
                                Display = sub.Name ?? "",
                            },
                            IsManagerOverride = false,
                            EditedOn = "",
                        }
                    );
                }

                foreach (var pref in receipts[0].Preferences.Where(p => p.SubjectID.HasValue && !p.Reserve))
                {
                    // The comparison entry is the one at the same Order in the next older receipt.
                    // It is null when there is only one receipt or no entry has that Order.
                    var prevSubjectId = receipts.Length > 1 ? receipts[1].Preferences.FirstOrDefault(p => p.Order == pref.Order)?.SubjectID : null;
                    var sub = subjects.FirstOrDefault(s => s.ID == pref.SubjectID);
                    // IsManagerOverride is true only when the newest receipt is a manager override
                    // and the older subject at that Order differs. For example, an older subject 5
                    // and a newer subject 7 at Order 0 give true, while the same subject or no
                    // older entry gives false. EditedOn uses the K specifier, which adds "Z" for
                    // UTC values and an offset for local ones.
                    prefData.Add(
                        new
                        {
                            Subject = new
                            {
                                Display = $"{sub.Code} /{sub.Name}",
                            },
                            IsManagerOverride = receipts[0].IsManagerOverride && prevSubjectId.HasValue ? prevSubjectId != sub.ID : false,
                            EditedOn = pref.EditedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                        }
                    );
                }

                // ReceiptDate is converted with ToLocalTime, which uses the server's zone, not the
                // school zone used by the status report. It is then printed with the current
                // culture's default format.
                var studentData = new
                {
                    Code = student.Code ?? string.Empty,
                    ReceiptDate = receipts[0].CreatedOn.ToLocalTime().ToString(),
                    Display = $"{student.FirstName} {student.LastName}",
                    ReceiptCount = student.Receipts.Count(r => r.Type == WP_Receipt.ReceiptTypes.Preference),
                    HomeGroup = student.HomeGroup ?? "",
                    PrimaryReceipt = new
                    {
                        DisplayPreferences = prefData.ToList(),
                        DisplayReserves = reserveData.ToList()
                    }
                };

                studentsData.Add(studentData);
            }

            return new
            {
                model = new
                {
                    data = studentsData
                }
            };
        }

        /// <summary>
        /// Works in two passes. The first collects the distinct editors of each student's earliest
        /// Preference receipt so all users can be fetched in one call. The second lists every
        /// Preference receipt of every student, newest first, with its preferences, reserves and
        /// author.
        /// </summary>
        public async static Task<object> AllReceiptsByStudentReportData(int fileId, int requestor)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);

            var students = new List<WP_Student>();
            var studentsData = new List<dynamic>();
            var editors = new List<int>();
            foreach (var student in allStudents)
            {
                // Copies the sorted sequence into a list so the second pass does not repeat the
                // deferred sort.
                students.Add(student);

                // get students earliest receipt for the editors
                var receipt = student.Receipts.Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference).OrderBy(r => r.CreatedOn).FirstOrDefault();
                if (receipt != null)
                {
                    // The Contains check keeps each editor ID once, so the user lookup receives no
                    // duplicates.
                    if (!editors.Contains(receipt.EditedBy))
                    {
                        editors.Add(receipt.EditedBy);
                    }
                }
            }

            // IDs are widened to long for the lookup. Only editors of earliest receipts are
            // fetched, so a later receipt edited by someone else finds no user unless that person
            // edited some student's earliest receipt.
            var users = await UserData.GetUserList(editors.Select(a => (long)a).ToArray(), requestor);

            foreach (var student in students)
            {
                var receipts = student.Receipts.Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference).OrderByDescending(r => r.CreatedOn).ToArray();

                var receiptsData = new List<dynamic>();
                // Index 0 is the newest receipt, so SubmissionNo counts down in age. For example,
                // with three receipts the newest gets 1 and the oldest gets 3.
                for (int i = 0; i < receipts.Length; i++)
                {
                    var receipt = receipts[i];
                    var prefData = new List<dynamic>();
                    var reserveData = new List<dynamic>();

                    // Each receipt is compared with receipts[i + 1], the next older one. The
                    // oldest receipt therefore never shows an override.
                    foreach (var pref in receipt.Preferences.Where(p => p.SubjectID.HasValue))
                    {
                        var prevSubjectId = receipts.Length > i + 1 ? receipts[i + 1].Preferences.FirstOrDefault(p => p.Order == pref.Order)?.SubjectID : null;
                        var sub = subjects.FirstOrDefault(s => s.ID == pref.SubjectID);

                        var result = new
                        {
                            Subject = new { Display = $"{sub.Code} /{sub.Name}" },
                            IsManagerOverride = receipt.IsManagerOverride && prevSubjectId.HasValue ? prevSubjectId != sub.ID : false,
                            EditedOn = pref.EditedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                        };

                        // Reserves here keep the full "Code /Name" display and the real override
                        // flag and EditedOn. They differ from preferences only by the list they go
                        // into.
                        if (pref.Reserve)
                        {
                            reserveData.Add(result);
                        }
                        else
                        {
                            prefData.Add(result);
                        }
                    }

                    // When no user matches, Author returns false and the template hides the author
                    // line for that receipt.
                    var user = users.FirstOrDefault(u => u.ID == receipt.EditedBy);

                    receiptsData.Add(
                        new
                        {
                            SubmissionNo = i + 1,
                            CreatedOn = receipt.CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                            DisplayPreferences = prefData.ToList(),
                            DisplayReserves = reserveData.ToList(),
                            Author = Author(user),
                        }
                    );
                }

                var studentData = new
                {
                    Code = student.Code ?? string.Empty,
                    FullName = $"{student.FirstName} {student.LastName}",
                    DisplayReceipts = receiptsData,
                };

                studentsData.Add(studentData);
            }

            return new
            {
                model = new
                {
                    data = studentsData
                }
            };
        }

        /// <summary>
        /// For each student with a Preference receipt, groups the newest receipt's entries by group
        /// into preferences, reserves and question answers, and includes the student's grouping
        /// fields and primary receipt details.
        /// </summary>
        public async static Task<object> TextEntryAndPreferencesReportData(int fileId, int requestor)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            var studentsData = new List<dynamic>();
            // Only students with a Preference receipt are kept, which makes receipts[0] below
            // valid.
            var students = allStudents.Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference)).ToArray();
            foreach (var student in students)
            {
                var receipts = student.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .ToArray();

                // Group IDs come from the receipt's own entries, in order of first appearance, so
                // groups the student has no entries in are not shown.
                var groupIds = receipts[0].Preferences.Select(p => p.GroupID).Distinct();
                var groupsData = new List<dynamic>();
                foreach (var groupId in groupIds)
                {
                    // Every group ID in the receipt must exist in the group list. A missing group
                    // is null here and throws at group.Subjects or group.Name.
                    var group = groups.FirstOrDefault(g => g.ID == groupId);

                    var prefsData = new List<dynamic>();
                    foreach (var pref in receipts[0].Preferences.Where(p => p.SubjectID.HasValue && p.GroupID == groupId && !p.Reserve))
                    {
                        // Same override rule as the other reports: the entry at the same Order in
                        // the next older receipt must hold a different subject while the newest
                        // receipt is a manager override.
                        var prevSubjectId = receipts.Length > 1 ? receipts[1].Preferences.FirstOrDefault(p => p.Order == pref.Order)?.SubjectID : null;
                        var sub = subjects.FirstOrDefault(s => s.ID == pref.SubjectID);

                        var prefData = new
                        {
                            Subject = new { Display = $"{sub.Code} /{sub.Name}" },
                            IsManagerOverride = receipts[0].IsManagerOverride && prevSubjectId.HasValue ? prevSubjectId != sub.ID : false,
                            EditedOn = pref.EditedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                        };
                        prefsData.Add(prefData);
                    }
                    var reservesData = new List<dynamic>();
                    // Reserve rows carry the subject name only, with a fixed false override flag
                    // and an empty EditedOn.
                    foreach (var reserve in receipts[0].Preferences.Where(p => p.SubjectID.HasValue && p.GroupID == groupId && p.Reserve))
                    {
                        var sub = subjects.FirstOrDefault(s => s.ID == reserve.SubjectID);
                        reservesData.Add(
                            new
                            {
                                Subject = new
                                {
                                    Display = sub.Name ?? "",
                                },
                                IsManagerOverride = false,
                                EditedOn = "",
                            }
                        );
                    }
                    var questionsData = new List<dynamic>();
                    // Answers are this group's preferences with no SubjectID.
                    foreach (var answer in receipts[0].Preferences.Where(p => !p.SubjectID.HasValue && p.GroupID == groupId))
                    {
                        // The question is the group entry the answer's stored link names.
                        var question = group.Subjects.FirstOrDefault(gs => gs.ID == answer.GroupSubjectID);
                        // A null response becomes an empty string. A question that is not YesNo
                        // keeps its free-text response.
                        var answerData = answer.Response ?? "";
                        // For a YesNo question the stored flag replaces the text, for example true
                        // gives "Yes". A GroupSubjectID that matches no entry of the group leaves
                        // question null, and reading YesNo from it throws.
                        if (question.YesNo) answerData = answer.YesNo ? "Yes" : "No";

                        var questionData = new
                        {
                            Question = question.Prompt ?? "",
                            Response = answerData,
                        };
                        questionsData.Add(questionData);
                    }
                    // A group appears even when all three of its lists are empty, which happens
                    // when its only entries lack SubjectIDs and matching questions.
                    var groupData = new
                    {
                        Group = new { Name = group.Name ?? "" },
                        DisplayPreferences = prefsData,
                        DisplayReserves = reservesData,
                        DisplayQuestions = questionsData,
                    };
                    groupsData.Add(groupData);
                }

                // The newest receipt is the primary one; its submission number is the count of
                // Preference receipts.
                var studentData = new
                {
                    Code = student.Code ?? "",
                    FullName = $"{student.FirstName} {student.LastName}",
                    House = student.House ?? "",
                    YearLevel = student.YearLevel ?? "",
                    HomeGroup = student.HomeGroup ?? "",
                    RollClass = student.RollClass ?? "",
                    PrimaryReceipt = new
                    {
                        SubmissionNo = receipts.Length,
                        CreatedOn = receipts[0].CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                    },
                    DisplayGroups = groupsData,
                };

                studentsData.Add(studentData);
            }

            return new
            {
                model = new
                {
                    data = studentsData
                }
            };
        }
        /// <summary>
        /// Builds a table with one column per question, meaning a group entry without a SubjectID,
        /// taken across all groups. Each student row carries their stream and their answers from
        /// the newest Preference receipt under keys that match the column field names.
        /// </summary>
        public async static Task<object> TextEntryListingReportData(int fileId, int requestor)
        {
            var students = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var streams = await StreamData.GetWP_Stream_List(fileId, true, requestor);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            var studentsData = new List<object>();
            var colsData = new List<object>();

            // Columns follow group order and then entry order. For example, three prompts give
            // columns Question1, Question2 and Question3, in that order.
            var groupSubjects = groups.SelectMany(g => g.Subjects).Where(gs => !gs.SubjectID.HasValue).ToArray();
            for (int i = 0; i < groupSubjects.Length; i++)
            {
                var groupSubject = groupSubjects[i];
                var colData = new { label = groupSubject.Prompt ?? "", fieldName = $"Question{(i + 1)}" };
                colsData.Add(colData);
            }

            foreach (var student in students)
            {
                var answers = new List<string>();
                WP_Stream stream = null;

                // Students with no Preference receipt get no stream and empty answers.
                if (student.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference))
                {
                    var receipt = student.Receipts
                         .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                         .OrderByDescending(r => r.CreatedOn)
                         .FirstOrDefault();

                    // The receipt's stream may not be found, in which case Stream is empty and
                    // hasStreams is false.
                    stream = streams.FirstOrDefault(s => s.ID == receipt.StreamID);

                    foreach (var groupSubject in groupSubjects)
                    {
                        // An answer is matched by GroupSubjectID alone. A question the student did
                        // not answer keeps the empty string.
                        var pref = receipt.Preferences.FirstOrDefault(p => p.GroupSubjectID == groupSubject.ID);

                        var answer = "";
                        if (pref != null)
                        {
                            answer = pref.Response ?? "";
                            // A YesNo question shows "Yes" or "No" from the stored flag instead of
                            // the response text.
                            if (groupSubject.YesNo) answer = pref.YesNo ? "Yes" : "No";
                        }
                        answers.Add(answer);
                    }
                }
                // Every row has a key for each column the template reads.
                while (answers.Count < groupSubjects.Length) answers.Add("");

                // ExpandoObject is used because the number of Question keys depends on the file's
                // questions.
                var studentData = new ExpandoObject() as IDictionary<string, object>;

                studentData.Add("LastName", student.LastName);
                studentData.Add("FirstName", student.FirstName);
                studentData.Add("Code", student.Code);
                studentData.Add("RollClass", student.RollClass ?? "");
                studentData.Add("House", student.House ?? "");
                studentData.Add("HomeGroup", student.HomeGroup ?? "");
                studentData.Add("YearLevel", student.YearLevel ?? "");
                // A missing gender is shown as "N" rather than left empty.
                studentData.Add("Gender", student.Gender ?? "N");

                studentData.Add("Stream", stream?.Name ?? "");
                studentData.Add("hasStreams", stream != null);

                // Key QuestionN holds the answer at index N-1, the same numbering used for the
                // column field names above.
                for (int i = 0; i < answers.Count; i++)
                {
                    studentData.Add($"Question{(i + 1)}", answers[i]);
                }

                studentsData.Add(studentData);
                stream = null;
            }

            return new
            {
                model = new
                {
                    data = studentsData,
                    cols = colsData
                }
            };
        }

        /// <summary>
        /// Prints a receipt for each filtered student with a Preference receipt. Each receipt
        /// carries the newest receipt's entries, its stream, author, key and date, together with
        /// the file's question set and receipt instructions.
        /// </summary>
        public async static Task<object> SubmittedStudentReceiptsReportData(int fileId, int requestor, Filter filter)
        {
            var studentGroup = await FileData.GetWP_File(fileId, requestor);
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor, filter)).OrderBy(s => s.Code);
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);
            var streams = await StreamData.GetWP_Stream_List(fileId, true, requestor);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            var students = new List<WP_Student>();
            var editors = new List<int>();
            var studentsData = new List<object>();
            var questionsData = new List<object>();
            foreach (var student in allStudents)
            {
                // get students earliest receipt for the editors
                var receipt = student.Receipts.Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference).OrderBy(r => r.CreatedOn).FirstOrDefault();
                if (receipt != null)
                {
                    // Only students with a Preference receipt are kept, which makes receipts[0] in
                    // the second pass valid.
                    students.Add(student);

                    if (!editors.Contains(receipt.EditedBy))
                    {
                        editors.Add(receipt.EditedBy);
                    }
                }
            }

            // The question set holds every group entry without a SubjectID, in group order.
            var groupSubjects = groups.SelectMany(g => g.Subjects).Where(gs => !gs.SubjectID.HasValue).ToArray();

            foreach (var groupSubject in groupSubjects)
            {
                // ID is matched against each answer's GroupSubjectID in the template.
                var questionData = new
                {
                    ID = groupSubject.ID,
                    Text = groupSubject.Prompt ?? ""
                };
                questionsData.Add(questionData);
            }

            // Editors come from earliest receipts, while the author shown below is looked up for
            // the newest receipt, so it may be absent and render as false.
            var users = await UserData.GetUserList(editors.Select(a => (long)a).ToArray(), requestor);

            foreach (var student in students)
            {
                var receipts = student.Receipts.Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference).OrderByDescending(r => r.CreatedOn).ToArray();
                var prefsData = new List<object>();
                // Every entry of the newest receipt is included, answers among them. ExpandoObject
                // lets SubjectID and Subject be added only when a subject is found, so answer rows
                // lack both keys.
                foreach (var pref in receipts[0].Preferences)
                {
                    var prevSubjectId = receipts.Length > 1 ? receipts[1].Preferences.FirstOrDefault(p => p.Order == pref.Order)?.SubjectID : null;
                    // The null check stops entries without a SubjectID from matching any subject,
                    // leaving sub null for answers.
                    var sub = subjects.FirstOrDefault(s => pref.SubjectID != null && s.ID == pref.SubjectID);

                    dynamic prefData = new ExpandoObject();

                    // A missing GroupSubjectID is written as 0, which the template's ID match
                    // against the question set will not pair with a question.
                    prefData.GroupSubjectID = pref.GroupSubjectID ?? 0;
                    prefData.Reserve = pref.Reserve;
                    prefData.Response = pref.Response ?? "";
                    prefData.YesNo = pref.YesNo;
                    // The null-conditional sub?.ID lets answer entries reach this comparison
                    // without throwing.
                    prefData.IsManagerOverride = receipts[0].IsManagerOverride && prevSubjectId.HasValue ? prevSubjectId != sub?.ID : false;
                    prefData.EditedOn = pref.EditedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK");

                    if (sub != null)
                    {
                        prefData.SubjectID = pref.SubjectID;
                        prefData.Subject = new
                        {
                            Name = sub.Name ?? "",
                            CapType = sub.CapType,
                            CapCount = sub.CapCount,
                            AppendCap = sub.AppendCap,
                            UnitValue = sub.UnitValue,
                            SubjectValue = sub.SubjectValue ?? ""
                        };
                    }

                    prefsData.Add(prefData);
                }

                var author = users.FirstOrDefault(u => u.ID == receipts[0].EditedBy);
                var stream = streams.FirstOrDefault(s => s.ID == receipts[0].StreamID);

                // SubmissionNo is the number of Preference receipts, so the newest receipt is
                // numbered last. For example, a student with three receipts shows 3.
                var studentData = new
                {
                    PreferredName = student.PreferredName ?? "",
                    FirstName = student.FirstName,
                    MiddleName = student.MiddleName ?? "",
                    LastName = student.LastName,
                    HomeGroup = student.HomeGroup ?? "",

                    PrimaryReceipt = new
                    {
                        Stream = new { Name = stream?.Name ?? "" },
                        Author = Author(author),
                        Key = receipts[0].Key.ToString(),
                        CreatedOn = receipts[0].CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                        SubmissionNo = receipts.Length,
                        Preferences = prefsData.ToList()
                    }
                };
                studentsData.Add(studentData);
            }

            // The actions member holds a single placeholder value so the template engine receives
            // it as an object. The model member carries the instructions, questions and student
            // rows.
            return new
            {
                actions = new
                {
                    note = "at least one member is required for Jurassic engine to recognise this as an object"
                },
                model = new
                {
                    studentGroup = new { ReceiptInstructions = studentGroup.ReceiptInstructions ?? "" },
                    questionSet = questionsData,
                    data = studentsData
                }
            };
        }

        /// <summary>
        /// For each subject in Name order, counts students whose newest Preference receipt names
        /// the subject, splitting them into preferences, reserves and wait-listed preferences, with
        /// a count per Order slot. It then pads every row to the largest slot seen and builds the
        /// matching P and R columns.
        /// </summary>
        public async static Task<object> TalliesReportData(int fileId, int requestor)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var subjects = (await SubjectData.GetSubjectList(fileId, requestor, null)).OrderBy(s => s.Name);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            // Students stay in Code order, so which students use up a capped subject's places
            // before it fills depends on their codes.
            var students = allStudents.Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference)).ToArray();

            var subjectsData = new List<dynamic>();
            // These hold the highest preference and reserve Order seen across all subjects, and
            // they decide how many slot columns every row gets.
            var maxPref = 0;
            var maxRes = 0;

            foreach (var subject in subjects)
            {
                var prefIndexs = new List<int>();
                var prefWaitIndexs = new List<int>();
                var resIndexs = new List<int>();

                var prefCount = 0;
                var resCount = 0;
                var waitingPrefCount = 0;

                // Once set, isWaiting stays true for the remaining students of this subject.
                var isWaiting = false;

                var subCapCount = 0;
                var groupCapCounts = new Dictionary<long, int>();

                // With GroupCap each group gets its own full CapCount, so a CapCount of 2 with
                // three groups allows two places per group. Otherwise one counter covers the whole
                // subject.
                if (subject.GroupCap)
                {
                    foreach (var group in groups)
                    {
                        groupCapCounts.Add(group.ID, subject.CapCount);
                    }
                }
                else
                {
                    subCapCount = subject.CapCount;
                }

                foreach (var student in students)
                {
                    var receipt = student.Receipts
                        .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                        .OrderByDescending(r => r.CreatedOn)
                        .First();

                    // List.Find returns the first match on the subject, whatever its subgrid, so
                    // each student counts at most once per subject.
                    var pref = receipt.Preferences.Find(p => p.SubjectID == subject.ID);

                    if (pref != null)
                    {
                        // Only subjects with CapType 1 consume places, and only while not yet
                        // waiting and only for receipts that are not manager overrides. Reserves
                        // reach this block too, so a reserve entry also uses a place.
                        if (subject.CapType == 1 && !isWaiting && !receipt.IsManagerOverride)
                        {
                            if (subject.GroupCap)
                            {
                                // The entry's GroupID must be one of the file's groups. An unknown
                                // ID throws KeyNotFoundException from the dictionary.
                                groupCapCounts[(long)pref.GroupID]--;

                                if (groupCapCounts[(long)pref.GroupID] < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                            else
                            {
                                // For example, with a CapCount of 2 the first student brings the
                                // counter to 1 and the second to 0. The third brings it to -1 and
                                // sets isWaiting, so from that student on, preferences count as
                                // wait listed.
                                subCapCount--;

                                if (subCapCount < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                        }

                        // Reserves are counted whether or not the subject is waiting, and they
                        // never go into the wait-listed row.
                        if (pref.Reserve)
                        {
                            resCount++;
                            TalliesIndexAdd(resIndexs, pref.Order);
                            maxRes = (pref.Order > maxRes) ? pref.Order : maxRes;
                        }
                        else
                        {
                            // Once the subject is waiting, later preferences, manager overrides
                            // included, go to the wait-listed counts.
                            if (!isWaiting)
                            {
                                prefCount++;
                                TalliesIndexAdd(prefIndexs, pref.Order);
                            }
                            else
                            {
                                waitingPrefCount++;
                                TalliesIndexAdd(prefWaitIndexs, pref.Order);
                            }
                            maxPref = (pref.Order > maxPref) ? pref.Order : maxPref;
                        }
                    }
                }

                // A subject gets a main row when its Status is true or anyone chose it as a
                // preference or reserve, so inactive subjects nobody chose are left out.
                if ((subject.Status == true || resCount > 0) || prefCount > 0)
                {
                    var subjectData = TalliesReportPrefEntry(subject, false, prefCount, resCount, prefIndexs, resIndexs);
                    subjectsData.Add(subjectData);
                }
                
                // The wait-listed row repeats the subject's reserve count and reserve slots next
                // to its own waiting preference counts.
                if (waitingPrefCount > 0)
                {
                    var subjectData = TalliesReportPrefEntry(subject, true, waitingPrefCount, resCount, prefWaitIndexs, resIndexs);
                    subjectsData.Add(subjectData);
                }
            }

            // Pads every row to the largest slots of all subjects, the columns the table gets.
            foreach (IDictionary<string, object> subjectData in subjectsData)
            {
                TalliesIndexPad(subjectData, "prefIndexes", maxPref);
                TalliesIndexPad(subjectData, "rsvrIndexes", maxRes);
            }

            var colData = new List<object>();
            // There are maxPref + 1 preference columns and maxRes + 1 reserve columns, and at
            // least one of each even with no entries. For example, a maxPref of 2 gives P1, P2 and
            // P3 reading prefIndexes0 to prefIndexes2.
            for (var i = 0; i <= maxPref; i++)
            {
                colData.Add(new { label = "P" + (i + 1), fieldName = "prefIndexes" + i });
            }
            for (var i = 0; i <= maxRes; i++)
            {
                colData.Add(new { label = "R" + (i + 1), fieldName = "rsvrIndexes" + i });
            }


            return new
            {
                model = new
                {
                    cols = colData,
                    data = subjectsData,
                }
            };
        }

        /// <summary>
        /// Builds one tally row as an ExpandoObject so slot keys can be added by number. A
        /// wait-listed row gets "-wl" and " - wait listed" suffixes and an isWaiting key, which
        /// main rows do not have at all.
        /// </summary>
        private static IDictionary<string, object> TalliesReportPrefEntry(WP_Subject subject, bool waitListed, int prefCount, int resCount, List<int> prefIndexs, List<int> resIndexs)
        {
            var name = subject.Name + (waitListed ? " - wait listed" : "");
            var code = subject.Code + (waitListed ? "-wl" : "");
            IDictionary<string, object> subjectData = new ExpandoObject();

            subjectData.Add("Name", name);
            subjectData.Add("Code", code);
            subjectData.Add("UnitValue", subject.UnitValue);
            subjectData.Add("SubjectValue", subject.SubjectValue ?? "");
            subjectData.Add("Gender", subject.Gender ?? "");
            subjectData.Add("Status", subject.Status);
            subjectData.Add("preferences", prefCount);
            subjectData.Add("reserves", resCount);

            if (waitListed)
            {
                subjectData.Add("isWaiting", true);
            }

            // Slots are added only up to the list's length; TalliesIndexPad fills the higher ones
            // later.
            for (var i = 0; i < prefIndexs.Count; i++)
            {
                subjectData.Add("prefIndexes" + i, prefIndexs[i]);
            }
            for (var i = 0; i < resIndexs.Count; i++)
            {
                subjectData.Add("rsvrIndexes" + i, resIndexs[i]);
            }

            return subjectData;
        }

        /// <summary>
        /// Adds a zero for each slot up to maxSize that the row lacks, so the row has a value in
        /// every column of that kind. Example: maxSize 3 turns a row with slots 0 and 1 into one
        /// with slots 0 to 3.
        /// </summary>
        private static void TalliesIndexPad(IDictionary<string, object> row, string fieldName, int maxSize)
        {
            for (var i = 0; i <= maxSize; i++)
            {
                row.TryAdd(fieldName + i, 0);
            }
        }

        /// <summary>
        /// Grows the list with zeros until index prefOrder exists, then adds one to that slot. For
        /// example, an empty list and Order 2 give [0, 0, 1], and a following Order 0 gives [1, 0,
        /// 1].
        /// </summary>
        private static void TalliesIndexAdd(List<int> indexs, int prefOrder)
        {
            while ((indexs.Count - 1) < prefOrder)
            {
                indexs.Add(0);
            }
            indexs[prefOrder]++;
        }

        /// <summary>
        /// The receipt author as the templates show it. An unknown author gives false, which hides
        /// the "Submitted By" line; null is not passed because the template engine cannot read it.
        /// </summary>
        private static object Author(Model.User user) =>
            user == null ? false : new { FirstName = user.FirstName ?? "", LastName = user.LastName ?? "", Username = user.Username ?? "" };

        /// <summary>
        /// A subject heading with its values and the students listed under it.
        /// </summary>
        private static object SubjectEntry(WP_Subject subject, string display, List<object> preferences) => new
        {
            Display = display,
            subject.UnitValue,
            SubjectValue = subject.SubjectValue ?? "",
            Gender = subject.Gender ?? "",
            subject.Status,
            preferences
        };

        /// <summary>
        /// Lists, for each subject with CapType 1 and a positive CapCount, the students whose
        /// preference arrives after the places run out, numbered in wait-list order.
        /// </summary>
        public async static Task<object> WaitListedSubjectsReportData(int fileId, int requestor)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var allSubjects = await SubjectData.GetSubjectList(fileId, requestor, null);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            // Students are ordered by the date of their newest Preference receipt, earliest first,
            // so earlier submitters take places first. The stable sort keeps Code order when two
            // dates are equal.
            var students = allStudents
                .Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference))
                .OrderBy(s => s.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .First()
                    .CreatedOn)
                .ToArray();
            // Subjects with no cap, or a CapCount of 0 or less, get no section at all.
            var subjects = allSubjects.Where(s => s.CapType == 1 && s.CapCount > 0).ToArray();

            var subjectsData = new List<object>();

            foreach (var subject in subjects)
            {
                var groupCapCounts = new Dictionary<long, int>();
                var subCapCount = subject.CapCount;
                var isWaiting = false;

                // With GroupCap every group starts with the full CapCount, as in the tallies
                // report.
                if (subject.GroupCap)
                {
                    foreach (var group in groups)
                    {
                        groupCapCounts.Add(group.ID, subject.CapCount);
                    }
                }

                var prefData = new List<object>();

                foreach (var student in students)
                {
                    var receipt = student.Receipts
                        .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                        .OrderByDescending(r => r.CreatedOn)
                        .First();

                    // Only non-reserve entries are matched here, so reserves do not use places in
                    // this report.
                    var pref = receipt.Preferences.Find(p =>
                    {
                        return !p.Reserve && p.SubjectID == subject.ID;
                    });

                    if (pref != null)
                    {
                        if (subject.CapType == 1 && !isWaiting && !receipt.IsManagerOverride)
                        {
                            if (subject.GroupCap)
                            {
                                // The entry's GroupID must be a known group, or the dictionary
                                // lookup throws.
                                groupCapCounts[(long)pref.GroupID]--;

                                if (groupCapCounts[(long)pref.GroupID] < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                            else
                            {
                                subCapCount--;

                                if (subCapCount < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                        }

                        // Only entries after the cap is exceeded are listed. For example, with a
                        // CapCount of 2 the third and later students appear, numbered 1, 2 and so
                        // on.
                        if (isWaiting)
                        {
                            prefData.Add(new
                            {
                                Order = prefData.Count + 1,
                                Student = student.Code ?? "",
                                PrefNo = "P" + (pref.Order + 1),
                                Date = receipt.CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK")
                            });
                        }
                    }

                }

                // Every capped subject gets a section, even when its wait list is empty.
                subjectsData.Add(SubjectEntry(subject, $"{subject.Code} / {subject.Name}", prefData));
            }

            // The date member records when the report data was built, in UTC.
            return new
            {
                model = new
                {
                    date = DateTime.UtcNow.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                    data = subjectsData
                }
            };
        }

        /// <summary>
        /// Lists every subject in Code order with the students whose newest Preference receipt
        /// names it. Students beyond the cap go into a separate wait-list entry for that subject.
        /// </summary>
        public async static Task<object> StudentPreferencesbySubjectReportData(int fileId, int requestor)
        {
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor)).OrderBy(s => s.Code);
            var subjects = (await SubjectData.GetSubjectList(fileId, requestor, null)).OrderBy(s => s.Code);
            var groups = await GroupData.GetWP_Group_List(fileId, true, requestor);

            // Students are ordered by the date of their newest receipt, earliest first, so the cap
            // is filled in submission order.
            var students = allStudents
                .Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference))
                .OrderBy(s => s.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .First()
                    .CreatedOn)
                .ToArray();

            var subjectsData = new List<object>();
            foreach (var subject in subjects)
            {
                var groupCapCounts = new Dictionary<long, int>();
                var subCapCount = subject.CapCount;
                var isWaiting = false;

                if (subject.GroupCap)
                {
                    foreach (var group in groups)
                    {
                        groupCapCounts.Add(group.ID, subject.CapCount);
                    }
                }

                var prefData = new List<object>();
                var waitingPrefData = new List<object>();

                foreach (var student in students)
                {
                    var receipt = student.Receipts
                        .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                        .OrderByDescending(r => r.CreatedOn)
                        .First();

                    // Matches reserves as well as preferences, whatever their subgrid, so a reserve
                    // can use up a capped place here.
                    var pref = receipt.Preferences.Find(p => p.SubjectID == subject.ID);

                    if (pref != null)
                    {
                        // Manager override receipts keep their place in the main list and use no
                        // capacity while the subject is not yet waiting.
                        if (subject.CapType == 1 && !isWaiting && !receipt.IsManagerOverride)
                        {
                            if (subject.GroupCap)
                            {
                                groupCapCounts[(long)pref.GroupID]--;

                                if (groupCapCounts[(long)pref.GroupID] < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                            else
                            {
                                subCapCount--;

                                if (subCapCount < 0)
                                {
                                    isWaiting = true;
                                }
                            }
                        }

                        // PrefNo is 1-based. For example, a reserve at Order 0 reads "Reserve 1"
                        // and a preference at Order 2 reads "Preference 3".
                        dynamic prefEntry = new
                        {
                            Student = new
                            {
                                FullName = $"{student.FirstName} {student.LastName}",
                                Code = student.Code ?? ""
                            },
                            Receipt = new
                            {
                                Key = receipt.Key.ToString()
                            },
                            PrefNo = (pref.Reserve ? "Reserve " : "Preference ") + (pref.Order + 1),
                            Date = receipt.CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                        };

                        if (isWaiting)
                        {
                            waitingPrefData.Add(prefEntry);
                        }
                        else
                        {
                            prefData.Add(prefEntry);
                        }
                    }

                }

                // The main entry is always added, even when no student chose the subject.
                subjectsData.Add(SubjectEntry(subject, $"{subject.Code} / {subject.Name}", prefData));

                // A wait-list entry follows the main one only when at least one student was over
                // the cap, and its display is marked with "-wl" and "- wait list".
                if (waitingPrefData.Count > 0)
                {
                    subjectsData.Add(SubjectEntry(subject, $"{subject.Code}-wl / {subject.Name} - wait list", waitingPrefData));
                }

            }

            return new
            {
                model = new
                {
                    data = subjectsData
                }
            };
        }

        /// <summary>
        /// For each student with a Preference receipt, lists their Completed subjects and then the
        /// newest receipt's preferences and reserves that are not already completed.
        /// </summary>
        public async static Task<object> CompletedSubjectandPreferencesReportData(int fileId, int requestor, Filter filter)
        {
            // The filter selects the students. Subjects are loaded unfiltered so every completed
            // or preferred subject can be looked up.
            var allStudents = (await StudentData.GetWP_Student_List(fileId, true, requestor, filter)).OrderBy(s => s.Code);
            var subjects = await SubjectData.GetSubjectList(fileId, requestor, null);

            // One line of the report per subject: its display and the values the template lists.
            var entry = (WP_Subject sub, string type) => new
            {
                Type = type,
                Display = $"{sub.Code} / {sub.Name}",
                sub.UnitValue,
                SubjectValue = sub.SubjectValue ?? "",
                Gender = sub.Gender ?? "",
                sub.Status
            };

            var studentsData = new List<dynamic>();
            foreach (var student in allStudents.Where(s => s.Receipts.Any(r => r.Type == WP_Receipt.ReceiptTypes.Preference)))
            {
                var completedData = new List<dynamic>();
                var prefData = new List<dynamic>();

                var receipts = student.Receipts
                    .Where(r => r.Type == WP_Receipt.ReceiptTypes.Preference)
                    .OrderByDescending(r => r.CreatedOn)
                    .ToArray();

                // Only the newest receipt's entries are listed; older receipts are not consulted.
                var prefs = receipts[0].Preferences.ToArray();

                // A student with no Completed receipt is listed without completed subjects.
                var completedSubs = student.Receipts.FirstOrDefault(r => r.Type == WP_Receipt.ReceiptTypes.Completed)?.Preferences ?? [];

                // Only the first Completed receipt found is used.
                foreach(WP_Preference completedPref in completedSubs)
                {
                    // Completed entries are matched on the subject, whatever the subgrid; First
                    // throws when nothing matches.
                    var sub = subjects.First(s => s.ID == completedPref.SubjectID);
                    completedData.Add(entry(sub, "Completed"));
                }

                // Free-text answers have no SubjectID and no subject to list.
                foreach (var pref in prefs.Where(p => p.SubjectID.HasValue))
                {
                    // First throws when no subject matches.
                    var sub = subjects.First(s => s.ID == pref.SubjectID);

                    // Preferences already listed as completed are skipped, so each subject appears
                    // once.
                    if (completedSubs.FirstOrDefault(p => p.SubjectID == pref.SubjectID) == null)
                    {
                        // Each remaining entry is labelled "Reserve" or "Preference" from its
                        // Reserve flag.
                        prefData.Add(entry(sub, pref.Reserve ? "Reserve" : "Preference"));
                    }

                }

                // ReportDisplay reads "First Last (Code)". The newest receipt supplies the key and
                // date shown with the student.
                var studentData = new
                {
                    ReportDisplay = $"{student.FirstName} {student.LastName} ({student.Code})",
                    ReceiptKey = receipts[0].Key.ToString(),
                    ReceiptDate = receipts[0].CreatedOn.ToString("yyy-MM-ddTHH:mm:ss.fffffffK"),
                    Completed = completedData.ToList(),
                    Preferences = prefData.ToList(),
                };
                studentsData.Add(studentData);
            }

            return new
            {
                model = new
                {
                    data = studentsData
                }
            };
        }
    }
}
