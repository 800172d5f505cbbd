using Services.Dto.Dishes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    /// <summary>
    /// 菜品相关服务
    /// </summary>
    public interface IDishesService
    {
        /// <summary>
        /// 获取在售菜品
        /// </summary>
        /// <param name="keyword">关键词：菜品名（模糊搜索）、助记码（模糊查询）</param>
        /// <param name="classifyId">分类Id</param>
        Task<List<DishesDto>> GetListAsync(string keyword, Guid? classifyId, Guid? memberId);

        /// <summary>
        /// 获取所有菜品（包含沽清的）
        /// </summary>
        /// <returns>菜品列表</returns>
        Task<List<DishesDto>> GetAllStatusDishesListAsync();

        /// <summary>
        /// 获取所有菜品分类
        /// </summary>
        /// <returns></returns>
        Task<List<DishesClassifyDto>> GetDishesClassifyAsync();

        /// <summary>
        /// 同步菜品
        /// <para>(PMS->POS)</para>
        /// </summary>
        /// <param name="dto">菜品</param>
        /// <returns></returns>
        Task<bool> SyncDishesAsync(DishesSyncDto dto);

        /// <summary>
        /// 同步分类
        /// <para>(PMS->POS)</para>
        /// </summary>
        /// <param name="dto">菜品分类</param>
        /// <returns></returns>
        Task<bool> SyncDishesClassifyAsync(DishesClassifyDto dto);

        /// <summary>
        /// 同步删除菜品
        /// <para>(PMS->POS)</para>
        /// </summary>
        /// <param name="ids">菜品Id</param>
        /// <returns></returns>
        Task<bool> SyncDeleteDishesAsync(List<Guid> ids);


        /// <summary>
        /// 同步删除菜品分类
        /// <para>(PMS->POS)</para>
        /// </summary>
        /// <param name="ids">菜品分类Id</param>
        /// <returns></returns>
        Task<bool> SyncDeleteDishesClassifyAsync(List<Guid> ids);

        /// <summary>
        /// 获取所有菜品
        /// </summary>
        /// <returns></returns>
        Task<List<DishesDto>> GetAllAsync();
        /// <summary>
        /// 根据ID列表查询
        /// </summary>
        /// <param name="dishes"></param>
        /// <returns></returns>
        Task<List<DishesDto>> GetListAsync(List<Guid> dishes);
        /// <summary>
        /// Ids are nullable, so callers can pass dish ClassifyIds straight through without
        /// filtering.
        /// </summary>
        Task<List<DishesClassifyDto>> GetDishesClassifyByIdsAsync(List<Guid?> ids);
    }
}
