using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entitys;
using Services.Dto.Deposit;

namespace Services.Interfaces
{
    /// <summary>
    /// 菜品寄存服务
    /// </summary>
    public interface IDepositService
    {
        /// <summary>
        /// 提交寄存
        /// </summary>
        /// <param name="dto">寄存信息</param>
        /// <returns>是否成功</returns>
        Task<bool> SubmitAsync(DepositSubmitDto dto);

        /// <summary>
        /// 寄存取出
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
