/*
 * Describes one dish specification in the cart, with its cost, member price and basic price. Each
 * new instance starts with isSelete set to true.
 */
namespace Services.Dto.Orders
{
    /// <summary>
    /// 购物车中的菜品规格
    /// </summary>
    public class Specification
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public decimal Cost { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal BasicPrice { get; set; }
        public bool isSelete { get; set; } = true;
    }
}
