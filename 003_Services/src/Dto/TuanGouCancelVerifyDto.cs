/*
 * Declares a class in this namespace with no members.
 */
namespace Services.Dto;

public  class TuanGouCancelVerifyDto
{
   
}
