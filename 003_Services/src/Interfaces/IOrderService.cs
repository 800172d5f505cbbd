/*
 * Contract for the order lifecycle: submitting orders alone or onto a joined table, reading them
 * by order number or Guid, and changing their dishes, discounts, table and member. It also covers
 * settling, printing, and syncing OrderInfo and OrderDishes entities. Calls are keyed by a string
 * order number, a Guid or a DTO; submission returns a string, while settlement and dish-editing
 * calls report a bool.
 */
using Entitys;
using Services.Dto.DiningTable;
using Services.Dto.Orders;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IOrderService
    {
        /// <summary>
        /// Returns a string result rather than the bool the editing calls give;
        /// JoinTableOrderSubmitAsync takes the same SubmitOrderDto.
        /// </summary>
        Task<string> SubmitAsync(SubmitOrderDto dto);

        Task<string> JoinTableOrderSubmitAsync(SubmitOrderDto dto);

        Task<OrderInfo> GetInfoAsync(string orderNo);

        /// <summary>
        /// Returns the same OrderInfo entity as GetInfoAsync, but looks it up by Guid instead of
        /// the string order number.
        /// </summary>
        Task<OrderInfo> GetInfoByOrderIdAsync(Guid orderId);

        Task<List<OrderDishesDto>> GetOrderDishesAsync(string orderNo);

        Task<List<OrderDishesDto>> GetOrderDishesGroupAsync(string orderNo);

        Task<bool> ChangeOneDishesToNewOrderAsync(DishesChangeOrderBaseDto dto);

        /// <summary>
        /// remark defaults to the empty string, so callers may cancel with the order number alone.
        /// </summary>
        Task<bool> CancelOrderAsync(string orderNo, string remark = "");

        Task<bool> ReturnDishesAsync(ReturnDishesDto dto);

        Task<bool> SetCrossDishesStatusAsync(string orderNo, bool isCrossDishes);

        /// <summary>
        /// 菜品折扣
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SetDishesDiscountAsync(DishesDiscountParamDto dto);

        /// <summary>
        /// 取消菜品折扣
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> CancelDishesDiscountAsync(OrderBaseDto dto);

        /// <summary>
        /// 赠送菜品
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SetIsGiveAsync(SetDishesIsGiveDto dto);

        /// <summary>
        /// 更换餐桌
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="toDiningTableId"></param>
        /// <returns></returns>
        Task<bool> ChangeTableIdAsync(string orderNo, Guid toDiningTableId);
        /// <summary>
        /// 催单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> UrgeAsync(OrderBaseDto dto);
        /// <summary>
        /// 取消打包
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> CancelPackageAsync(OrderBaseDto dto);
        /// <summary>
        /// 批量加菜
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> BatchAddDishesAsync(AddDishesDto dto);
        /// <summary>
        /// 结账
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SettlementAsync(OrderSettlementDto dto);

        /// <summary>
        /// Takes only the base order DTO, unlike SettlementAsync, which needs an
        /// OrderSettlementDto.
        /// </summary>
        Task<bool> PreSettlementAsync(OrderBaseDto dto);

        Task<bool> PrintSettlementTicketAsync(OrderBaseDto dto);
        /// <summary>
        /// 快速生成最新订单创建统一下单订单结账并打印小票
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> QuickSettlementAsync(OrderSettlementDto dto);
        /// <summary>
        /// 合并订单
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> MergeOrderAsync(MergeOrderDto dto);
        /// <summary>
        /// 设置订单会员信息
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> SetOrderMemberAsync(SetOrderMemberDto dto);

        /// <summary>
        /// Same signature as IPaymentService.CheckPaymentStatusAsync: an order number string in, a
        /// bool out.
        /// </summary>
        Task<bool> CheckPaymentStatusAsync(string orderNo);

        Task<SettleAccountInfo> GetSettleAccountInfoAsync();

        Task<OrderInfoDto> GetOrderInfoAsync(string orderNo);

        /// <summary>
        /// Takes no input and returns a QuickOrderResultDto instead of the string that SubmitAsync
        /// returns.
        /// </summary>
        Task<QuickOrderResultDto> SubmitQuickAsync();

        Task<bool> ClearDishesAsync(string orderNo);

        /// <summary>
        /// Takes the OrderInfo entity itself, not a DTO; the dish variant below takes and returns
        /// lists of OrderDishes entities.
        /// </summary>
        Task<bool> SyncOrderInfoAsync(OrderInfo order);

        Task<List<OrderDishes>> SyncOrderDishesInfoAsync(List<OrderDishes> orderDishes);

        /// <summary>
        /// Returns a plain Task, so no success flag reaches the caller; SendPrintV2Async below has
        /// the identical signature.
        /// </summary>
        Task SendPrintAsync(List<OrderDishes> modelData, Common.Enums.TicketType ticketType);

        Task SendPrintV2Async(List<OrderDishes> modelData, Common.Enums.TicketType ticketType);

        Task<bool> SetOrderCustomNo(SetOrderCustomNoDto dto);

        Task<bool> BackoutOrderAsync(BackoutOrderDto dto);

        /// <summary>
        /// Links a coupon verify id and its ExternalPlatformType to one order-dish row by that
        /// row's Guid; CancelOrderDishesGroupCoupons takes only the verify id.
        /// </summary>
        Task<bool> SetOrderDishesGroupCoupons(Guid orderDishesId, string couponVerifyId, Common.Enums.ExternalPlatformType platformType);

        Task<bool> CancelOrderDishesGroupCoupons(string couponVerifyId);
        /// <summary>
        /// Returns OrderDishes entities rather than the OrderDishesDto list from
        /// GetOrderDishesAsync.
        /// </summary>
        Task<List<OrderDishes>> GetOrderDishesOriginalAsync(string orderNo);
    }
}
