/*
 * Verification result: an int Result, a message, a code, and the verify and certificate ids.
 */
namespace Services.Dto;

public  class TuanGouVerifyDto
{
    public int Result { get; set; }
    
    public string Msg { get; set; }
    
        
    public string Code { get; set; }
    
    public string VerifyId { get; set; }
    
    public string CertificateId { get; set; }
 
}
