/*
 * Connects group-buying coupons from an external service, reached through TuanGouServiceApi, to
 * local orders. PrepareAsync queries a coupon code or link and keeps only offers whose title and
 * price match an eligible dish of the order. VerifyAsync redeems coupons, records each
 * verification in OrderGroupCoupon, and links the verify ids to order dishes through
 * IOrderService. The cancel methods undo this work, but only after the service call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Enums;
using Entitys;
using Repositorys;
using Repository;
using Services.Dto;
using Services.Interfaces;

namespace Services
{
    public class TuanGouService:ITuanGouService
    {
        private readonly TuanGouServiceApi _tuanGouServiceApi;
        private readonly OrderGroupCouponRepository _orderGroupCouponRepository;
        private readonly IOrderService _orderService;
        
        public TuanGouService(TuanGouServiceApi tuanGouServiceApi,OrderGroupCouponRepository orderGroupCouponRepository,IOrderService orderService)
        {
            _tuanGouServiceApi = tuanGouServiceApi;
            _orderGroupCouponRepository = orderGroupCouponRepository;
            _orderService = orderService;
        }

        /// <summary>
        /// 团购列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<TuanGouPlatformDto>> ListAsync()
        {
            var request = new TuanGouPrepareRequestDto();
            // The list call sends an empty TuanGouPrepareRequestDto, passed as object.
            return await _tuanGouServiceApi.GetAsync<List<TuanGouPlatformDto>,object>("List",request);
        }

        /// <summary>
        /// 准备
        /// </summary>
        /// <param name="orderNo">订单号</param>
        /// <param name="code">券码或HTTP路径+参数</param>
        public async Task<List<TuanGouPrepareDto>> PrepareAsync(string orderNo,string code)
        {
            var request = new TuanGouPrepareRequestDto();

            // This is a case-sensitive substring test. A code containing http is fetched as a link
            // and reduced to its object_id value, which is sent as encryptedData; any other code
            // is sent as it is.
            if (code.Contains("http"))
            {
                var httpRequest = Utils.HttpRequest(code);
                request.encryptedData = GetObjectId(httpRequest.RequestMessage.RequestUri.PathAndQuery);
            }
            else
            {
                request.code = code;
            }
            
            var result =await _tuanGouServiceApi.GetAsync<List<TuanGouPrepareDto>,TuanGouPrepareRequestDto>("Prepare",request);
            var orderDishesList = await GetOrderDishesList(orderNo);
            var list = new List<TuanGouPrepareDto>();
            foreach (var item in orderDishesList)
            {
                // An offer matches a dish when its Title equals the dish name and CouponPayAmount
                // divided by 100 equals the dish price; for example, 2500 matches a dish priced
                // 25.
                var info = result.FirstOrDefault(x => x.Title == item.DishesName && item.DishesPrice==x.CouponPayAmount / 100);
                if (info != null)
                {
                    // The amounts are divided in place on the returned objects, so the caller
                    // receives the scaled values.
                    info.CouponPayAmount /= 100;
                    info.PayAmount /= 100;
                    list.Add(info);
                }
               
            }
            return list;
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="dto"></param>
        public async Task<List<TuanGouVerifyDto>> VerifyAsync(TuanGouVerifyRequestDto dto)
        {
            var result =await _tuanGouServiceApi.SendAsync<List<TuanGouVerifyDto>,TuanGouVerifyRequestDto>("Verify",dto);
            if (result.Any())
            {
                foreach (var item in result)
                {
                    // One OrderGroupCoupon row is stored for each returned verification, and every
                    // row carries the dish name and prices from the request.
                    await _orderGroupCouponRepository.InsertAsync(new OrderGroupCoupon
                    {
                        OrderNo = dto.OrderNo,
                        VerifyId = item.VerifyId,
                        DishesName = dto.DishesName,
                        DishesPrice = dto.DishesPrice,
                        CouponPayPrice = dto.CouponPayPrice
                    });
                }
                //写入订单详情
                var orderDishesList = await GetOrderDishesList(dto.OrderNo);
                // Dishes are chosen for linking by price alone and then paired with verifications
                // by position.
                var dishesList = orderDishesList.Where(x => x.DishesPrice == dto.DishesPrice).ToList();
                // The loop stops at the shortest of codes, results and matching dishes. With 3
                // codes, 2 results and 5 dishes, only the first 2 dishes get a verify id.
                for (int i = 0; i < dto.Codes.Length && i < result.Count && i < dishesList.Count; i++)
                {
                    await _orderService.SetOrderDishesGroupCoupons(dishesList[i].Id,result[i].VerifyId,ExternalPlatformType.小程序);
                }
            }

            
            return result;

        }

        /// <summary>
        /// 取消验证
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> CancelVerifyAsync(TuanGouCancelVerifyRequestDto dto)
        {
            var result=await _tuanGouServiceApi.SendAsync<bool,TuanGouCancelVerifyRequestDto>("Cancel", dto);
            if (result)
            {
                // Local removal runs only after the service reports success; a false result leaves
                // the coupon rows and dish links untouched.
                await _orderGroupCouponRepository.DeleteAsync(x => x.VerifyId == dto.VerifyId);
                await _orderService.CancelOrderDishesGroupCoupons(dto.VerifyId);
            }
            return result;
        }
        
        /// <summary>
        /// 批量取消验证
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<bool> BatchCancelVerifyAsync(TuanGouCancelVerifyRequestDto dto)
        {
            var result=await _tuanGouServiceApi.SendAsync<bool,TuanGouCancelVerifyRequestDto>("BatchCancel", dto);
            if (result)
            {
                // The coupons are read before the delete, so their VerifyIds are still available
                // to clear each dish link afterwards.
                var coupons = await _orderGroupCouponRepository.GetListAsync(x => x.OrderNo == dto.OrderNo);
                await _orderGroupCouponRepository.DeleteAsync(x => x.OrderNo == dto.OrderNo);
                foreach (var item in coupons)
                {
                    await _orderService.CancelOrderDishesGroupCoupons(item.VerifyId);
                }
            }
            
            return result;
        }

        /// <summary>
        /// 获取订单菜品列表
        /// </summary>
        private async Task<List<OrderDishes>> GetOrderDishesList(string orderNo)
        {
            var list=await _orderService.GetOrderDishesOriginalAsync(orderNo);
            // Returned dishes, given dishes, dishes already linked to a coupon, and discounted
            // dishes (DiscountType other than 0) are excluded from matching.
            return list.Where(x => !x.IsReturn && !x.IsGive && string.IsNullOrWhiteSpace(x.GroupCouponVerifyId) && x.DiscountType == 0).ToList();
        }

        /// <summary>
        /// 获取objectId
        /// </summary>
        /// <param name="str"></param>
        private string GetObjectId(string str)
        {
            //匹配规则，object_id=开头
            string pattern = @"object_id=([^&]*)";

            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(str, pattern);
            // Example: /a?object_id=abc&x=1 yields abc; a string without object_id yields an empty
            // string.
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            else
            {
                //找不到返回空字符串
                return string.Empty;
            }
        }

    }
}
