using System.Collections.Generic;

namespace Services.Dto.CustomDict
{
    /// <summary>
    /// 自定义字典
    /// </summary>
    public class CustomDictDto
    {
        /// <summary>
        /// 字典类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 字典项
        /// </summary>
        public List<Dict> Dict { get; set; }
    }

    /// <summary>
    /// 字典项
    /// </summary>
    public class Dict
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }
}
