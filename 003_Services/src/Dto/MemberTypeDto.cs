/*
 * Member level: numeric Level with its display Name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class MemberTypeDto
    {
        public System.Guid Id { get; set; }

        public int Level { get; set; }

        public string Name { get; set; }
    }
}
