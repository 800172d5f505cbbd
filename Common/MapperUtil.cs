/*
 * Keeps a process-wide AutoMapper configuration and the mapper built from it. Setting the
 * configuration rebuilds the mapper, and the Map extension uses that mapper for any non-null
 * source.
 */
using AutoMapper;

namespace Common
{
    /// <summary>
    /// 对象映射
    /// </summary>
    public static class MapperUtil
    {
        private static MapperConfiguration _mappingConfiguration;
        private static IMapper _mapper;

        /// <summary>映射配置，启动时设置一次</summary>
        public static MapperConfiguration MappingConfiguration
        {
            get => _mappingConfiguration;
            set
            {
                _mappingConfiguration = value;
                _mapper = value?.CreateMapper();
            }
        }

        public static IMapper GetMapper()
        {
            return _mapper;
        }
    }

    /// <summary>
    /// 映射扩展
    /// </summary>
    public static class MapperExtensions
    {
        /// <summary>
        /// 按配置映射为 TDest，source 为 null 时返回 default
        /// </summary>
        public static TDest Map<TDest>(this object source)
        {
            // Calling this on a non-null source before MappingConfiguration is set has no mapper
            // to use and fails.
            return source == null ? default : MapperUtil.GetMapper().Map<TDest>(source);
        }
    }
}
