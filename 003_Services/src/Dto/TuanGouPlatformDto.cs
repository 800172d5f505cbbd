/*
 * Platform entry: a display Name and an int Type saying which platform.
 */
namespace Services.Dto;

public  class TuanGouPlatformDto
{
   
    public string Name { get; set; }

    //哪个平台
    public int Type { get; set; }
}
