/*
 * Supplies the small projection, key and filter functions that relate timetable archives, daily
 * absences, room availabilities and replacements. The class has no instance fields, so each
 * method's result depends only on its arguments. The larger methods unwrap deeply nested join rows
 * through chains of accessor calls. ToTimetableData prefers a value found at an outer level of the
 * row and falls back to the timetabled value stored deeper. The room-replacement helpers have
 * parameter and return types that nest, so each wrapper one method builds is the input the next
 * expects: availability, then timeframe, then period, then day, then digests, then duplicate
 * replacements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        private sealed partial class ProjectionMapper
        {
            /// <summary>
            /// Shared instance for callers; with no instance state, any number of callers can use
            /// it without their calls affecting each other.
            /// </summary>
            public static readonly SystemIO.ProjectionMapper Instance = new SystemIO.ProjectionMapper();

            public ProjectionMapper()
            {
            }

            /// <summary>
            /// Copies the status tuple field by field, with renamed fields: Status becomes Success,
            /// DisplayName becomes Name, StatusMessage becomes Details and PublishGroup becomes
            /// PublishedGroup.
            /// </summary>
            internal PublishResult ToPublishResult(abx<bool, string, string, string> status) => new PublishResult()
            {
                Success = status.Status,
                Name = status.DisplayName,
                Details = status.StatusMessage,
                PublishedGroup = status.PublishGroup
            };

            /// <summary>
            /// Builds a three-part key of timeframe order, room code and date. When the date
            /// expression evaluates to null, the key uses two days after DateTime.MinValue instead,
            /// so the key always carries a concrete DateTime.
            /// </summary>
            internal RoomGroupKey<int, string, DateTime> ToRoomAvailabilityKey(RoomAvailability availability)
                => new RoomGroupKey<int, string, DateTime>(availability.TimeframeOrderNo, availability.RoomCode, availability?.Date ?? DateTime.MinValue.AddDays(2));

            /// <summary>
            /// Flattens one nested timetable join row into a TimetableData. Each accessor chain
            /// walks inward by a fixed number of levels, and the deepest levels hold the timetabled
            /// values. For several fields a value found further out takes priority, with the deeper
            /// timetabled value as the fallback. The rollClass argument is the fallback roll class
            /// when the outer level offers none.
            /// </summary>
            internal SystemIO.TimetableData ToTimetableData(aco<acm<ack<aac<abf<acj<acg<zy<ace<nm<nk<acd<acb<ClassSubjectSet<ClassJoinSet<AbsenceReasonJoin<ContactPair<SelteRia.Model.TDArchive.TDS_TimetablesArchive, SelteRia.Model.TDArchive.TimeframeArchive>, SelteRia.Model.Daily.TeacherDetail>, System.Collections.Generic.IEnumerable<aca<int, string, SelteRia.Model.Daily.TeacherDetail, System.DateTime>>>, aca<int, string, SelteRia.Model.Daily.TeacherDetail, System.DateTime>>, System.Collections.Generic.IEnumerable<LessonGroupKey<int, string, System.DateTime>>>, LessonGroupKey<int, string,
   System.DateTime>>, System.Collections.Generic.IEnumerable<SelteRia.Model.TDArchive.TDS_RoomsArchive>>, SelteRia.Model.TDArchive.TDS_RoomsArchive>, System.Collections.Generic.IEnumerable<acf<int, string, SelteRia.Model.TDArchive.TDS_RoomsArchive,
   System.DateTime>>>, acf<int, string, SelteRia.Model.TDArchive.TDS_RoomsArchive, System.DateTime>>, System.Collections.Generic.IEnumerable<ach<System.Nullable<int>, string, SelteRia.Model.TDArchive.TDS_RollClassesArchive>>>, ach<System.Nullable<int>, string, SelteRia.Model.TDArchive.TDS_RollClassesArchive>>,
   SelteRia.Model.TDArchive.TDS_ClassesArchive>, SelteRia.Model.TDArchive.TDS_PeriodsArchive>, SelteRia.Model.TDArchive.TDS_DaysArchive>, System.Collections.Generic.IEnumerable<SelteRia.Model.Daily.RoomAvailability>>, SelteRia.Model.Daily.RoomAvailability> row, SelteRia.Model.TDArchive.TDS_RollClassesArchive rollClass)
            {
                // TimetableID comes from the a member at the deepest level reached, the same level
                // that later supplies GroupRowID.
                SystemIO.TimetableData data = new SystemIO.TimetableData()
                {
                    TimetableID = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                            nrt().
                                            nrl().
                                            pgu().
                                            pgo().
                                            mmv().
                                            mjs().
                                            mjp().a.ID
                };

                // Teacher takes d's Teacher when d is present and that teacher is non-null;
                // otherwise it uses the same c that TimetabledTeacher reads, so the two fields are
                // equal unless d supplies a teacher.
                data.Teacher = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                            nrt().
                                            nrl().
                                            pgu().
                                            pgo().d?.Teacher ?? row.phy().phs().php().
                                                                        pan().
                                                                        peq().
                                                                        phm().
                                                                        phe().
                                                                        pab().
                                                                        pgx().
                                                                        nrt().
                                                                        nrl().
                                            pgu().
                                            pgo().
                                            mmv().
                                            mjs().c;

                // TimetabledTeacher reads c directly with no override, so it keeps the scheduled
                // teacher even when Teacher was replaced from d.
                data.TimetabledTeacher = row.phy().phs().php().
                                                pan().
                                                peq().
                                                phm().
                                                phe().
                                                pab().
                                            pgx().
                                                nrt().
                                                nrl().
                                            pgu().
                                            pgo().
                                            mmv().
                                            mjs().c;

                // TimeframeOrderNo and PeriodId both come from the b member at the deepest level,
                // so they always describe the same timeframe entry.
                data.TimeframeOrderNo = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                            nrt().
                                            nrl().
                                            pgu().
                                            pgo().
                                            mmv().
                                            mjs().
                                            mjp().b.Order;

                data.PeriodId = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                            nrt().
                                            nrl().
                                            pgu().
                                            pgo().
                                            mmv().
                                            mjs().
                                            mjp().
                                            b.PeriodId;

                // PeriodNo and DayNo come from levels near the outside of the row (i and j), not
                // from the deep chain used for the timeframe.
                data.PeriodNo = row.phy().phs().php().i.Order;
                data.DayNo = row.phy().phs().j.Order;

                // ClassCode is read from h without a null check, so h must be present at that
                // level.
                data.ClassCode = row.phy().phs().php().
                                            pan().h.Code;

                // CourseGroupRowId uses g's GroupRowID when g is present and that ID is non-null,
                // and otherwise the deepest a's GroupRowID; GroupRowID below always uses the deep
                // value, so the two differ only when g supplies one.
                data.CourseGroupRowId = row.phy().phs().php().
                                            pan().
                                            peq().
                                            g?.GroupRowID ?? row.phy().phs().php().
                                                                            pan().
                                                                            peq().
                                                                            phm().
                                                                            phe().
                                                                            pab().
                                            pgx().
                                                                            nrt().
                                                                            nrl().
                                                                            pgu().
                                                                            pgo().mmv().mjs().mjp().a.GroupRowID;
                data.GroupRowID = row.phy().phs().php().
                                                                            pan().
                                                                            peq().
                                                                            phm().
                                                                            phe().
                                                                            pab().
                                            pgx().
                                                                            nrt().
                                                                            nrl().
                                                                            pgu().
                                                                            pgo().
                                            mmv().
                                            mjs().
                                            mjp().
                                            a.GroupRowID;

                // RollClass prefers g's RollClass; when g or its RollClass is null, the rollClass
                // parameter is used.
                data.RollClass = row.phy().phs().php().
                                            pan().
                                            peq().g?.RollClass ?? rollClass;


                // RoomCode prefers the code of f's Room and falls back to e's code; if both are
                // missing the result is null.
                data.RoomCode = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            f?.Room?.Code ?? row.phy().phs().php().
                                                                        pan().
                                                                        peq().
                                                                        phm().
                                                                        phe().
                                                                        pab().
                                            pgx().
                                                                        e?.Code;
                // Unlike RoomCode, TimetabledRoomCode substitutes "" when e or its code is null,
                // so this field is never null.
                data.TimetabledRoomCode = row.phy().phs().php().
                                                                        pan().
                                                                        peq().
                                                                        phm().
                                                                        phe().
                                                                        pab().
                                            pgx().
                                                                        e?.Code ?? "";
                // ReplacementRoom is "" only when row.k is non-null and f is null; in every other
                // case it is null. For example, k present and f present gives null, and k present
                // with f absent gives "".
                data.ReplacementRoom = !(row.k == null || row.phy().phs().php().
                                                                        pan().
                                                                        peq().
                                                                        phm().
                                                                        phe().
                                                                        f != null) ? "" : null;


                // AbsenceDate takes d's Date, falls back to abs's Date one level deeper, and is
                // null when neither is available.
                data.AbsenceDate = row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                            nrt().
                                            nrl().
                                            pgu().
                                            pgo().
                                            d?.Date ?? row.phy().phs().php().
                                            pan().
                                            peq().
                                            phm().
                                            phe().
                                            pab().
                                            pgx().
                                                                        nrt().
                                                                        nrl().
                                                                        abs?.Date;

                // AvailabilityDate prefers the date on row.k and falls back to f's date; both
                // missing gives null.
                data.AvailabilityDate = row.k?.Date ?? (row.phy().phs().php().
                                                                        pan().
                                                                        peq().
                                                                        phm().
                                                                        phe().
                                                                        f?.Date);

                return data;
            }

            /// <summary>
            /// Builds a five-part summary: the absence's activity teacher ID and timeframe ID, a
            /// teacher code and key, and the count of b as a decimal. The code and key come from c
            /// at the inner level when c is present, otherwise from the outer d. For example, with
            /// c null, d holding a code and b holding three entries, the tuple carries d's code and
            /// 3.
            /// </summary>
            internal aeq<int?, int?, string, Guid?, decimal> ToTeacherAbsenceSummary(CalendarTeacherChangePair<TeacherNumberMatches<ApplicationMatch<KeyedGroup2<ContactPair<TeacherAbsence, TeacherReplacement>, IEnumerable<TeacherDetail>>, TeacherDetail>, IEnumerable<EmergencyTeacher>>, EmergencyTeacher> change)
            {
                // The absence is the a member four levels in and is read without a null check, so
                // it must exist.
                TeacherAbsence absence = change.nay().nav().mms().mkg().a;
                int? teacherId = absence.CalendarActivityTeacherID;
                int? timeframeId = absence.CalendarActivityTimeframeID;
                // The code and teacher key fall back separately. If c is present but has a null
                // Code, the code still comes from d while the key comes from c.
                string code = change.nay().nav().c?.Code ?? change.d?.Code;
                Guid? teacherKey = change.nay().nav().c?.TeacherKey ?? change.d?.TeacherKey;
                // The int Count widens implicitly to decimal for the last tuple field.
                return new aeq<int?, int?, string, Guid?, decimal>(teacherId, timeframeId, code, teacherKey, change.nay().nav().mms().mkg().b.Count);
            }

            /// <summary>
            /// Computes exactly the same tuple as ToTeacherAbsenceSummary from the same input type,
            /// step for step.
            /// </summary>
            internal aeq<int?, int?, string, Guid?, decimal> ToEmergencyTeacherSummary(CalendarTeacherChangePair<TeacherNumberMatches<ApplicationMatch<KeyedGroup2<ContactPair<TeacherAbsence, TeacherReplacement>, IEnumerable<TeacherDetail>>, TeacherDetail>, IEnumerable<EmergencyTeacher>>, EmergencyTeacher> change)
            {
                TeacherAbsence absence = change.nay().nav().mms().mkg().a;
                int? teacherId = absence.CalendarActivityTeacherID;
                int? timeframeId = absence.CalendarActivityTimeframeID;
                string code = change.nay().nav().c?.Code ?? change.d?.Code;
                Guid? teacherKey = change.nay().nav().c?.TeacherKey ?? change.d?.TeacherKey;
                return new aeq<int?, int?, string, Guid?, decimal>(teacherId, timeframeId, code, teacherKey, change.nay().nav().mms().mkg().b.Count);
            }

            /// <summary>
            /// Key tuple of group row ID, timeframe order, date and teacher code for a replacement
            /// and its absence. A missing GroupRowID becomes "Invalid", whereas the digest keys use
            /// "", so a replacement and a digest that both lack a group row ID differ in that
            /// field.
            /// </summary>
            internal aiy<string, int?, DateTime?, string> ToReplacementAbsenceRow(aix<TeacherReplacement, TeacherAbsence, TeacherDetail> replacement)
                => new aiy<string, int?, DateTime?, string>(
                    replacement.rep.GroupRowID ?? "Invalid",
                    replacement.abs?.TimeframeOrderNo,
                    replacement?.abs.Date,
                    replacement.abs.TeacherCode);

            /// <summary>
            /// Builds the digest-side tuple with the same shape as the replacement keys; a null
            /// GroupRowID becomes "".
            /// </summary>
            internal aiy<string, int?, DateTime?, string> ToLessonDigestRow(LessonDigest digest)
                => new aiy<string, int?, DateTime?, string>(digest.GroupRowID ?? "", digest.TimeframeOrderNo, digest?.Date, digest.TeacherCode);

            /// <summary>
            /// Produces the same tuple as ToLessonDigestRow from the same digest fields.
            /// </summary>
            internal aiy<string, int?, DateTime?, string> ToDigestSummaryRow(LessonDigest digest)
                => new aiy<string, int?, DateTime?, string>(digest.GroupRowID ?? "", digest.TimeframeOrderNo, digest?.Date, digest.TeacherCode);

            /// <summary>
            /// Reports whether the row has a usable absence date. A non-null f at the qii level
            /// returns false straight away, whatever the replacement holds. Otherwise the answer is
            /// whether the replacement at the deepest level has an absence date; a null replacement
            /// gives false.
            /// </summary>
            internal bool HasAbsenceDate(aji<ajh<ajg<ajf<hr<hq<hp<ajc<ajb<aja<aiz<FlattenedGroupRow<GroupJoinResult<aix<TeacherReplacement, TeacherAbsence, TeacherDetail>, IEnumerable<LessonDigest>>, LessonDigest>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<ait<CalendarActivity, CalendarActivityDay, CalendarActivityTimeframe, CalendarActivityTeacher, CalendarActivityRoom>>>, ait<CalendarActivity, CalendarActivityDay, CalendarActivityTimeframe, CalendarActivityTeacher, CalendarActivityRoom>>, IEnumerable<LessonCancellation>>, LessonCancellation>, IEnumerable<air<TeacherReplacement, TeacherAbsence>>>, air<TeacherReplacement, TeacherAbsence>>, IEnumerable<LessonDigest>>, LessonDigest> row)
            {
                if (row.qir().qio().qil().qii().f != null)
                {
                    return false;
                }

                // The replacement sits eleven accessor calls below the point checked above, at the
                // innermost a.
                aix<TeacherReplacement, TeacherAbsence, TeacherDetail> replacement = row.qir().qio().qil().qii().nbk().nbh().nbe().qia().qhx().qhu().qhr().mpd().a;
                // With a null replacement the conditional access yields a null DateTime?, whose
                // HasValue is false.
                return (replacement?.abs.Date).HasValue;
            }

            /// <summary>
            /// Same key as ToReplacementAbsenceRow, including the "Invalid" fallback for a missing
            /// GroupRowID.
            /// </summary>
            internal aiy<string, int?, DateTime?, string> ToReplacementRow(aix<TeacherReplacement, TeacherAbsence, TeacherDetail> replacement)
                => new aiy<string, int?, DateTime?, string>(
                    replacement.rep.GroupRowID ?? "Invalid",
                    replacement.abs?.TimeframeOrderNo,
                    replacement?.abs.Date,
                    replacement.abs.TeacherCode);

            /// <summary>
            /// Digest-side key with the "" fallback, identical to ToLessonDigestRow.
            /// </summary>
            internal aiy<string, int?, DateTime?, string> ToLessonDigestKey(LessonDigest digest)
                => new aiy<string, int?, DateTime?, string>(digest.GroupRowID ?? "", digest.TimeframeOrderNo, digest?.Date, digest.TeacherCode);

            /// <summary>
            /// Filter that keeps only digests with a room code.
            /// </summary>
            internal bool HasRoomCode(LessonDigest digest) => digest.RoomCode != null;

            /// <summary>
            /// Filter that keeps replacements not marked Obsolete.
            /// </summary>
            internal bool IsNotObsolete(RoomReplacement replacement) => !replacement.Obsolete;

            /// <summary>
            /// Key selectors that pair a replacement with its availability: the replacement's
            /// RoomAvailabilityID is compared against the availability's ID.
            /// </summary>
            internal int GetRoomAvailabilityId(RoomReplacement replacement) => replacement.RoomAvailabilityID;

            internal int GetAvailabilityId(RoomAvailability availability) => availability.ID;

            /// <summary>
            /// Keeps the replacement and availability together as one pair for the timeframe step.
            /// </summary>
            internal RoomReplacementAvailability<RoomReplacement, RoomAvailability> PairReplacementWithAvailability(RoomReplacement replacement, RoomAvailability availability)
                => new RoomReplacementAvailability<RoomReplacement, RoomAvailability>(replacement, availability);

            /// <summary>
            /// Filter that keeps only timeframes with a PeriodId, since the period step joins on
            /// that value.
            /// </summary>
            internal bool HasPeriodId(TimeframeArchive timeframe) => timeframe.PeriodId.HasValue;

            /// <summary>
            /// The pair's availability TimeframeOrderNo is matched against the timeframe's Order
            /// below.
            /// </summary>
            internal int GetTimeframeOrder(RoomReplacementAvailability<RoomReplacement, RoomAvailability> pair) => pair.ra.TimeframeOrderNo;

            internal int GetOrder(TimeframeArchive timeframe) => timeframe.Order;

            /// <summary>
            /// Adds the matched timeframe to the pair, ready for the period step.
            /// </summary>
            internal ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive> PairWithTimeframe(RoomReplacementAvailability<RoomReplacement, RoomAvailability> pair, TimeframeArchive timeframe)
                => new ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>(pair, timeframe);

            /// <summary>
            /// The period step compares the timeframe's nullable PeriodId with the period's ID;
            /// ToPeriodIdValue widens the ID to int? so both key selectors return the same type.
            /// </summary>
            internal int? GetPeriodId(ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive> pair) => pair.q.PeriodId;

            internal int? ToPeriodIdValue(TDS_PeriodsArchive period) => period.ID;

            /// <summary>
            /// Adds the matched period, whose DayID drives the day step.
            /// </summary>
            internal PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive> PairWithPeriod(ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive> pair, TDS_PeriodsArchive period)
                => new PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>(pair, period);

            /// <summary>
            /// The period's DayID is matched with the day archive's ID.
            /// </summary>
            internal int GetDayId(PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive> join) => join.ap.DayID;

            internal int GetDayArchiveId(TDS_DaysArchive day) => day.ID;

            /// <summary>
            /// Adds the matched day, completing the replacement, availability, timeframe, period
            /// and day chain.
            /// </summary>
            internal DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive> PairWithDay(PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive> join, TDS_DaysArchive day)
                => new DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>(join, day);

            /// <summary>
            /// Room key of availability date, replacement group row ID and availability room code.
            /// A missing GroupRowID becomes "Invalid" here, while ToDigestTuple uses "", so the two
            /// keys differ in that field when both IDs are null.
            /// </summary>
            internal LessonKey<DateTime, string, string> ToRoomKeyTuple(DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive> join)
                => new LessonKey<DateTime, string, string>(
                    join.qfs().qfp().msz().ra.Date,
                    join.qfs().qfp().msz().rr.GroupRowID ?? "Invalid",
                    join.qfs().qfp().msz().ra.RoomCode);

            /// <summary>
            /// Digest-side room key of date, group row ID ("" when null) and room code.
            /// </summary>
            internal LessonKey<DateTime, string, string> ToDigestTuple(LessonDigest digest)
                => new LessonKey<DateTime, string, string>(digest.Date, digest?.GroupRowID ?? "", digest.RoomCode);

            /// <summary>
            /// Pairs a day row with all of its matching digests as one group.
            /// </summary>
            internal DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>> JoinDigests(DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive> join, IEnumerable<LessonDigest> digests)
                => new DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>(join, digests);

            /// <summary>
            /// DefaultIfEmpty turns an empty digest group into a single default element, so a day
            /// row with no digests is still carried forward with a missing digest.
            /// </summary>
            internal IEnumerable<LessonDigest> DefaultDigests(DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>> join)
                => join.digest2.DefaultIfEmpty();

            /// <summary>
            /// Wraps a day row with one of its digests; the digest may be the default element
            /// supplied by DefaultDigests.
            /// </summary>
            internal DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest> WrapDigest(DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>> join, LessonDigest digest)
                => new DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>(join, digest);

            /// <summary>
            /// Reads the replacement's DuplicateRoomReplacementID, which is compared against
            /// duplicate IDs widened to int? by ToNullableReplacementId so both sides have the same
            /// type.
            /// </summary>
            internal int? GetDuplicateReplacementId(DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest> row)
                => row.qng().qna().qfs().qfp().msz().rr.DuplicateRoomReplacementID;

            internal int? ToNullableReplacementId(RoomReplacement duplicate) => duplicate.ID;

            /// <summary>
            /// Pairs a digest row with all replacements whose ID matched its duplicate ID.
            /// </summary>
            internal ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>> JoinReplacements(DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest> row, IEnumerable<RoomReplacement> duplicates)
                => new ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>>(row, duplicates);

            /// <summary>
            /// As with the digests, an empty duplicate group becomes a single default element so
            /// the row is not dropped.
            /// </summary>
            internal IEnumerable<RoomReplacement> DefaultReplacements(ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>> join)
                => join.drr2.DefaultIfEmpty();

            /// <summary>
            /// Wraps the row with one duplicate, which may be that default element.
            /// </summary>
            internal ReplacementRow<ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>>, RoomReplacement> WrapReplacement(ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>> join, RoomReplacement duplicate)
                => new ReplacementRow<ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>>, RoomReplacement>(join, duplicate);

            /// <summary>
            /// Builds a room-code key from the duplicate replacement's ReplacementRoomCode; when
            /// there is no duplicate (the default element) or the code is null, the key holds "".
            /// </summary>
            internal RoomCodeKey<string> ToReplacementCode(ReplacementRow<ReplacementJoin<DigestRow<DigestJoin<DayJoin<PeriodJoin<ArchiveGroupPair<RoomReplacementAvailability<RoomReplacement, RoomAvailability>, TimeframeArchive>, TDS_PeriodsArchive>, TDS_DaysArchive>, IEnumerable<LessonDigest>>, LessonDigest>, IEnumerable<RoomReplacement>>, RoomReplacement> row)
                => new RoomCodeKey<string>(row.drr?.ReplacementRoomCode ?? "");

            /// <summary>
            /// Room-side key built from the archived room's Code, the same key type as
            /// ToReplacementCode so the two can be compared. A null Code stays null here, whereas
            /// ToReplacementCode substitutes "".
            /// </summary>
            internal RoomCodeKey<string> ToRoomCode(TDS_RoomsArchive room) => new RoomCodeKey<string>(room.Code);
        }
    }
}
