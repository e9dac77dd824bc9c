/*
 * Maps ObjectWithDuplicateSymbolOrId properties to the CSV headers Identyfikator, Symbol and
 * Nazwa, so files must use these exact header names.
 */
using CsvHelper.Configuration;

namespace CommonM.Models
{
    public class ObjectWithDuplicateSymbolOrIdCsvMap : CsvClassMap<ObjectWithDuplicateSymbolOrId>
    {
        public ObjectWithDuplicateSymbolOrIdCsvMap()
        {
            Map(m => m.ArticleId).Name("Identyfikator");
            Map(m => m.ArticleSymbol).Name("Symbol");
            Map(m => m.ArticleName).Name("Nazwa");
        }
    }
}
