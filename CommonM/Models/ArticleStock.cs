/*
 * One article's stock level and availability in one warehouse.
 */
namespace CommonM.Models
{
    public class ArticleStock
    {
        public string ArticleSymbol { get; set; }
        public decimal Stock { get; set; }
        public decimal Available { get; set; }
        public string WarehouseName { get; set; }
        public string WarehouseSymbol { get; set; }
        /// <summary>
        /// Warehouse Main, symbol MAG and stock 12 give "Main (MAG): 12"; Available is not shown.
        /// </summary>
        public override string ToString()
        {
            return this.WarehouseName + " (" + this.WarehouseSymbol + "): " + this.Stock;
        }
    }
}
