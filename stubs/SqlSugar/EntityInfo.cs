// Stand-in for the SqlSugar ORM (not served by the registry): table metadata read from an entity class and value conversion.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace SqlSugar
{
    /// <summary>
    /// 实体对应的表：表名、存储列、主键
    /// </summary>
    internal class EntityInfo
    {
        private static readonly ConcurrentDictionary<Type, EntityInfo> Cache = new ConcurrentDictionary<Type, EntityInfo>();
        private readonly PropertyInfo _key;

        private EntityInfo(Type type)
        {
            Table = type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = property.GetCustomAttribute<SugarColumn>();
                if (column?.IsIgnore == true || property.GetCustomAttribute<Navigate>() != null
                    || !property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                SqlType(property.PropertyType);
                Columns[property.Name] = property;
                if (column?.IsPrimaryKey == true)
                {
                    _key = property;
                }
            }
        }

        public string Table { get; }

        public Dictionary<string, PropertyInfo> Columns { get; } = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

        public bool HasKey => _key != null;

        public PropertyInfo Key => _key ?? throw new InvalidOperationException($"{Table} has no [SugarColumn(IsPrimaryKey = true)] column");

        public string KeyWhere => $" WHERE \"{Key.Name}\" = @p0";

        public static EntityInfo Get(Type type) => Cache.GetOrAdd(type, t => new EntityInfo(t));

        /// <summary>
        /// 列类型：枚举、整数、bool 存为 INTEGER；Guid、decimal（精确往返）、DateTime、string 存为 TEXT
        /// </summary>
        public static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
            {
                return "INTEGER";
            }

            if (type == typeof(double) || type == typeof(float))
            {
                return "REAL";
            }

            if (type == typeof(string) || type == typeof(Guid) || type == typeof(decimal) || type == typeof(DateTime))
            {
                return "TEXT";
            }

            // A byte[] property, like any type not listed above, throws here in this stub, whereas
            // SqlSugar maps byte[] to a binary column.
            throw new NotSupportedException($"Column type {type} is not supported; mark the member [SugarColumn(IsIgnore = true)] or [Navigate]");
        }

        public static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            Guid g => g.ToString(),
            Enum e => Convert.ToInt64(e),
            bool b => b ? 1L : 0L,
            decimal d => d.ToString(CultureInfo.InvariantCulture),
            DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
            _ => value
        };

        public static object FromDb(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return null;
            }

            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value));
            }

            if (type == typeof(bool))
            {
                return Convert.ToInt64(value) != 0;
            }

            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }

            if (type == typeof(decimal))
            {
                return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
