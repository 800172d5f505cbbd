/*
 * Payment contract: create a unified order from a DTO and check payment status by order number.
 * Payment detail is fetched and orders are cancelled by order_code plus out_trade_no, returning
 * the service-API response models unchanged.
 */
using Common.ServiceApi;
using Common.ServiceApi.ResponseModel;
using Services.Dto.Payment;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IPaymentService
    {
        Task<UnifiedOrderResultDto> UnifiedOrderAsync(UnifiedOrderDto dto);
        Task<bool> CheckPaymentStatusAsync(string orderNo);
        Task<ServiceApiResponseModel<OnlineOrderDetailResponseModel>> GetPaymentDetailAsync(string order_code, string out_trade_no);
        Task<ServiceApiResponseModel<CancelOrderResponseModel>> CancelOrderAsync(string order_code, string out_trade_no);
    }
}
