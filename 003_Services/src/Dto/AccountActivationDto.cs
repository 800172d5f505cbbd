/*
 * Carries an activation code and a tenant id; ActivationAsync reads only Code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Common.Enums;

namespace Services.Dto
{
    public class AccountActivationDto
    {
        public System.Guid TenantId { get; set; }

        public System.Guid Code { get; set; }
    }
}
