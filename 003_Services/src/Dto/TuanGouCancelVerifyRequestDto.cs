namespace Services.Dto;

/// <summary>
/// VerifyId matches the field of the same name in TuanGouVerifyDto.
/// </summary>
public  class TuanGouCancelVerifyRequestDto
{
    /// <summary>
    /// 验券核销ID
    /// </summary>
    public  string VerifyId { get; set; }
    
        
    /// <summary>
    /// 平台订单号
    /// </summary>
    public  string OrderNo { get; set; }
}
