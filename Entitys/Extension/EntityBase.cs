using SqlSugar;
using System;

namespace Entitys.Extension
{
    /// <summary>
    /// 实体基类：Guid 主键（插入时为空则由 SqlSugar 生成）
    /// </summary>
    public abstract class EntityBase
    {
        [SugarColumn(IsPrimaryKey = true)]
        public Guid Id { get; set; }
    }
}
