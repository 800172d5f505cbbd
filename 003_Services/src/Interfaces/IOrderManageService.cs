/*
 * Contract for order management. One OrderRequestDto drives both the order list and the statistics
 * query, and detail is read by order number. Invoice, account-return and refund actions report
 * success as a bool.
 */
using Services.Dto.OrderManage;
using Services.Dto.Orders;
using Services.Dto.Payment;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IOrderManageService
    {
        Task<List<OrderManageInfoDto>> GetListAsync(OrderRequestDto dto);
        Task<OrderDataStatisticsDto> OrderDataStatisticsAsync(OrderRequestDto dto);
        Task<OrderManageDetailDto> GetAsync(string orderNo);
        /// <summary>
        /// 设置发票状态
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SetInvoiceStatusAsync(OrderInvoiceDto dto);
        Task<bool> ReturnAccountAsync(ResettleDto dto);
        /// <summary>
        /// isResettle is optional and defaults to false, so callers may pass the RefundOrderDto
        /// alone.
        /// </summary>
        Task<bool> RefundOrderAsync(RefundOrderDto dto, bool isResettle = false);
    }
}
