using System;

namespace Services.Dto.DiningTable
{
    /// <summary>
    /// Dining table creation. The caller supplies Id and TenantId.
    /// </summary>
    public class DiningTableCreateDto
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 餐台区域Id
        /// </summary>
        public Guid DiningTableAreaId { get; set; }

        /// <summary>
        /// 餐台类型 0、餐厅 1、票务 2、自助
        /// </summary>
        public int DiningTableType { get; set; }

        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        public Guid TenantId { get; set; }
    }
}
