using Common.Enums;
using System.Collections.Generic;

namespace Services.Dto.Deposit
{
    /// <summary>
    /// New deposit. DayCount is the number of days the dishes are kept, and its sign is not checked
    /// here.
    /// </summary>
    public class DepositSubmitDto
    {

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 保管天数
        /// </summary>
        public int DayCount { get; set; }

        /// <summary>
        /// 寄存列表
        /// </summary>
        public List<DepositDishesDto> Dishes { get; set; }  
    }
}
