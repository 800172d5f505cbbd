/*
 * Charges a customer's payment code at the counter through the payment API, then reports the paid
 * method and amount. UnifiedOrderAsync first sets the pay method from the code's leading digits
 * and sends the charge. When the trade is still in process, it polls GetPaymentDetailAsync until
 * the trade settles, and calls CancelOrderAsync if it never does. Failures reach the caller as
 * CustomException, and the charge, detail and cancel requests each carry the tenant id from
 * YtSession. CheckPaymentStatusAsync reads the order status from the local repository instead of
 * the API.
 */
using Common;
using Common.Enums;
using Common.Helper;
using Common.ServiceApi;
using Common.ServiceApi.RequestModel;
using Common.ServiceApi.ResponseModel;
using Repository;
using Services.Dto.Payment;
using Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace Services
{
    public class PaymentService : IPaymentService
    {
        private readonly OrderInfoRepository _orderRepository;
        private readonly PaymentApi _paymentApi;

        public PaymentService(OrderInfoRepository orderRepository, PaymentApi paymentApi)
        {
            _orderRepository = orderRepository;
            _paymentApi = paymentApi;
        }

        /// <summary>
        /// 统一下单(当面付)
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<UnifiedOrderResultDto> UnifiedOrderAsync(UnifiedOrderDto dto)
        {
            //设置付款方式
            SetPayMethod(dto);
            // PayMethod was filled in by SetPayMethod just above, which is why that call must come
            // first. OtherContent carries the current tenant id as a string.
            var unifiedOrderRes = await _paymentApi.UnifiedOrderAsync(new UnifiedOrderRequestModel()
            {
                OrderNo = dto.OrderNo,
                AuthCode = dto.AuthCode,
                PayMethod = dto.PayMethod,
                TotalAmount = dto.Amount,
                OtherContent=Convert.ToString(YtSession<Guid>.TenantId)
            });
           
            UnifiedOrderResultDto result = new UnifiedOrderResultDto();
            // A non-200 code fails at once with the API's message, or with a fixed retry prompt
            // when the message is null. Past this point, data and its barcodepay response are read
            // directly.
            if (unifiedOrderRes.code != 200)
            {
                throw new Common.CustomException(unifiedOrderRes.message ?? "操作错误,请刷新二维码重试!");
            }
            if (unifiedOrderRes.data.rsy_online_barcodepay_response.trade_status == "TRADE_PROCESS")
            {
                // Polls up to 40 times with a 500 ms pause before each query, so about 20 seconds
                // plus request time. A pay_state of 2 ends in failure and 1 ends in success. Any
                // other state, or a non-200 reply, keeps the loop going.
                for (int i = 0; i < 40; i++)
                {
                    await Task.Delay(500);
                    var onlineOrderResponse =
                        await GetPaymentDetailAsync(unifiedOrderRes.data.rsy_online_barcodepay_response.order_code, unifiedOrderRes.data.rsy_online_barcodepay_response.out_trade_no);
                    if (onlineOrderResponse.code == 200 && onlineOrderResponse.data.rsy_online_order_detail_response.pay_state == 2)
                    {
                        throw new Common.CustomException("支付失败或用户取消，请重新扫码!");
                    }
                    if (onlineOrderResponse.code == 200 && onlineOrderResponse.data.rsy_online_order_detail_response.pay_state == 1)
                    {
                        // On success, the transaction number and amount come from the original
                        // barcodepay response, not from the detail reply.
                        result.TransactionNo = unifiedOrderRes.data.rsy_online_barcodepay_response.order_code;
                        result.Amount = decimal.Parse(unifiedOrderRes.data.rsy_online_barcodepay_response.total_amount);
                        // The report line is the pay method and the amount joined by a comma. For
                        // example, method "1" with amount 12.50 gives "1,12.50".
                        await PaymentReportChannelHelper.WriteAsync($"{dto.PayMethod},{result.Amount}");
                        return result;
                    }
                }
                // Polling ran out without a final state, so the order is closed. Both outcomes
                // throw, and only a 200 reply whose status is "success" yields the cancelled
                // message.
                var cancelResponse = await CancelOrderAsync(unifiedOrderRes.data.rsy_online_barcodepay_response.order_code, unifiedOrderRes.data.rsy_online_barcodepay_response.out_trade_no);
                if (cancelResponse.code == 200 &&
                    cancelResponse.data.rsy_online_trade_close_response.status == "success")
                {
                    throw new Common.CustomException("支付已取消，请重新扫码!");
                }
                else
                {
                    throw new Common.CustomException("支付遇到问题，请重试!");
                }
            }
            else if (unifiedOrderRes.data.rsy_online_barcodepay_response.trade_status != "TRADE_SUCCESS")
            {
                // Any status other than in-process or success is reported as a failure with the
                // gateway's sub_msg.
                throw new Common.CustomException(unifiedOrderRes.data.rsy_online_barcodepay_response.sub_msg);
            }
            else if (unifiedOrderRes.data.rsy_online_barcodepay_response.trade_status == "TRADE_SUCCESS")
            {
                result.TransactionNo = unifiedOrderRes.data.rsy_online_barcodepay_response.order_code;
                result.Amount = decimal.Parse(unifiedOrderRes.data.rsy_online_barcodepay_response.total_amount);
                // A payment that succeeds at once, or during polling above, is written to the
                // payment report channel.
                string text =$"{dto.PayMethod},{result.Amount}";
                await PaymentReportChannelHelper.WriteAsync(text);
                return result;
            }

            return null;
        }

        /// <summary>
        /// 查询支付状态
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <returns></returns>
        public async Task<bool> CheckPaymentStatusAsync(string orderNo)
        {
            var order = await _orderRepository.GetInfoById(orderNo);
            
            // If GetInfoById returns null for an unknown order, the Status read fails. Any status
            // other than Paid is reported as still waiting on the customer, and the caller can
            // repeat the call.
            if (order.Status != OrderStatus.Paid)
            {
                // Throws instead of returning false, so the method only ever returns true.
                throw new CustomException("客户正在输入密码或验证身份中，您可重复此操作来获取最新支付状态!");
            }
            return true;
        }

        /// <summary>
        /// 支付详情
        /// </summary>
        /// <param name="order_code"></param>
        /// <param name="out_trade_no"></param>
        /// <returns></returns>
        public async Task<ServiceApiResponseModel<OnlineOrderDetailResponseModel>> GetPaymentDetailAsync(string order_code, string out_trade_no)
        {
            // Queries one order by both order_code and out_trade_no. shopdate is the server's
            // local current date as eight digits: year, month, day.
            return await _paymentApi.GetOrderDetailAsync(new PaymentOrderDetailModel()
            {
                order_code = order_code,
                out_trade_no = out_trade_no,
                shopdate = DateTime.Now.ToString("yyyyMMdd"),
                tenantId = YtSession<Guid>.TenantId
            });
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="order_code"></param>
        /// <param name="out_trade_no"></param>
        /// <returns></returns>
        public async Task<ServiceApiResponseModel<CancelOrderResponseModel>> CancelOrderAsync(string order_code, string out_trade_no)
        {
            // Uses the same request shape as the detail query, sent through CancelAsync.
            // UnifiedOrderAsync calls it once polling gives up.
            return await _paymentApi.CancelAsync(new CancelOrderModel()
            {
                order_code = order_code,
                out_trade_no = out_trade_no,
                shopdate = DateTime.Now.ToString("yyyyMMdd"),
                tenantId = YtSession<Guid>.TenantId
            });
        }

        /// <summary>
        /// Sets dto.PayMethod from the first two characters of AuthCode: prefixes 25 to 30 give
        /// "2", 10 to 19 give "1", and 62 gives "3". For example, a code starting "13" matches the
        /// second branch and sets "1". Any other prefix throws before an API call is made.
        /// </summary>
        private void SetPayMethod(UnifiedOrderDto dto)
        {
            if (dto.AuthCode.StartsWith("25") || dto.AuthCode.StartsWith("26") || dto.AuthCode.StartsWith("27")
                || dto.AuthCode.StartsWith("28") || dto.AuthCode.StartsWith("29") || dto.AuthCode.StartsWith("30"))
            {
                dto.PayMethod = "2";
            }
            else if (dto.AuthCode.StartsWith("10") || dto.AuthCode.StartsWith("11") || dto.AuthCode.StartsWith("12")
                || dto.AuthCode.StartsWith("13") || dto.AuthCode.StartsWith("14") || dto.AuthCode.StartsWith("15") || dto.AuthCode.StartsWith("16")
                || dto.AuthCode.StartsWith("17") || dto.AuthCode.StartsWith("18") || dto.AuthCode.StartsWith("19"))
            {
                dto.PayMethod = "1";
            }
            else if (dto.AuthCode.StartsWith("62"))
            {
                dto.PayMethod = "3";
            }
            else
            {
                throw new CustomException("您识别到的支付信息不正确，请重试！");
            }
        }
    }
}
