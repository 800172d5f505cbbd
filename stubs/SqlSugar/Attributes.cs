// Stand-in for the SqlSugar ORM (not served by the registry): the mapping attributes the entities carry.
using System;

namespace SqlSugar
{
    /// <summary>
    /// 导航类型
    /// </summary>
    public enum NavigateType
    {
        OneToOne,
        OneToMany
    }

    /// <summary>
    /// 表名（缺省为类名）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    /// <summary>
    /// 列设置：主键、不存储
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }

        public bool IsIgnore { get; set; }
    }

    /// <summary>
    /// 导航属性（不存储）。OneToMany：name 为子表指向本表主键的列；
    /// OneToOne：name 为本表指向对方主键的列，或 name 与 name2 两列相等
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Navigate : Attribute
    {
        public Navigate(NavigateType navigateType, string name, string name2 = null)
        {
            NavigateType = navigateType;
            Name = name;
            Name2 = name2;
        }

        public NavigateType NavigateType { get; }

        public string Name { get; }

        public string Name2 { get; }
    }
}
