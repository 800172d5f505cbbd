namespace Services.Dto.Orders
{
    /// <summary>
    /// Cart item exactly as the client sends it. StartPrice, newPrice, reducePrice and
    /// DiscountValue are ints, so fractional amounts are lost, while the price parts are decimals.
    /// Count and cartNum both hold quantities. IsPackage and IsReturn are ints used as flags.
    /// Weight applies only when IsWeigh is true.
    /// </summary>
    public class CartDishesDto
    {
        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }
        
        /// <summary>
        /// 详情
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// 菜品分类Id
        /// </summary>
        public string DishesClassifyId { get; set; }
        
        /// <summary>
        /// 菜品做法选择列表
        /// </summary>
        public DishesPractice[] DishesPractices { get; set; }

        /// <summary>
        /// 菜品加工选择列表
        /// </summary>
        public DishesProcessing[] DishesProcessing { get; set; }

        /// <summary>
        /// 菜品单位
        /// </summary>
        public string DishesUnit { get; set; }
        
        /// <summary>
        /// 优惠类型
        /// </summary>
        public int DiscountType { get; set; }

        /// <summary>
        /// 优惠类型数值
        /// </summary>
        public int DiscountValue { get; set; }

        /// <summary>
        /// 菜品Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 是否套餐
        /// </summary>
        public int IsPackage { get; set; }

        /// <summary>
        /// 是否退菜
        /// </summary>
        public int IsReturn { get; set; }
        
        /// <summary>
        /// 是否销量控制
        /// </summary>
        public bool IsSaleQuantityControl{ get; set; }

        /// <summary>
        /// 菜品标签
        /// </summary>
        public object[] Labels { get; set; }

        /// <summary>
        /// 起订数量
        /// </summary>
        public int Minimum { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        public int MnemonicCode { get; set; }

        /// <summary>
        /// 菜品名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 菜品名
        /// </summary>
        public string DishesName { get; set; }
        
        /// <summary>
        /// 菜品规格名
        /// </summary>
        public string DishesSpecificationName { get; set; }

        /// <summary>
        /// 菜品叠加数量
        /// </summary>
        public int ProgressiveNum { get; set; }

        /// <summary>
        /// 菜品规格列表
        /// </summary>
        public Specification[] Specifications { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public int StartPrice { get; set; }

        /// <summary>
        /// 优惠后价格
        /// </summary>
        public int newPrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int cartNum { get; set; }

        /// <summary>
        /// 是否是加购商品
        /// </summary>
        public bool selected { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public int reducePrice { get; set; }

        /// <summary>
        /// 菜品价格
        /// </summary>
        public decimal DishesPrice { get; set; }

        /// <summary>
        /// 菜品加工价格
        /// </summary>
        public decimal DishesProcessingPrice { get; set; }

        /// <summary>
        /// 菜品做法价格
        /// </summary>
        public decimal DishesPracticesPrice { get; set; }

        /// <summary>
        /// 是否称重
        /// </summary>
        public bool IsWeigh { get; set; }

        /// <summary>
        /// 菜品称重重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
    /// <summary>
    /// Cooking style chosen in the cart. Id is a string here. isSelete defaults to true, so a
    /// practice that arrives without the flag counts as selected.
    /// </summary>
    public class DishesPractice
    {
        /// <summary>
        /// 做法Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 做法名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 变量类型 0、加价金额 1、减价金额 2、每份加X元
        /// </summary>
        public int VariationType { get; set; } = 0;

        /// <summary>
        /// 变量金额
        /// </summary>
        public decimal VariationPrice { get; set; }

        /// <summary>
        /// 菜品做法组
        /// </summary>
        public string DishesPracticeGroup { get; set; }

        /// <summary>
        /// 菜品做法组名
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 是否选择
        /// </summary>
        public bool isSelete { get; set; }=true;
    }
}
