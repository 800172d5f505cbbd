/*
 * A member row. Unlike most entities here it has no TenantId, and Sex and Level are stored as
 * plain integers.
 */
using Entitys.Extension;

namespace Entitys
{
    /// <summary>
    /// 会员
    /// </summary>
    public class Member : EntityBase
    {
        public string MemberNo { get; set; }
        public string RealName { get; set; }
        public string Phone { get; set; }
        public string Paasword { get; set; }
        public int Sex { get; set; }
        public string Birthday { get; set; }
        public int Level { get; set; }
        public string Remark { get; set; }
    }
}
