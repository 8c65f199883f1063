/*
 * Builds one HTML email per teacher listing that day's class, yard duty and activity replacements
 * and cancellations, and sends them per school. SendTeacherChangeEmails reloads each school's
 * notification settings, asks GetTeacherChangeDetails for the bodies, sends one message per
 * teacher and records a send timestamp. GetTeacherChangeDetails checks the DONotifications switch,
 * finds the published calendar and renders each teacher's changes from GetTeacherChanges.
 * GetTeacherChanges loads every archive, roster, reason, student and activity set for the calendar
 * and date. It then runs four Process steps that all fill one shared collection passed by ref, and
 * returns it sorted with emergency teachers last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;

namespace SelteRia.Business.DailyOrganiser
{
    public partial class TeacherChangesData
    {
        /// <summary>
        /// Every value written into the HTML goes through here: Convert.ToString turns a null
        /// object into an empty string, and the result is HTML-encoded so names, notes and codes
        /// cannot inject markup into the email.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Each entry in schools maps a school ID to the date whose changes are sent. Per school it
        /// rebuilds the display settings, renders the bodies, sends one message per teacher and
        /// writes a last-send timestamp. It returns true whenever it finishes, so failures surface
        /// only as exceptions from the awaited calls.
        /// </summary>
        public static async Task<bool> SendTeacherChangeEmails(int requestorId, TeacherChangesDisplaySettings displaySettings, IDictionary<int, DateTime> schools, bool autoSend = false)
        {
            // The autoSend flag only decides which school setting receives the timestamp, so
            // manual and automatic sends are tracked separately.
            string settingName = "DONotifications_LastManualSend";
            if (autoSend) { settingName = "DONotifications_LastAutoSend"; }

            foreach (var school in schools)
            {
                // The passed-in displaySettings is replaced for every school. Only Cancellations,
                // StudentList and Composites are loaded from that school's settings, and every
                // other property keeps the default from the constructor.
                displaySettings = new TeacherChangesDisplaySettings();
                displaySettings.Cancellations = await SettingsData.GetSetting(school.Key, "DONotifications_Cancellations", requestorId);
                displaySettings.StudentList = await SettingsData.GetSetting(school.Key, "DONotifications_StudentLists", requestorId);
                displaySettings.Composites = await SettingsData.GetSetting(school.Key, "DONotifications_Composites", requestorId);

                // school.Value is the date whose changes are collected for this school.
                IEnumerable<TeacherChangesInfo> teacherChanges = await GetTeacherChangeDetails(school.Key, school.Value, displaySettings, requestorId);

                var notification = new MessagingNotification();

                // A school with no rendered changes sends nothing and gets no timestamp written.
                if (teacherChanges.Any())
                {
                    // The notification is stored once, before any message is sent, and every
                    // message GUID below is attached to its Id so the whole batch for this school
                    // is grouped under one notification.
                    await notification.Store(string.Empty);
                    foreach (var changeDetails in teacherChanges)
                    {
                        // The recipient is the archive teacher ID carried in the entry's ID.
                        // Entries for emergency teachers carry 0 there, because GetTeacherChanges
                        // sets their ArchiveTeacherID to 0.
                        var recipients = new List<MessageRecipient> { 
                            { new MessageRecipient { RecipientType = RecipientType.ArchiveTeacher, RecipientID = changeDetails.ID } }
                        };

                        // The same subject text is passed twice and each message goes out by both
                        // TDS and Email distribution, tagged with the school ID in its metadata.
                        var messageGuid = await Messaging.Emailing.SendGenericEmailTemplate("Teacher Replacement Details", "Teacher Replacement Details", changeDetails.EmailBody, recipients, new[] { DistributionType.TDS, DistributionType.Email }, null, null, new MessageMetadata { SchoolID = school.Key });
                        await notification.StoreNotificationMessage(notification.Id, messageGuid);
                    }

                    // The timestamp is written only when the stored notification has a non-empty
                    // Id.
                    if (notification.Id != Guid.Empty)
                    {
                        // The time is UTC but formatted with the current culture's default
                        // DateTime format.
                        await SettingsData.AddSetting(school.Key, settingName, DateTime.UtcNow.ToString(), requestorId);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns one entry per teacher who has at least one change that survives the display
        /// filters. Each entry holds the archive teacher ID and a complete HTML body. The result is
        /// empty when notifications are off, when no published calendar is found, or when nothing
        /// passes the filters.
        /// </summary>
        public static async Task<IEnumerable<TeacherChangesInfo>> GetTeacherChangeDetails(int schoolId, DateTime date, TeacherChangesDisplaySettings displaySettings, int requestorId)
        {
            var result = new List<TeacherChangesInfo>();

            // Any non-empty value of DONotifications other than "false" turns the feature on; an
            // empty, missing or "false" value gives an empty result and no emails.
            var doNotifications = await SettingsData.GetSetting(schoolId, "DONotifications", requestorId);
            if (!string.IsNullOrEmpty(doNotifications) && !string.Equals(doNotifications, "false", StringComparison.OrdinalIgnoreCase))
            {
                // The calendar comes from the school's published calendar ID; a null lookup result
                // leaves the result empty.
                var calendarId = await DailyOrganiser.CalendarData.GetPublishedCalendarID(schoolId, requestorId);
                var calendar = await CalendarData.GetCalendar(calendarId, requestorId);

                if (calendar != null)
                {
                    TeacherChangesInfoCollection teacherChangeInfo = await GetTeacherChanges(calendar.ID, date, requestorId);

                    // The three builders are reused across teachers and changes and cleared at the
                    // right points. stEmailBody is one teacher's whole email, st holds that
                    // teacher's change blocks, and innerContent is scratch for one block's field
                    // lines.
                    StringBuilder stEmailBody = new StringBuilder() { };
                    StringBuilder st = new StringBuilder() { };
                    StringBuilder innerContent = new StringBuilder() { };

                    foreach (var teacherChange in teacherChangeInfo)
                    {
                        stEmailBody.Clear();
                        st.Clear();
                        int lastTimeFrameOrderNo = 0;
                        int lastType = 0;
                        stEmailBody.Append("<div style='text-align: left !important;'>");
                        if (teacherChange.Changes.Count() > 0)
                            stEmailBody.AppendFormat("Hello {0}, please see the below timetable changes for today.<br />",
                              HtmlText(GetDisplayValue("2", teacherChange.TeacherDetails.Code, teacherChange.TeacherDetails.FirstName + " " + teacherChange.TeacherDetails.LastName)));

                        foreach (var change in teacherChange.Changes)
                        {
                            innerContent.Clear();
                            // A change is secondary when it repeats the previous change's
                            // timeframe order number and type and is itself composite. For
                            // example, two type-3 changes in timeframe 4 where the second is
                            // composite give true then false. Because the trackers start at 0, the
                            // first change is primary unless its order number and type are both 0.
                            change.PrimaryLesson = !(change.TimeframeOrderNo == lastTimeFrameOrderNo && change.Type == lastType && change.IsComposite);

                            lastType = change.Type; 
                            lastTimeFrameOrderNo = change.TimeframeOrderNo;

                            // Types 1 and 2 are cancellations and are shown only when the
                            // Cancellations setting is exactly "true". For types 3 and above with
                            // Composites not "true", only primary changes are shown. For example,
                            // with Composites "false", a secondary type-4 change is skipped, while
                            // a type-1 change passes the second test regardless.
                            if ((displaySettings.Cancellations == "true" || change.Type > 2)
                                && ((!(change.Type >= 3 && displaySettings.Composites != "true")) || (change.PrimaryLesson)))
                            {
                                // Types 3 and 4 render as a replacement class or yard duty; type 5
                                // always renders as an activity, whatever IsYardDuty says.
                                if (change.Type == 3 || change.Type == 4 || change.Type == 5)
                                {
                                    st.AppendLine(string.Format("<h3 style='border-bottom:1px solid #ccc;background:#f0f0f0;padding:10px;margin-bottom:0'>Replacement {0}</h3>",
                                        change.Type == 5 ? "Activity" : change.IsYardDuty ? "Yard Duty" : "Class"));
                                }

                                if (change.Type == 1 || change.Type == 2)
                                {
                                    st.AppendLine(string.Format("<h3 style='border-bottom:1px solid #ccc;background:#f0f0f0;padding:10px;margin-bottom:0'>{0} Cancelled</h3>", change.IsYardDuty ? "Yard Duty" : "Class"));
                                }

                                st.Append("<div style='padding:10px;background:#fcfcfc'>");

                                // Lessons show a Period line and yard duties a Time line. Load is
                                // appended to either only when IsLoadVisible, and an empty string
                                // is encoded otherwise.
                                if (!change.IsYardDuty)
                                {
                                    innerContent.AppendFormat("<span><b>Period:</b> {0} {1}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Period, change.PeriodCode, change.PeriodName)),
                                        HtmlText(displaySettings.IsLoadVisible ? change.Load : ""));
                                }

                                if (change.IsYardDuty)
                                {
                                    innerContent.AppendFormat("<span><b>Time:</b> {0} {1}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.YardDutyTime, change.YardDutyTimeCode, change.YardDutyTimeName)),
                                        HtmlText(displaySettings.IsLoadVisible ? change.Load : ""));
                                }

                                // Roll Class is shown only for non-yard-duty replacements, and
                                // only when that setting is visible.
                                if ((change.Type == 3 || change.Type == 4 || change.Type == 5) && !change.IsYardDuty && displaySettings.IsRollClassVisible)
                                {
                                    innerContent.AppendFormat("<span><b>Roll Class:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Class, change.RollClassCode, change.RollClassName)));
                                }

                                // Class is omitted for yard duties and activities; type 5 gets an
                                // Activity line instead.
                                if (!change.IsYardDuty && change.Type != 5)
                                {
                                    innerContent.AppendFormat("<span><b>Class:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Class, change.ClassCode, change.ClassName)));
                                }

                                if (change.Type == 5)
                                {
                                    innerContent.AppendFormat("<span><b>Activity:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Activity, change.ActivityCode, change.ActivityName)));
                                }

                                // Room applies to lessons and to activities even when flagged as
                                // yard duty; Area is the yard-duty counterpart and never appears
                                // for type 5.
                                if (!change.IsYardDuty || change.Type == 5)
                                {
                                    innerContent.AppendFormat("<span><b>Room:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Room, change.RoomCode, change.RoomName)));
                                }

                                if (change.IsYardDuty && change.Type != 5)
                                {
                                    innerContent.AppendFormat("<span><b>Area:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.YardArea, change.YardAreaCode, change.YardAreaName)));
                                }

                                if (change.Type == 3 || change.Type == 4)
                                {
                                    innerContent.AppendFormat("<span><b>Absent Teacher:</b> {0}</span><br />"
                                         , HtmlText(GetDisplayValue(displaySettings.Teacher, change.AbsentTeacherCode, change.AbsentTeacherFirstName + " " + change.AbsentTeacherLastName)));
                                }

                                if ((change.Type == 3 || change.Type == 4 || change.Type == 5) && displaySettings.IsAbsenceReasonVisible)
                                {
                                    innerContent.AppendFormat("<span><b>Absense Reason:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.AbsenceReason, change.AbsenceReasonCode, change.AbsenceReasonName)));
                                }

                                if ((change.Type == 3 || change.Type == 4 || change.Type == 5) && displaySettings.IsTeacherLoadVisible)
                                {
                                    innerContent.AppendFormat("<span><b>Load:</b> {0}</span><br />", HtmlText(change.TeacherLoad));
                                }

                                if ((change.Type == 3 || change.Type == 4 || change.Type == 5) && displaySettings.IsCountVisible)
                                {
                                    innerContent.AppendFormat("<span><b>Count:</b> {0}</span><br />", HtmlText(change.Count));
                                }

                                // Note.Any() limits the line to notes with at least one character.
                                if ((change.Type == 3 || change.Type == 4 || change.Type == 5) && displaySettings.IsNoteVisible && change.Note.Any())
                                {
                                    innerContent.AppendFormat("<span><b>Note:</b> {0}</span><br />", HtmlText(change.Note));
                                }


                                if ((change.Type == 1 || change.Type == 2) && displaySettings.IsCancellationReasonVisible)
                                {
                                    innerContent.AppendFormat("<span><b>Cancellation Reason:</b> {0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.CancellationReason, change.CancellationReasonCode, change.CancellationReasonName)));
                                }

                                // innerContent is consumed here before being cleared and reused
                                // for the composite and student lists below.
                                st.AppendFormat("<div style='padding: 0 0 10px 0'>{0}</div>", innerContent.ToString());

                                if ((change.Type == 3 || change.Type == 4) && !change.IsYardDuty && displaySettings.Composites == "false" && change.CompositeClasses.Any())
                                {
                                    innerContent.Clear();
                                    foreach (var compositeClass in change.CompositeClasses)
                                    {
                                        innerContent.AppendFormat("<span>{0}</span><br />",
                                        HtmlText(GetDisplayValue(displaySettings.Class, compositeClass.Code, compositeClass.Name)));
                                    }
                                    st.AppendFormat("<span><b>Composite Class:</b><br /><div style='padding: 0 0 10px 20px'>{0}</div></span>",
                                    innerContent.ToString());
                                }

                                // Students are listed for non-yard-duty class replacements and for
                                // every activity when StudentList is exactly "true". The && binds
                                // tighter than ||, so the yard-duty test applies only to types 3
                                // and 4.
                                if (((change.Type == 3 || change.Type == 4) && !change.IsYardDuty || change.Type == 5) && displaySettings.StudentList == "true")
                                {
                                    innerContent.Clear();
                                    foreach (var student in change.StudentList)
                                    {
                                        // With Composites "false" every student is listed;
                                        // otherwise students flagged as composite are left out.
                                        if (displaySettings.Composites == "false" || !student.IsComposite)
                                        {
                                            innerContent.AppendFormat("<span>{0}</span><br />", HtmlText(student.FirstName + " " + student.FamilyName));
                                        }
                                    }
                                    st.AppendFormat("<span><b>Students:</b><br /><div style='padding: 0 0 0 20px'>{0}</div></span>", innerContent.ToString());
                                }

                                st.Append("</div>");
                            }
                        }

                        // A teacher with nothing rendered gets no entry, so no email is sent to
                        // them.
                        if (st.Length > 0)
                        {
                            stEmailBody.Append(st);
                            stEmailBody.Append("</div>");
                            result.Add(new TeacherChangesInfo{ID = teacherChange.TeacherDetails.ArchiveTeacherID, EmailBody = stEmailBody.ToString()});
                        }
                    }
                }
            }

            return result;
        }

        private static async Task<TeacherChangesInfoCollection> GetTeacherChanges(int calendarId, DateTime date, int requestorId)
        {
            // Everything below is loaded for one calendar and one date, and the four Process calls
            // only work on these in-memory sets.
            var timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, date, 0, 5000, requestorId);

            var baseTeacherData = await BundleData.GetBaseTeacherDOData_ForDate(calendarId, date, requestorId);
            var baseData = await TDArchiveData.GetBaseArchiveData(calendarId, date, requestorId);
            var baseRoomData = await BundleData.GetBaseRoomDOData_ForDate(calendarId, date, requestorId);

            var baseTeacherArchiveData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, date, requestorId);
            var calActivities = await BundleData.GetCalendarActivityData_ForDate(calendarId, date, requestorId);
            var baseStudentData = await BundleData.GetBaseStudentDOData_ForDate(calendarId, date, requestorId);

            var digest = await BundleData.GetDigestData(calendarId, date, requestorId);

            var reasonData = await BundleData.GetBaseReasonData(calendarId, date, requestorId);
            var recycledReasonData = await BundleData.GetBaseRecycledReasonData(calendarId, date, requestorId);

            // Current and recycled reasons are merged so the Process methods can resolve reasons
            // from either set. Union drops duplicates according to each reason type's equality.
            var finalReasonData = new BaseReasonData
            {
                AbsenceReasons = reasonData.AbsenceReasons.Union(recycledReasonData.AbsenceReasons).ToArray(),
                AvailabilityReasons = reasonData.AvailabilityReasons.Union(recycledReasonData.AvailabilityReasons).ToArray(),
                CancelReasons = reasonData.CancelReasons.Union(recycledReasonData.CancelReasons).ToArray()
            };

            var allStudents = (await TDArchiveData.Students_ListForCalendar(calendarId, date, requestorId)).OrderBy(p => p.Order).ToList();
            // Regular and emergency teachers are projected to anonymous types with the same
            // property names, types and order, which makes them one type so Union can compare them
            // by value. IsEmergency differs between the two sets, so a regular and an emergency
            // record never collapse into one.
            var allTeacherDetails = from a in await TeacherDetailsData.GetTeacherDetails_List(calendarId, date, requestorId)
                                    select new
                                    {
                                        a.Code,
                                        a.FirstName,
                                        a.MiddleName,
                                        a.LastName,
                                        a.Order,
                                        IsEmergency = false,
                                        a.TeacherID,
                                        a.ArchiveTeacherID,
                                        a.Email
                                    };
            var allEmergencyTeacherDetails = from a in await EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, date, requestorId)
                                             select new
                                             {
                                                 a.Code,
                                                 a.FirstName,
                                                 a.MiddleName,
                                                 a.LastName,
                                                 a.Order,
                                                 IsEmergency = true,
                                                 TeacherID = a.TeacherID,
                                                 ArchiveTeacherID = 0,
                                                 a.Email
                                             };
            // Email is projected above but not copied into TeacherChangeCodeDetails, and ID takes
            // the TeacherID value.
            var allTeachers = allTeacherDetails.Union(allEmergencyTeacherDetails).Select(a => new TeacherChangeCodeDetails { Code = a.Code, FirstName = a.FirstName, MiddleName = a.MiddleName, LastName = a.LastName, Order = a.Order, IsEmergency = a.IsEmergency, ID = a.TeacherID, ArchiveTeacherID = a.ArchiveTeacherID }).ToArray();

            var teacherChangeDetails = new TeacherChangesInfoCollection(allTeachers);

            // Absences are limited to the requested day, ignoring the time part, and obsolete
            // replacements are dropped before any processing.
            var teacherAbsences = baseTeacherData.TeacherAbsences.Where(a => a.Date == date.Date).ToArray();
            var teacherReplacements = baseTeacherData.TeacherReplacements.Where(a => a.Obsolete == false).ToArray();

            // Lesson replacements, yard duty replacements, cancellations and activity replacements
            // are added in turn to the same collection, each passed by ref.
            ProcessLessonReplacements(date, teacherReplacements, baseData.RollClasses, baseData.Classes, baseData.Rooms,
                teacherAbsences, finalReasonData.AbsenceReasons, baseRoomData, allStudents, baseData.StudentLessons,
                timeframes, allTeachers, baseData.Timetables, baseData.Courses, baseData.ClassGroups, baseStudentData,
                calActivities, digest, ref teacherChangeDetails);

            ProcessYardDutyReplacements(teacherReplacements, teacherAbsences, finalReasonData.AbsenceReasons,
                baseData.YardDutySessions, baseData.YardDutyAreas, baseTeacherArchiveData.TeacherYardDuties, timeframes,
                allTeachers, digest,
                ref teacherChangeDetails);

            ProcessTeacherCancellations(baseTeacherData.LessonCancellations, baseTeacherData.YardDutyCancellations,
                finalReasonData.CancelReasons,
                baseData.Timetables, timeframes, baseData.Rooms, allTeachers, baseData.Classes, baseData.YardDutySessions, baseData.YardDutyAreas,
                baseTeacherArchiveData.TeacherYardDuties, teacherAbsences, teacherReplacements,
                calActivities.CalendarActivityTeachers, ref teacherChangeDetails);

            ProcessActivityReplacement(timeframes, calActivities.CalendarActivities, calActivities.CalendarActivityDays, calActivities.CalendarActivityTeachers, calActivities.CalendarActivityRooms, 
                calActivities.CalendarActivityTeacherRoomLinks, calActivities.CalendarActivityStudents, calActivities.CalendarActivityTimeframes, teacherReplacements, teacherAbsences,
                baseData.YardDutySessions, baseTeacherArchiveData.TeacherYardDuties, allTeachers, baseData.Timetables, allStudents,
                baseRoomData, baseData, ref teacherChangeDetails);

            // After Finalise, OrderBy on a bool puts regular teachers (false) before emergency
            // teachers (true), then by Order. The sort is stable, so ties keep the collection's
            // order.
            teacherChangeDetails.Finalise();

            // order by emergency teacher last as they are not linked anywhere
            return new TeacherChangesInfoCollection(teacherChangeDetails.OrderBy(a => a.TeacherDetails.IsEmergency).ThenBy(a => a.TeacherDetails.Order).ToArray());
        }
    }
}
