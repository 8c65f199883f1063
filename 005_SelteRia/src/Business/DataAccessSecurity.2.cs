using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
		public static async Task CheckStudentLessonsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			foreach (var id in ids)
			{
				var dbItem = await AcStudentLesson.GetData(id, true);

				if (dbItem != null && dbItem.StudentOid.HasValue)
				{
					//User now has access to this item
					await TDS_Security.CanUserViewArchiveStudent(dbItem.StudentOid.Value, requestorId, true);
				}
				else
				{
					// Check to see if there is any link still to this archived item (then they are allowed to still look at it)
					if (!await AcStudentLesson.CheckLinkToArchive(id))
					{
						throw new UnauthorizedAccessException("You do not have access to the requested content");
					}
				}
			}
		}
		public static async Task CheckStudentsArchiveAccess(int itemId, int requestorId) => await CheckStudentsArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckStudentsArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var id in ids)
            {
                var dbItem = await AcStudent.GetData(id, true);

                if (dbItem != null)
                {
                    //User now has access to this item
                    await TDS_Security.CanUserViewArchiveStudent(id, requestorId, true);
                }
                else
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked archives
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckTeachersArchiveAccess(int itemId, int requestorId) => await CheckTeachersArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTeachersArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var id in ids)
            {
                var dbItem = await Preferences.GetData(id, true);

                if (dbItem != null && dbItem.Oid.HasValue && dbItem.Oid.Value > 0)
                {
                    //User now has access to this item
                    await TDS_Security.CanUserViewArchiveTeacher(dbItem.Oid.Value, requestorId, true);
                }
                else
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked archives
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckTimetableEditsArchiveAccess(int itemId, int requestorId) => await CheckTimetableEditsArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTimetableEditsArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var id in ids)
            {
                var dbItem = await AcTimetableEdit.GetData(id, true);

                if (dbItem?.TimetableOid != null)
                {
                    //User now has access to this item
                    await TDS_Security.CanUserViewArchiveTimetable(dbItem.TimetableOid.GetValueOrDefault(), requestorId, true);
                }
                else
                {
                    // Check to see if there is any link still to this archived item (then they are allowed to still look at it)
                    if (!await AcTimetableEdit.CheckLinkToArchive(id))
                    {
                        throw new UnauthorizedAccessException("You do not have access to the requested content");
                    }
                }
            }
        }
        public static async Task CheckUnscheduledDutiesArchiveAccess(int itemId, int requestorId) => await CheckUnscheduledDutiesArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckUnscheduledDutiesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var id in ids)
            {
				var dbItem = await AcUnscheduledDuty.GetData(id, true);

                if (dbItem?.TeacherCode != null)
                {
                    //User now has access to this item
                    await TDS_Security.CanUserViewArchiveTeacher(dbItem.TeacherCode.GetValueOrDefault(), requestorId, true);
                }
                else
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked archives
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
		public static async Task CheckYardDutiesArchiveAccess(int itemId, int requestorId) => await CheckYardDutiesArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutiesArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			foreach (var id in ids)
			{
				var dbItem = await AcYardDuty.GetData(id, true);

				if (dbItem?.TeacherCode != null)
				{
					//User now has access to this item
					await TDS_Security.CanUserViewArchiveTeacher(dbItem.TeacherCode.GetValueOrDefault(), requestorId, true);
				}
				else
				{
					// Nothing to check ... ensure the item exists
					// Note -- Will get confusing if one chart can have multiple linked archives
					throw new UnauthorizedAccessException("You do not have access to the requested content");
				}
			}
		}
		public static async Task CheckYardDutyAreasArchiveAccess(int itemId, int requestorId) => await CheckYardDutyAreasArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutyAreasArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			// The yard duty areas are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckYardDutySessionsArchiveAccess(int itemId, int requestorId) => await CheckYardDutySessionsArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYardDutySessionsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
            // The yard duty sessions are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckYearLevelsArchiveAccess(int itemId, int requestorId) => await CheckYearLevelsArchiveAccess(new int[] { itemId }, requestorId);
		public static async Task CheckYearLevelsArchiveAccess(IEnumerable<int> ids, int requestorId)
		{
			// The year levels are not preset in the archive UI, so just skip altogether
			return;
		}
		public static async Task CheckTimetablesArchiveAccess(int itemId, int requestorId) => await CheckTimetablesArchiveAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTimetablesArchiveAccess(IEnumerable<int> ids, int requestorId)
        {
            // Timetable ids are fed out in both scheduled duty and timetable edits ... they have two separate items to check
            foreach (var id in ids)
            {
                // Timetable
                var dbItem = await DataSTTimetable.GetData(id, true);
				if (dbItem != null)
				{
					//User now has access to this item
                    await TDS_Security.CanUserViewArchiveTimetable(id, requestorId, true);
				}

				// Scheduled duty
                var dbItemDuty = await AcScheduledDuty.GetDataByTimetableOid(id, true);
				if (dbItemDuty?.ScheduledDutiesTimetableOid != null)
				{
					//User now has access to this item
					await TDS_Security.CanUserViewArchiveTimetable(dbItemDuty.ScheduledDutiesTimetableOid.GetValueOrDefault(), requestorId, true);
				}
                else
                {
                    // Check both for this record to be null, and for this timetable to be in use as a link to teacher preferences, then fail
                    if (dbItem == null && dbItemDuty?.ScheduledDutiesTimetableOid == null && !await AcScheduledDuty.CheckLinkToArchive(id))
                    {
                        throw new UnauthorizedAccessException("You do not have access to the requested content");
                    }
                }
            }
        }

        public static async Task CheckEmailServerAccess(int emailServerId, int requestorId) => await CheckEmailServerAccess([emailServerId], requestorId);
        public static async Task CheckEmailServerAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var id in ids)
            {
                var dbItem = await DataEmailServer.GetData(id);

                // Any admin can view the servers, regardless of school id, bit an admin is required
                var admin2 = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!admin2)
				{
					throw new UnauthorizedAccessException("You do not have access to the requested content");
				}
			}
        }


        public static async Task CheckSystemAdminAccess(int requestorId)
        {
            var admin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!admin)
            {
                throw new UnauthorizedAccessException("You do not have access to the requested content");
            }
        }

        public static async Task CheckSupportAccess(int requestorId)
        {
            var admin = (await AuthenticationData.CheckHasAdmin(requestorId)
                        || await AuthenticationData.CheckHasSupport(requestorId));

            if (!admin)
            {
                throw new UnauthorizedAccessException("You do not have access to the requested content");
            }
        }

        public static async Task CheckSTFileAccess(int fileId, int requestorId) => await CheckSTFileAccess(new int[] { fileId }, requestorId);
        public static async Task CheckSTFileAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var fileId in ids)
            {
                var chartFile = await Preferences.GetDataByStFilesOid(fileId);
                if (chartFile?.ChartData != null)
                {
                    foreach (var chart in chartFile.ChartData)
                    {
                        if (chart.Oid != null)
                        {
                            await TDS_Security.CanUserEditSchoolTablePreferences(chart.Oid.GetValueOrDefault(), requestorId);
                        }
                    }
                }
            }
        }

        public static async Task CheckSTTeacherAccess(int itemId, int requestorId) => await CheckSTTeacherAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTTeacherAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                // Basically checks if user has access to the actual teacher data
                var dbItem = await DataExteachers.GetData(itemId);
                if (dbItem == null || !dbItem.Oid.HasValue)
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckSTSubjectAccess(int itemId, int requestorId) => await CheckSTSubjectAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTSubjectAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                // Basically checks if user has access to the actual teacher data
                var dbItem = await DataSubject.GetData(itemId);
                if (dbItem == null || !dbItem.Oid.HasValue)
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckSTFacultyAccess(int itemId, int requestorId) => await CheckSTFacultyAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTFacultyAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                // Basically checks if user has access to the actual teacher data
                var dbItem = await DataFaculty.GetData(itemId);
                if (dbItem == null || !dbItem.Oid.HasValue)
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckSTClassAccess(int itemId, int requestorId) => await CheckSTClassAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTClassAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbItem = await DataClasses.GetData(itemId);
                if (dbItem == null)
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }

        public static async Task CheckSTYearLevelAccess(long itemId, int requestorId) => await CheckSTYearLevelAccess(new long[] { itemId }, requestorId);
        public static async Task CheckSTYearLevelAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                // Basically checks if user has access to the actual teacher data
                var dbItem = await DataYearLevels.GetData(itemId);
                if (dbItem == null || string.IsNullOrWhiteSpace(dbItem.Code))
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }
        public static async Task CheckSTConstraintAccess(int itemId, int requestorId) => await CheckSTConstraintAccess(new int[] { itemId }, requestorId);
        public static async Task CheckSTConstraintAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbItem = await DataConstraints.GetData(itemId);
                if (dbItem == null)
                {
                    // Nothing to check ... ensure the item exists
                    // Note -- Will get confusing if one chart can have multiple linked teachers
                    throw new UnauthorizedAccessException("You do not have access to the requested content");
                }
            }
        }

        public static async Task CheckTTFileAccess(int itemId, int requestorId) => await CheckTTFileAccess(new int[] { itemId }, requestorId);
        public static async Task CheckTTFileAccess(IEnumerable<int> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataSTTimetable.GetDataByTTFilesId(itemId);
				if (dbIitem?.Oid != null)
				{
					// Timetable level edit access
					await TDS_Security.CanUserEditTimetable(dbIitem.Oid.GetValueOrDefault(), requestorId);
				}
			}
        }
        public static async Task CheckTTDayAccess(long itemId, int requestorId) => await CheckTTDayAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTDayAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataWeeks.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTPeriodAccess(long itemId, int requestorId) => await CheckTTPeriodAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTPeriodAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataSessions.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTRoomAccess(long itemId, int requestorId) => await CheckTTRoomAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRoomAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataRooms.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTFacultyAccess(long itemId, int requestorId) => await CheckTTFacultyAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTFacultyAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await Models.TimetableDistribution.Faculty.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTSubjectAccess(long itemId, int requestorId) => await CheckTTSubjectAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTSubjectAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await Models.TimetableDistribution.Subjects.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTTeacherAccess(long itemId, int requestorId) => await CheckTTTeacherAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTTeacherAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await Models.TimetableDistribution.DataTeachers.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTStudentAccess(long itemId, int requestorId) => await CheckTTStudentAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTStudentAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataStudents.GetData(itemId);


                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTYearLevelAccess(long itemId, int requestorId) => await CheckTTYearLevelAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYearLevelAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataYearLevels.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTYardDutyAreaAccess(long itemId, int requestorId) => await CheckTTYardDutyAreaAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYardDutyAreaAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataYardDutyZones.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTYardDutySessionAccess(long itemId, int requestorId) => await CheckTTYardDutySessionAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTYardDutySessionAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataYardDutySessions.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTRollClassAccess(long itemId, int requestorId) => await CheckTTRollClassAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRollClassAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataRollClasses.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTClassAccess(long itemId, int requestorId) => await CheckTTClassAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTCourseAccess(long itemId, int requestorId) => await CheckTTCourseAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTCourseAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataCourses.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTRollClassGroupAccess(long itemId, int requestorId) => await CheckTTRollClassGroupAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTRollClassGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataRollClassGroups.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
        public static async Task CheckTTMultiRollClassGroupAccess(long itemId, int requestorId) => await CheckTTMultiRollClassGroupAccess(new long[] { itemId }, requestorId);
        public static async Task CheckTTMultiRollClassGroupAccess(IEnumerable<long> ids, int requestorId)
        {
            foreach (var itemId in ids)
            {
                var dbIitem = await DataRollClassGroups2.GetData(itemId);
                if (dbIitem?.STTimetablesOid != null)
                {
                    // Timetable level edit access
                    await TDS_Security.CanUserEditTimetable(dbIitem.STTimetablesOid.GetValueOrDefault(), requestorId);
                }
            }
        }
    }
}
