/*
 * Posts payment requests to the cloud gateway through CloudApiBase and wraps each reply in
 * ServiceApiResponseModel. Its code field reports the gateway result separately from the HTTP
 * status. All four calls are POST with the model as the JSON body. An HTTP error status throws
 * CustomException before any code can be read.
 */
using Common.ServiceApi.RequestModel;
using Common.ServiceApi.ResponseModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.ServiceApi
{
    /// <summary>
    /// 云端聚合支付网关（按当前商户）
    /// </summary>
    public class PaymentApi : CloudApiBase
    {
        /// <summary>
        /// 统一下单（当面付）
        /// </summary>
        public Task<ServiceApiResponseModel<UnifiedOrderResponseModel>> UnifiedOrderAsync(UnifiedOrderRequestModel model)
        {
            return RequestAsync<ServiceApiResponseModel<UnifiedOrderResponseModel>>(HttpMethod.Post, "payment/unifiedorder", model);
        }

        /// <summary>
        /// 支付详情
        /// </summary>
        public Task<ServiceApiResponseModel<OnlineOrderDetailResponseModel>> GetOrderDetailAsync(PaymentOrderDetailModel model)
        {
            return RequestAsync<ServiceApiResponseModel<OnlineOrderDetailResponseModel>>(HttpMethod.Post, "payment/detail", model);
        }

        /// <summary>
        /// 关闭未支付的订单
        /// </summary>
        public Task<ServiceApiResponseModel<CancelOrderResponseModel>> CancelAsync(CancelOrderModel model)
        {
            return RequestAsync<ServiceApiResponseModel<CancelOrderResponseModel>>(HttpMethod.Post, "payment/cancel", model);
        }

        /// <summary>
        /// 退款
        /// </summary>
        public Task<ServiceApiResponseModel<RefundOrderResponseModel>> RefundOrderAsync(RefundOrderRequestModel model)
        {
            return RequestAsync<ServiceApiResponseModel<RefundOrderResponseModel>>(HttpMethod.Post, "payment/refund", model);
        }
    }

    /// <summary>
    /// 支付网关应答：code 200 为成功
    /// </summary>
    public class ServiceApiResponseModel<T>
    {
        /// <summary>
        /// Checked in addition to the HTTP status, which RequestAsync already required to be a
        /// success.
        /// </summary>
        public int code { get; set; }

        public string message { get; set; }

        /// <summary>
        /// Its type varies per call; the lower-case property names follow the gateway's JSON keys.
        /// </summary>
        public T data { get; set; }
    }
}
