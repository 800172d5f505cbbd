/*
 * Empty base class with only a parameterless constructor and no state.
 */
namespace Services
{
    public class BaseService
    {
        public BaseService()
        {
        }
    }
}
