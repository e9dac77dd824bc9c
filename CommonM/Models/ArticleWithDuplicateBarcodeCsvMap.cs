/*
 * Maps ArticleWithDuplicateBarcode properties to the CSV headers Identyfikator, Kod and Nazwa, so
 * files must use these exact header names.
 */
using CsvHelper.Configuration;

namespace CommonM.Models
{
    public class ArticleWithDuplicateBarcodeCsvMap : CsvClassMap<ArticleWithDuplicateBarcode>
    {
        public ArticleWithDuplicateBarcodeCsvMap()
        {
            Map(m => m.ArticleId).Name("Identyfikator");
            Map(m => m.ArticleBarcode).Name("Kod");
            Map(m => m.ArticleName).Name("Nazwa");
        }
    }
}
