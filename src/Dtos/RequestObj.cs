/*
 * Holds one weighing record, which ApiClient serializes to JSON under these property names and
 * posts to the quality-control server.
 */
namespace Get.Front.DalmeNix.Dtos
{
    /// <summary>
    /// The weighing record sent to the quality-control server.
    /// </summary>
    public class RequestObj
    {
        public double AssemblyChartsWeight { get; set; }

        public string CookingPlaceName { get; set; }

        public string CurrentDate { get; set; }

        public double CurrentWeight { get; set; }

        public string DishName { get; set; }

        public string GroupTerminalName { get; set; }

        /// <summary>
        /// Holds the kitchen item's Guid as text, which the tests compare with Id.ToString().
        /// </summary>
        public string KitchenItemGuid { get; set; }

        public decimal Price { get; set; }

        public string OrderNum { get; set; }

        public string Base64Img { get; set; }
    }
}
