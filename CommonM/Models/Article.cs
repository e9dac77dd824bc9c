/*
 * Describes one article: symbol, name, barcode, three locations, base, sale and purchase units,
 * group, stock and image bytes.
 */
using System;

namespace CommonM.Models
{
    public class Article
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string PrimaryBarcode { get; set; }
        public string Location { get; set; }
        public string Location2 { get; set; }
        public string Location3 { get; set; }

        public string UnitOfMeasure { get; set; }
        public string UnitOfMeasureSale { get; set; }
        public decimal UoMSalePrec { get; set; }
        public string UnitOfMeasurePurchase { get; set; }
        public decimal UoMPurchasePrec { get; set; }

        /// <summary>
        /// GroupId is a string, while ArticleGroup.Id is an int.
        /// </summary>
        public string GroupId { get; set; }
        public decimal Stock { get; set; }
        public string Type { get; set; }
        public byte[] ImageByte { get; set; }

        public string SupplierSymbol { get; set; }

        /// <summary>
        /// These two descriptions are public fields, not properties, so code that reflects only
        /// over properties misses them.
        /// </summary>
        public string Location2Description;
        public string Location3Description;
    }
}
