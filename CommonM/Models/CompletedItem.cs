/*
 * Holds completed, not-completed and total quantities for one article and delivery code; nothing
 * here keeps QuantityAll equal to the other two added together.
 */
namespace CommonM.Models
{
    public class CompletedItem
    {
        public int Id { get; set; }
        public decimal QuantityCompleted { get; set; }
        public decimal QuantityNonCompleted { get; set; }
        public decimal QuantityAll { get; set; }
        public string ArticleSymbol { get; set; }
        public string ArticleName { get; set; }
        public string KodDostawy { get; set; }
    }
}
