using System;

namespace Services.Dto.DiningTable
{
    /// <summary>
    /// 桌台区域
    /// </summary>
    public class DiningTableAreaDto
    {
        /// <summary>
        /// 区域Id（与商户Id相同的为快餐区域）
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 商户Id
        /// </summary>
        public Guid TenantId { get; set; }
    }
}
