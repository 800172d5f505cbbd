namespace Services.Dto;

public  class TuanGouFormPlatDto
{
   
    public string Name { get; set; }

    //哪个平台
    public int Type { get; set; }
}
