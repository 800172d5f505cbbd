/*
 * The base for the repositories here, built on SqlSugar's SimpleClient. Its InsertRangeAsync and
 * InsertOrUpdateAsync first give each entity the session tenant, the session user Id and the
 * current time, in whichever TenantId, CreatorId or CreationTime property is still at its default.
 * Entities without those properties pass through unchanged.
 */
using Common;
using Entitys;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository
{
    /// <summary>
    /// 仓储基类：新增时为空的租户、创建人与创建时间取自当前会话
    /// </summary>
    public class RepositoryBase<T> : SimpleClient<T> where T : class, new()
    {
        public RepositoryBase(ISqlSugarClient db) : base(db)
        {
        }

        public override Task<bool> InsertRangeAsync(List<T> insertObjs)
        {
            insertObjs.ForEach(Fill);
            return base.InsertRangeAsync(insertObjs);
        }

        public override Task<bool> InsertOrUpdateAsync(T data)
        {
            Fill(data);
            return base.InsertOrUpdateAsync(data);
        }

        private static void Fill(T entity)
        {
            SetIfEmpty(entity, "TenantId", YtSession<Guid>.TenantId);
            SetIfEmpty(entity, "CreatorId", YtSession<Guid>.Id);
            SetIfEmpty(entity, "CreationTime", DateTime.Now);
        }

        private static void SetIfEmpty(T entity, string name, object value)
        {
            var property = typeof(T).GetProperty(name);
            var current = property?.GetValue(entity);
            // A property counts as empty when it is null or equal to its type's default, with
            // Nullable unwrapped. A Guid? CreatorId that is null or Guid.Empty is replaced, one
            // holding a real Guid is kept, and a DateTime of DateTime.MinValue gets DateTime.Now.
            if (property != null && (current == null || current.Equals(Activator.CreateInstance(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType))))
            {
                property.SetValue(entity, value);
            }
        }
    }
}
