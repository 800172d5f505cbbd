/*
 * Shapes that Newtonsoft fills from cloud replies. Each payment model nests one wrapper object
 * named after the gateway's response key, so the value sits one level down, for example
 * data.rsy_online_order_detail_response.pay_state. A reply that lacks that key leaves the wrapper
 * null.
 */
using System;

namespace Common.ServiceApi.ResponseModel
{
    /// <summary>
    /// 登录结果：Code 0 成功，-2 拒绝（Message 为原因），其他为云端不可用
    /// </summary>
    public class LoginResponseModel
    {
        /// <summary>
        /// Also set locally: SignInAsync uses -1 when the request itself fails.
        /// </summary>
        public int Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// CloudApiBase keeps this as the bearer token only when Code is 0.
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// 商户信息
    /// </summary>
    public class TenantInfoResponseModel
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string ServiceIp { get; set; }

        public string DeviceCode { get; set; }
    }

    /// <summary>
    /// 当前用户资料
    /// </summary>
    public class UserPropertyResponseModel
    {
        public string tenantName { get; set; }

        public string name { get; set; }

        public string logo { get; set; }

        public string deviceCode { get; set; }
    }

    /// <summary>
    /// 统一下单应答：trade_status 为 TRADE_PROCESS（待付款）、TRADE_SUCCESS 或失败
    /// </summary>
    public class UnifiedOrderResponseModel
    {
        public BarcodePayModel rsy_online_barcodepay_response { get; set; }

        public class BarcodePayModel
        {
            public string trade_status { get; set; }

            public string order_code { get; set; }

            public string out_trade_no { get; set; }

            public string total_amount { get; set; }

            public string sub_msg { get; set; }
        }
    }

    /// <summary>
    /// 支付详情：pay_state 1 已支付，2 失败或已关闭，其他为待支付
    /// </summary>
    public class OnlineOrderDetailResponseModel
    {
        public DetailModel rsy_online_order_detail_response { get; set; }

        public class DetailModel
        {
            /// <summary>
            /// An int, so a missing value reads as 0, which counts as pending under the class rule.
            /// </summary>
            public int pay_state { get; set; }
        }
    }

    /// <summary>
    /// 关闭订单应答：status 为 success 时已关闭
    /// </summary>
    public class CancelOrderResponseModel
    {
        public CloseModel rsy_online_trade_close_response { get; set; }

        public class CloseModel
        {
            public string status { get; set; }
        }
    }

    /// <summary>
    /// 退款应答：status 为 success 时已退款
    /// </summary>
    public class RefundOrderResponseModel
    {
        public RefundModel rsy_online_trade_refund_response { get; set; }

        public class RefundModel
        {
            public string status { get; set; }

            public string status_msg { get; set; }
        }
    }
}
