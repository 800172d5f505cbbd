/*
 * Holds an Id and a Name for one reservation item.
 */
using Common.Enums;
using System;

namespace Services.Dto.Reserve
{
   public class ReserveDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
