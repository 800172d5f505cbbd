using System;

namespace Services.Dto.Working
{
    /// <summary>
    /// Shift summary giving the start time, the settled orders and the items not yet handed over.
    /// </summary>
    public class WorkingSituationDto
    {

        /// <summary>
        /// 开始值班时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结算订单数量
        /// </summary>
        public int TotalSettlementOrderCount { get; set; }

        /// <summary>
        /// 未交接数量
        /// </summary>
        public int TotalNotTransferCount { get; set; }
    }
}
