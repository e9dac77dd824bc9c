/*
 * An Article with a Quantity, as returned by IProxy.Complete and GetAdditionalServices.
 */
namespace CommonM.Models
{
    public class ArticleElement : Article
    {
        public decimal Quantity { get; set; }
    }
}
