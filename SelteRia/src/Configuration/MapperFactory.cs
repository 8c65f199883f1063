/*
 * Builds one AutoMapper configuration when the type loads and exposes static generic helpers that
 * map a single object or a sequence through it. The maps between User and Teacher or Student copy
 * the code property to and from TeacherCode or StudentCode. Archive records map only one way, into
 * User. Callers never construct the class; the private constructor runs once to fill the static
 * instance.
 */
using System.Collections.Generic;
using AutoMapper;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Configuration
{
    public class MapperFactory
    {
        private readonly IMapper _mapper;

        private MapperFactory()
        {
            var config = new AutoMapper.MapperConfiguration(cfg =>
            {
                // Other members are matched by AutoMapper's name convention; only the code
                // properties are redirected explicitly.
                cfg.CreateMap<User, Teacher>().ForMember(dest => dest.Code, opt => opt.MapFrom(src => src.TeacherCode));
                cfg.CreateMap<Teacher, User>().ForMember(dest => dest.TeacherCode, opt => opt.MapFrom(src => src.Code));
                cfg.CreateMap<User, Student>().ForMember(dest => dest.Code, opt => opt.MapFrom(src => src.StudentCode));
                cfg.CreateMap<Student, User>().ForMember(dest => dest.StudentCode, opt => opt.MapFrom(src => src.Code));
                cfg.CreateMap<TDS_TeachersArchive, User>().ForMember(dest => dest.TeacherCode, opt => opt.MapFrom(src => src.Code));
                cfg.CreateMap<TDS_StudentsArchive, User>().ForMember(dest => dest.StudentCode, opt => opt.MapFrom(src => src.Code));
            });

            _mapper = config.CreateMapper();
        }

        /// <summary>
        /// Created during type initialization, so the configuration is compiled before the first
        /// CreateInstance call.
        /// </summary>
        private static readonly MapperFactory _instance = new MapperFactory();
        public static D CreateInstance<S, D>(S source)
        {
            // AutoMapper throws for a source and destination pair not configured above.
            return _instance._mapper.Map<D>(source);
        }

        public static IEnumerable<D> CreateInstances<S, D>(IEnumerable<S> source)
        {
            // Element conversion uses the same configured pairs, and AutoMapper builds the
            // resulting sequence.
            return _instance._mapper.Map<IEnumerable<S>, IEnumerable<D>>(source);
        }
    }
}
