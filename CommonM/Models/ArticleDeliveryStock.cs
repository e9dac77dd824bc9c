/*
 * Describes the stock held under one delivery of an article, with its code, document number,
 * dates, and total and available quantities.
 */
using System;

namespace CommonM.Models
{
    public class ArticleDeliveryStock
    {
        public int Id { get; set; }
        public string ArticleSymbol { get; set; }
        public string SubiektID { get; set; }
        public string Description { get; set; }
        public DateTime WarehauseDeliveryDate { get; set; }
        public string DocumentNumber { get; set; }
        public string DeliveryCode { get; set; }
        public string ExpirationDate { get; set; }
        public decimal DeliveryStock { get; set; }
        public decimal AvailableDeliveryStock { get; set; }
        public int WarehouseId { get; set; }

        public override string ToString()
        {
            // DocumentNumber PZ 1, DeliveryCode A1 and stocks 5 and 3 give "PZ 1: kod: A1 (stan:
            // 5, dost.: 3)"; decimals follow the current culture.
            string text = DocumentNumber + ": kod: " + DeliveryCode + " (stan: " + DeliveryStock.ToString() + ", dost.: " + AvailableDeliveryStock.ToString();
            // Only a null or empty ExpirationDate drops the exp part; whitespace still prints.
            if (!String.IsNullOrEmpty(this.ExpirationDate))
            {
                text += ", exp: " + this.ExpirationDate;
            }
            text += ")";
            return text;
        }
    }
}
