/*
 * Data of one document or order: header fields plus its lines in Items. App.xaml.cs maps it both
 * ways to DocumentViewModel, and DocumentsContext and OrdersContext store it as rows.
 */
using System;
using System.Collections.Generic;

namespace CommonM.Models
{
    /// <summary>
    /// A document of the app or an order from the back end, with its lines.
    /// </summary>
    public class Document
    {
        public string Id { get; set; }
        public DocumentType Type { get; set; }
        public DateTime Date { get; set; }
        public string ContractorId { get; set; }
        public string ContractorName { get; set; }
        public string Comment { get; set; }
        public string WarehouseIn { get; set; }
        public string WarehouseOut { get; set; }
        public string OriginalNumber { get; set; }
        public string InvoiceId { get; set; }
        public bool IsSent { get; set; }
        public bool IsCompleted { get; set; }
        public string ExtraField1 { get; set; }
        public string ExtraField2 { get; set; }
        public string CompletingOrInvoicingDate { get; set; }
        /// <summary>
        /// Both contexts store each line's Article as an owned copy inside the line's row, not as a
        /// link to the articles table.
        /// </summary>
        public ICollection<DocumentItem> Items { get; set; }
    }
}
