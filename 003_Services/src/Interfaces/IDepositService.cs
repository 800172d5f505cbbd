using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entitys;
using Services.Dto.Deposit;

namespace Services.Interfaces
{
    /// <summary>
    /// 会员储值服务
    /// </summary>
    public interface IDepositService
    {
        /// <summary>
        /// 提交充值
        /// </summary>
        /// <param name="dto">在线充值订单</param>
        /// <returns>是否支付</returns>
        Task<bool> SubmitAsync(DepositSubmitDto dto);

        /// <summary>
        /// 储值退菜
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<bool> TakeOutAsync(DepositDishesTakeOutDto dto);

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>列表</returns>
        Task<List<DepositDto>> GetListAsync(DepositRequestDto request);

        /// <summary>
        /// 取回某个储值单个菜品组的余量
        /// </summary>
        /// <param name="depositId"></param>
        /// <param name="group"></param>
        /// <param name="dishesId"></param>
        /// <returns></returns>
        Task<int> CalculateOneResidueAsync(Guid depositId, Guid group, Guid dishesId);

        /// <summary>
        /// 计算余量
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<List<DepositDishes>> CalculateResidueAsync(Guid id);

        /// <summary>
        /// 取储值操作日志
        /// </summary>
        /// <param name="dto">请求参数</param>
        /// <returns></returns>
        Task<List<DepositDishesLogDetailDto>> GetDepositLogListAsync(DepositRequestDto dto);
    }
}
