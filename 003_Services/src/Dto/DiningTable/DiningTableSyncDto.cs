using System;

namespace Services.Dto.DiningTable
{
    /// <summary>
    /// Table sync record, including the area name, which saves a separate lookup.
    /// </summary>
    public class DiningTableSyncDto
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
        /// 餐台区域名称
        /// </summary>
        public string DiningTableAreaName { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        public int MnemonicCode { get; set; }

        /// <summary>
        /// 容纳人数
        /// </summary>
        public int NumberDine { get; set; }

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
