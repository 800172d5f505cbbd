/*
 * Fetches orders with their Dishes included, by order number, by Id or by any condition. It also
 * gives the newest open order of a type for the session tenant.
 */
using Common;
using Common.Enums;
using Entitys;
using Repositorys.Interface;
using SqlSugar;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Repository
{
    public class OrderInfoRepository : RepositoryBase<OrderInfo>, IInfoRepository<OrderInfo, string>
    {
        public OrderInfoRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 第一条匹配的订单及其全部菜品（含退菜），无则 null
        /// </summary>
        public new Task<OrderInfo> GetFirstAsync(Expression<Func<OrderInfo, bool>> whereExpression)
        {
            return AsQueryable().Includes(x => x.Dishes).FirstAsync(whereExpression);
        }

        /// <summary>
        /// 按订单号取订单及其菜品
        /// </summary>
        public Task<OrderInfo> GetInfoById(string orderNo)
        {
            // Inside this class the call binds to the new GetFirstAsync, so Dishes are loaded.
            // Calling GetFirstAsync through a RepositoryBase<OrderInfo> reference binds to the
            // hidden base method, which does not include them.
            return GetFirstAsync(x => x.OrderNo == orderNo);
        }

        public Task<OrderInfo> GetInfoByOrderId(Guid orderId)
        {
            return GetFirstAsync(x => x.Id == orderId);
        }

        /// <summary>
        /// 当前租户该类型最新的未结账订单，无则 null
        /// </summary>
        public Task<OrderInfo> GetLastOrder(OrderType orderType)
        {
            return AsQueryable()
                .Where(x => x.OrderType == orderType && x.Status == OrderStatus.Ordering && x.TenantId == YtSession<Guid>.TenantId)
                .OrderByDescending(x => x.CreationTime)
                .FirstAsync();
        }
    }
}
