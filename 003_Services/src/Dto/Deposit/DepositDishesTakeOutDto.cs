/*
 * Wraps a list of dish take-out entries; the list starts null until assigned.
 */
using Common.Enums;
using System.Collections.Generic;

namespace Services.Dto.Deposit
{
    public class DepositDishesTakeOutDto
    {
        /// <summary>
        /// 菜品列表
        /// </summary>
        public List<DepositDishesTakeOutInfoDto> Dishes { get; set; }
    }
}
