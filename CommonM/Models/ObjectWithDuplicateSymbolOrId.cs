/*
 * A row of article id, symbol and name, mapped to CSV by ObjectWithDuplicateSymbolOrIdCsvMap.
 */
namespace CommonM.Models
{
    public class ObjectWithDuplicateSymbolOrId
    {
        public string ArticleId { get; set; }
        public string ArticleSymbol { get; set; }
        public string ArticleName { get; set; }
    }
}
