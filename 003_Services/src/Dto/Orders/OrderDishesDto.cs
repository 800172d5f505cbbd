using System.Collections.Generic;
using System;
using Services.Dto.Dishes;
using System.Linq;

namespace Services.Dto.Orders
{
    public class OrderDishesDto
    {
        /// <summary>
        /// 订单菜品Id
        /// </summary>
        public Guid? OrderDishesId { get; set; }

        /// <summary>
        /// Temporary dishes are told apart by this Id; see GetIsTemporaryDishes.
        /// </summary>
        public Guid DishesId { get; set; }

        public string DishesName { get; set; }
        /// <summary>
        /// 菜品单价（如果菜品有多个规格，该字段表示选取的规格价格）
        /// </summary>
        public decimal DishesPrice { get; set; }
        /// <summary>
        /// 菜品原价（菜品原价，即菜品第一个规格的基础价）
        /// </summary>
        public decimal OriginalPrice { get; set; }

        /// <summary>
        /// 折扣类型（0：金额折扣、1：比率折扣）
        /// </summary>
        public int DiscountType { get; set; }

        /// <summary>
        /// 折扣值（当折扣类型为0时，此字段为菜品最终售价；当折扣类型为1时，此字段为菜品折扣率；）
        /// </summary>
        public decimal DiscountValue { get; set; }

        /// <summary>
        /// 是否退菜
        /// </summary>
        public bool IsReturn { get; set; } = false;
        /// <summary>
        /// 退菜金额
        /// </summary>
        public decimal RefundAmount { get; set; } = 0;
        /// <summary>
        /// 是否打包
        /// </summary>
        public bool IsPackage { get; set; }


        /// <summary>
        /// 口味做法Id
        /// </summary>
        public Guid? DishesProcessingId { get; set; }
        /// <summary>
        /// 口味做法名称
        /// </summary>
        public string DishesProcessingName { get; set; }

        /// <summary>
        /// 口味做法价格
        /// </summary>
        public decimal DishesProcessingPrice { get; set; }



        /// <summary>
        /// 菜品做法Id
        /// </summary>
        public Guid? DishesPracticeId { get; set; }

        /// <summary>
        /// 菜品做法名称
        /// </summary>
        public string DishesPracticeName { get; set; }

        /// <summary>
        /// 菜品做法价格
        /// </summary>
        public decimal DishesPracticesPrice { get; set; }

        /// <summary>
        /// 规格名称Id
        /// </summary>
        public Guid? DishesSpecificationId { get; set; }

        /// <summary>
        /// 规格名称名称
        /// </summary>
        public string DishesSpecificationName { get; set; }


        /// <summary>
        /// 规格列表
        /// </summary>
        public List<DishesSpecificationDto> Specifications = new List<DishesSpecificationDto>();

        /// <summary>
        /// 口味做法列表
        /// </summary>
        public List<DishesProcessingDto> DishesProcessing = new List<DishesProcessingDto>();
        

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// 创建人姓名
        /// </summary>
        public string CreatorBy { get; set; }

        /// <summary>
        /// 计算后菜品最终价格
        /// </summary>
        public decimal CalculatedPrice => CalculatePrice();

        /// <summary>
        /// Quantity ordered. CalculatedPrice is the price of one unit and does not multiply by
        /// this.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 菜品订单外键Id
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal BillAmount { get; set; } = 0M;

        /// <summary>
        /// 订单菜品组
        /// </summary>
        public string OrderDishesGroup { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 是否赠送(默认为false)
        /// </summary>
        public bool IsGive { get; set; }

        /// <summary>
        /// 是否串菜
        /// </summary>
        public bool IsCrossDishes { get; set; }

        /// <summary>
        /// 是否会员价
        /// </summary>
        public bool IsMemberPrice { get; set; }

        #region 套餐信息

        /// <summary>
        /// 套餐Id
        /// </summary>
        public System.Guid? PackageId { get; set; }

        /// <summary>
        /// 套餐菜品组Id
        /// </summary>
        public System.Guid? PackageDishesGroupId { get; set; }

        /// <summary>
        /// 计时收费时具体的开始时间
        /// </summary>
        public DateTime? JoinDate { get; set; }

        #endregion

        /// <summary>
        /// 计算菜品价格
        /// </summary>
        /// <returns></returns>
        public decimal CalculatePrice()
        {
            // Only the first specification is used. The list is expected to hold just the selected
            // one.
            DishesSpecificationDto specificationDto = this.Specifications.FirstOrDefault();

            // Fallback when no specification is attached.
            decimal price = this.OriginalPrice;

            // 获取选中的规格
            if (specificationDto != null)
            {
                //为了兼容移动端适合
                price = specificationDto.BasicPrice;
                // DishesPrice is overwritten here as a side effect, so reading CalculatedPrice
                // changes DishesPrice.
                this.DishesPrice = specificationDto.BasicPrice;
                if (IsMemberPrice)
                {
                    // With IsMemberPrice set, the member price replaces the basic price of the
                    // specification.
                    price = specificationDto.MemberPrice;
                    //为了兼容移动端适合
                    this.DishesPrice = specificationDto.MemberPrice;
                }
            }

            // A child dish inside a package is free. The package row itself, where PackageId
            // equals DishesId, keeps its price.
            if (this.PackageId != null && this.PackageId != this.DishesId && this.PackageId != Guid.Empty)
            {
                price = 0;
                this.DishesPrice = 0;
            }

            // Example: price 30 with Weight 0.75 gives 22.50. A null Weight counts as 1.
            if (IsWeigh)
            {
                // The practice and processing prices are added after weighing, so they are not
                // scaled by weight.
                price = Math.Round(price * (Weight ?? 1), 2);
            }

            // 折算口味和做法价格
            price += DishesPracticesPrice + this.DishesProcessing.Sum(x => decimal.Parse(x.Price));

            // 商品级折扣
            price = this.DiscountType == 1 ? price * (this.DiscountValue / 100M) : this.DiscountValue > 0 ? this.DiscountValue : price;

            // Type 1 is a percentage: 80 means 80%, so 50 becomes 40. Type 0 with a DiscountValue
            // sells at that value, so 50 with 45 gives 45; a DiscountValue of 0 is no discount.
            // decimal.Parse throws if any processing Price is not numeric.
            return price;
        }


        /// <summary>
        /// 是否临时菜
        /// </summary>
        public bool isTemporaryDishes => GetIsTemporaryDishes();

        /// <summary>
        /// Printer that receives this dish's kitchen ticket.
        /// </summary>
        public System.Guid? PrintDeviceId { get; set; }

        /// <summary>
        /// 是否称重
        /// </summary>
        public bool IsWeigh { get; set; }
        /// <summary>
        /// 称重重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 菜品单位
        /// </summary>
        public string DishesUnit { get; set; }
        /// <summary>
        /// 核销码
        /// </summary>
        public string GroupCouponVerifyId { get; set; }

        /// <summary>
        /// A dish counts as temporary when its Guid text starts with eight 1 digits.
        /// </summary>
        private bool GetIsTemporaryDishes()
        {
            return this.DishesId.ToString().StartsWith("11111111");
        }
    }
}
