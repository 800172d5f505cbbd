/*
 * Plain data holder for one processing option and its group, with id and price kept as strings.
 */
namespace Services.Dto.Orders
{
    public class DishesProcessing
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Price { get; set; }
        public string DishesProcessingGroup { get; set; }
        public string DishesProcessingGroupName { get; set; }
        /// <summary>
        /// New instances start out selected.
        /// </summary>
        public bool isSelete { get; set; } = true;
    }
}
