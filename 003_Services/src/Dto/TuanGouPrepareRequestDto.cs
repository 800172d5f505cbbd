/*
 * Carries the encryptedData and code strings exactly as the caller gives them.
 */
namespace Services.Dto;

public class TuanGouPrepareRequestDto
{
    public  string encryptedData { get; set; }
    
    public  string code  { get; set; }
}
