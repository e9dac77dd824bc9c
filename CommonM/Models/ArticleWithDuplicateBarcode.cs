/*
 * A row of article id, barcode and name, mapped to CSV by ArticleWithDuplicateBarcodeCsvMap.
 */
namespace CommonM.Models
{
    public class ArticleWithDuplicateBarcode
    {
        public string ArticleId { get; set; }
        public string ArticleBarcode { get; set; }
        public string ArticleName { get; set; }
    }
}
