/*
 * Turns enum values into display text from their Description attributes. It also defines a
 * value-and-text pair for listing enum options.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.Enums
{
    /// <summary>
    /// 枚举工具
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 枚举值的 [Description] 文本，没有时返回其名称（未定义的值返回数字）
        /// </summary>
        public static string ToDescription(Enum value)
        {
            // Lookup is by member name. A value with no named member finds no field, so the number
            // from ToString is returned instead.
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }

    /// <summary>
    /// 枚举选项（值与说明）
    /// </summary>
    public class EnumDictModel
    {
        public int Value { get; set; }

        public string Description { get; set; }
    }
}
