/*
 * Registers AutoMapper maps from the Archive_ entity types to the matching TDS_ archive types, and
 * from two DO_ result types to daily lesson digest models. Most archive maps add one explicit
 * member rule, because the source key Archive_TDID and the destination TDArchiveID differ in name.
 * The remaining maps rely only on AutoMapper matching members by name. The caller supplies the
 * configuration expression, so these maps take effect only once that configuration is built.
 */
using AutoMapper;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;
using ZenvaFen.Dependency;
using LessonDigest = SelteRia.Model.Daily.LessonDigest;

namespace SelteRia.Configuration
{
	public class MapperConfig : IMapperConfig
	{
		public void AddMaps(IMapperConfigurationExpression cfg)
		{
			// AutoMapper's name matching would not link Archive_TDID to TDArchiveID, so without
			// this rule TDArchiveID would not be filled from the source.
			cfg.CreateMap<Archive_Day, TDS_DaysArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Period, TDS_PeriodsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Timetable, TDS_TimetablesArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Class, TDS_ClassesArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Course, TDS_CoursesArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_ClassGroup, TDS_ClassGroupsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_RollClass, TDS_RollClassesArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Room, TDS_RoomsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_Meeting, TDS_MeetingsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_MeetingAllocation, TDS_MeetingAllocationsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_YardDutySession, TDS_YardDutySessionsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_YardDutyArea, TDS_YardDutyAreasArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_MRCG, TDS_MRCGArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			// These four maps have no ForMember rule, so each destination member is filled only
			// from a source member of the same name.
			cfg.CreateMap<Archive_MRCGClassGroup, TDS_MRCGClassGroupsArchive>();
			cfg.CreateMap<Archive_RoomUnavailable, TDS_RoomUnavailablesArchive>();
			cfg.CreateMap<Archive_TeacherUnavailable, TDS_TeacherUnavailablesArchive>();
			cfg.CreateMap<Archive_YardDutyAreaUnavailable, TDS_YardDutyAreaUnavailablesArchive>();

			cfg.CreateMap<Archive_StudentLesson, TDS_StudentLessonsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			cfg.CreateMap<Archive_TimetableEdit, TDS_TimetableEditsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));
			// Like the four maps above, this one has no TDArchiveID rule and copies members by
			// name alone.
			cfg.CreateMap<Archive_MeetingTeacher, TDS_MeetingTeachersArchive>();

			cfg.CreateMap<Archive_Faculty, TDS_FacultiesArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));
			cfg.CreateMap<Archive_FacultyGroup, TDS_FacultyGroupsArchive>()
					.ForMember(dest => dest.TDArchiveID, opt => opt.MapFrom(src => src.Archive_TDID));

			// The LessonDigest alias at the top fixes which LessonDigest type this map targets,
			// and both digest maps copy members by name only.
			cfg.CreateMap<DO_GetLessonDigestResult, LessonDigest>();
			cfg.CreateMap<DO_GetLessonDigestCycleResult, LessonDigestCycle>();
        }
	}
}
