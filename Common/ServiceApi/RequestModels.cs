/*
 * Request bodies for PaymentApi, serialized by Newtonsoft with the property names as written,
 * which is why some of them are snake_case. Amounts are strings rather than numbers.
 */
using System;

namespace Common.ServiceApi.RequestModel
{
    /// <summary>
    /// 统一下单
    /// </summary>
    public class UnifiedOrderRequestModel
    {
        public string OrderNo { get; set; }

        /// <summary>付款码</summary>
        public string AuthCode { get; set; }

        /// <summary>1、2、3：钱包类型</summary>
        public string PayMethod { get; set; }

        /// <summary>
        /// A string, so the caller fixes its decimal format before sending.
        /// </summary>
        public string TotalAmount { get; set; }

        /// <summary>商户 Id</summary>
        public string OtherContent { get; set; }
    }

    /// <summary>
    /// 支付详情查询
    /// </summary>
    public class PaymentOrderDetailModel
    {
        public string order_code { get; set; }

        public string out_trade_no { get; set; }

        /// <summary>yyyyMMdd</summary>
        public string shopdate { get; set; }

        /// <summary>
        /// The only field that is not a string; it is serialized as a Guid string.
        /// </summary>
        public Guid tenantId { get; set; }
    }

    /// <summary>
    /// 关闭订单
    /// </summary>
    public class CancelOrderModel : PaymentOrderDetailModel
    {
    }

    /// <summary>
    /// 退款
    /// </summary>
    public class RefundOrderRequestModel
    {
        public string RefundAmount { get; set; }

        public string OrderNo { get; set; }

        public string RefundReason { get; set; }

        /// <summary>支付网关的交易号（order_code）</summary>
        public string TransactionNo { get; set; }

        public Guid TenantId { get; set; }
    }
}
