using Common.ServiceApi.ResponseModel;
using System;

namespace Services.Dto.PaymentMethod
{
    /// <summary>
    /// Type uses one code range for common methods and another for custom ones. The comment gives 9
    /// in both ranges, so code it as a pair with IsCustom.
    /// </summary>
    public class PaymentMethodDto
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 常用
        /// 1:现金支付，2:微信支付，3:团购支付，4:支付宝支付，5:银行卡支付，6:会员支付，7:免单支付
        /// 8：挂账，9：平台核销核销
        /// 自定义
        /// 9:现金支付，10:微信支付，11:支付宝支付，12:银行卡支付，13:会员支付
        /// 14:免单支付，15:挂账支付，16:平台核销支付（美团）
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Base图标
        /// </summary>
        public string IconBase { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 是否自定义
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// 点单端是否展示
        /// </summary>
        public bool IsClientDisplay { get; set; }

        /// <summary>
        /// 移动端点单端是否展示
        /// </summary>
        public bool IsMobileClientDisplay { get; set; }

        /// <summary>
        /// 是否允许开票
        /// </summary>
        public bool IsAllowMakeInvoice { get; set; }
        /// <summary>
        /// 是否赠送积分
        /// </summary>
        public bool IsGivePoint { get; set; }
        /// <summary>
        /// 手续费
        /// </summary>
        public decimal ProcedureRate { get; set; }
        /// <summary>
        /// 会员还款
        /// </summary>
        public bool IsRepayment { get; set; }
    }
}
