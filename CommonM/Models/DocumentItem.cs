/*
 * One completed document line: article, quantity, delivery code and its expiry, price, discount
 * and description.
 */
using CommonM.Models;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CommonM.Models
{
    public class DocumentItem
    {
        public int Id { get; set; }
        public int PozycjaId { get; set; }        
        public string DocumentId { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
        public Article Article { get; set; }
        public string DeliveryCode { get; set; }
        public int DCDispositionID { get; set; }
        public string DeliveryExpirationDate { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Article must be set before this is called, or it throws; symbol A1, quantity 3 and unit
        /// kg give "A1 - skompletowano 3 kg".
        /// </summary>
        public override string ToString()
        {
            return this.Article.Symbol + " - skompletowano " + Quantity + " " + this.Article.UnitOfMeasure;
        }

    }
}
