namespace Services.Dto;

/// <summary>
/// 验券
/// </summary>
public  class TuanGouVerifyRequestDto
{
    /// <summary>
    /// 平台订单号
    /// </summary>
    public  string OrderNo { get; set; }
    
    /// <summary>
    /// 团购名称
    /// </summary>
    public  string DishesName { get; set; }

    /// <summary>
    /// 验券token
    /// </summary>
    public  string VerifyToken { get; set; }
    
    
    /// <summary>
    /// 门店Id
    /// </summary>
    public  string ShopId { get; set; }
        
    /// <summary>
    /// Several coupon codes can be verified in one request.
    /// </summary>
    public  string[] Codes { get; set; }
    
    /// <summary>
    /// 商品价格
    /// </summary>
    public  decimal DishesPrice { get; set; }
        
    /// <summary>
    /// 团购实际消费金额
    /// </summary>
    public  decimal CouponPayPrice { get; set; }
}
