/*
 * Handles number calling for paid custom-placed orders: it lists waiting or called orders, marks
 * an order as called, and calls an order found by its serial number. Both lookups use the same
 * filter: tenant, order type, paid status, a non-blank SerialNumber, and a paid time within the
 * OrderCallTimeoutTime setting. SearchCallAsync ends by calling SetStatusAsync, so both paths
 * share its announce-and-save step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto.OrderCall;
using Services.Interfaces;
using SqlSugar;

namespace Services
{
    public class OrderCallService : IOrderCallService
    {
        private readonly OrderInfoRepository _repository;
        private readonly SystemSettingRepository _systemSettingRepository;

        public OrderCallService(OrderInfoRepository repository, SystemSettingRepository systemSettingRepository)
        {
            _repository = repository;
            _systemSettingRepository = systemSettingRepository;
        }


        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="status">0：未叫号/1：已叫号</param>
        public async Task<List<OrderCallDto>> GetListAsync(int status)
        {

            var timeoutTimeSetting = await GetOrderCallTimeoutTime();
            // This is the fallback timeout in minutes when no OrderCallTimeoutTime setting exists.
            // A setting that is present must hold an integer, or int.Parse throws.
            var timeoutTime = 180;
            if (timeoutTimeSetting != null)
            {
                // Example: with a value of 30, an order paid at 12:00 is listed until 12:30; with
                // the default 180, it is listed until 15:00.
                timeoutTime = int.Parse(timeoutTimeSetting.Value);
            }
            
            //已经结账的快餐订单
            var list = await _repository.AsQueryable()
                .Includes(x => x.DiningTable)
                .Where(x => x.TenantId == YtSession.TenantId)
                .Where(x => (int)x.OrderType == (int)OrderType.CustomPlaceAnOrder)
                .Where(x => (int)x.Status == (int)OrderStatus.Paid)
                .Where(x => x.CallStatus == status)
                .Where(x => !string.IsNullOrWhiteSpace(x.SerialNumber))
                .Where(x => x.PaidDate.Value.AddMinutes(timeoutTime)>DateTime.Now)
                .OrderBy(x => x.SerialNumber)
                .ToListAsync();
            // Orders past the timeout drop out of both lists even if they were never called.
            return MapperUtil.GetMapper().Map<List<OrderCallDto>>(list);
        }

        /// <summary>
        /// 获取叫号过期时长
        /// </summary>
        private async Task<SystemSetting> GetOrderCallTimeoutTime()
        {
            // Loads every setting and picks the first one with this key in memory; null tells the
            // caller to use its default.
            return (await _systemSettingRepository.GetListAsync()).FirstOrDefault(x => x.Key == "OrderCallTimeoutTime");
        }



        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="status">0：未叫号/1：已叫号</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<bool> SetStatusAsync(string orderNo,int status)
        {
            var orderInfo = await _repository.GetInfoById(orderNo);
            // Only status 1 announces the call. Any other value, such as 0 to put an order back in
            // the waiting list, just saves CallStatus.
            if (status == 1)
            {
                var frequencySetting = await GetFrequencySetting(); //设置叫号频率
                var count = 1;
                if (frequencySetting != null)
                {
                    count = int.Parse(frequencySetting.Value);
                }

                // Each write sends the serial number once, so a frequency of 3 announces it three
                // times; a null SerialNumber is sent as an empty string.
                for (var i = 0; i < count; i++)
                {
                    await OrderCallChannelHelper.WriteAsync(orderInfo.SerialNumber ?? "");
                }
            }
            orderInfo.CallStatus = status;
            return await _repository.UpdateAsync(orderInfo);
        }
        
        /// <summary>
        /// 获取叫号频率
        /// </summary>
        private async Task<SystemSetting> GetFrequencySetting()
        {
            return (await _systemSettingRepository.GetListAsync()).FirstOrDefault(x => x.Key == "OrderCallFrequency");
        }

        /// <summary>
        /// 搜索使其叫号
        /// </summary>
        /// <param name="keyword"></param>
        public async Task<bool> SearchCallAsync(string keyword)
        {
            var timeoutTimeSetting = await GetOrderCallTimeoutTime();
            var timeoutTime = 180;
            if (timeoutTimeSetting != null)
            {
                timeoutTime = int.Parse(timeoutTimeSetting.Value);
            }
            
            //搜索
            keyword = keyword.PadLeft(4,'0');
            // The keyword is padded with leading zeros to four characters, so 7 searches for 0007,
            // while 12345 is left as it is. Only an uncalled (CallStatus 0), paid, unexpired order
            // with exactly that serial number can match.
            var order = await _repository.AsQueryable()
                .Includes(x => x.DiningTable)
                .Where(x => x.TenantId == YtSession.TenantId)
                .Where(x => (int)x.OrderType == (int)OrderType.CustomPlaceAnOrder)
                .Where(x => (int)x.Status == (int)OrderStatus.Paid)
                .Where(x=>x.CallStatus==0)
                .Where(x => !string.IsNullOrWhiteSpace(x.SerialNumber))
                .Where(x => x.SerialNumber==keyword)
                .Where(x => x.PaidDate.Value.AddMinutes(timeoutTime)>DateTime.Now)
                .FirstAsync(x=>x.SerialNumber==keyword);
            // A missing match is reported as a CustomException with code -1 instead of a false
            // result.
            if (order == null)
            {
                throw new CustomException("没有找到对应的流水号",-1);
            }
            return await SetStatusAsync(order.OrderNo, 1);
        }
    }
}
