namespace Services.Dto;

/// <summary>
/// verifyToken is lower camel case here, but VerifyToken in TuanGouVerifyRequestDto. Property names
/// become the JSON names.
/// </summary>
public  class TuanGouPrepareDto
{
    /// <summary>
    /// 验券token
    /// </summary>
    public  string verifyToken { get; set; }
    
    /// <summary>
    /// 团购名称
    /// </summary>
    public  string Title { get; set; }
    
    /// <summary>
    /// 团购Id
    /// </summary>
    public  string SkuId { get; set; }
    /// <summary>
    /// 团购优惠金额
    /// </summary>
    public  decimal CouponPayAmount { get; set; }
    
    /// <summary>
    /// 实付金额
    /// </summary>
    public  decimal PayAmount { get; set; }
    
    /// <summary>
    /// 劵码
    /// </summary>
    public  string CertificateId { get; set; }
    
    /// <summary>
    /// 参数
    /// </summary>
    public  string EncryptedCode { get; set; }
    
}
