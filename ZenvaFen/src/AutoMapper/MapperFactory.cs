/*
 * Builds one AutoMapper mapper, the first time the class is used, from every IMapperConfig the
 * dependency resolver returns, plus an open-generic IConfiguration<> map onto itself. It exposes
 * that mapper through static helpers that map a single object, map a sequence into a collection,
 * or copy a source onto an existing target.
 */
using System.Collections.Generic;
using AutoMapper;
using AutoMapper.Configuration;
using ZenvaFen.Dependency;

namespace ZenvaFen.AutoMapper
{
    public class MapperFactory
    {
        private readonly IMapper _mapper;

        private MapperFactory()
        {
            var config = new MapperConfiguration(cfg =>
            {
                foreach (var c in DependencyResolver.ResolveAll<IMapperConfig>())
                {
                    c.AddMaps(cfg);
                }
                cfg.CreateMap(typeof(IConfiguration<>), typeof(IConfiguration<>));
            });
            _mapper = config.CreateMapper();
        }

        public static D CreateInstance<S, D>(S source)
        {
            D instance = default(D)!;
            instance = _instance._mapper.Map<D>(source);
            return (instance);
        }
        public static ICollection<D> CreateInstances<S, D>(IEnumerable<S> source)
        {
            ICollection<D>? instance = null;
            instance = _instance._mapper.Map<IEnumerable<S>, ICollection<D>>(source);
            return (instance);
        }
        public static D MapTo<S, D>(S source, D target)
        {
            target = _instance._mapper.Map<S, D>(source, target);
            return (target);
        }
        /// <summary>
        /// The field initializer runs the private constructor once, so the resolver must hold its
        /// IMapperConfig registrations before any helper is first called. An exception in a
        /// registration would surface as a TypeInitializationException.
        /// </summary>
        private static readonly MapperFactory _instance = new MapperFactory();
    }
}
