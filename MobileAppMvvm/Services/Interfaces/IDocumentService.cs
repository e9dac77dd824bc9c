/*
 * Contract for documents kept by the app: listing and loading them, and creating, adding and
 * removing documents and their items. It also changes an item's quantity, delivery code, location
 * or description, and sends a document. Documents are addressed by a string id and items by an
 * integer id. AddDocument takes a DocumentViewModel rather than a Document. Stock, item location
 * and description changes are asynchronous and cancellable.
 */
using CommonM.Models;
using MobileAppMvvm.ViewModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IDocumentService
    {
        Task<IEnumerable<Document>> GetDocuments(DocumentType type, string searchQuery = "");
        Task<Document> GetDocumentDetails(string docId);
        bool IsDocumentExist(string id);
        void AddDocument(DocumentViewModel document);
        Document CreateDocument(DocumentType type);
        void RemoveDocument(string documentId);
        void RemoveDocumentItem(string documentId, int documentItemId);
        Task SendDocument(string documentId);
        void DeductNumber(DocumentType type);
        void ChangeDocumentItemQuantity(int documentItemId, decimal val);
        void ChangeDocumentComment(string documentId, string comment);
        void SetCompleted(string id);
        void SetWarehouses(string id, string warehouseIn, string warehouseOut);
        Task UpdateArticleStockInDocument(string docId, string symbol, decimal stock, CancellationToken token);
        Task UpdateArticleStockInDocumentItem(int docItemId,decimal stock, CancellationToken token);
        void ChangeDocumentItemDeliveryCode(int documentItemId, ArticleDeliveryStock deliveryCode);
        Task ChangeDocumentItemLocation(int documentItemId,string location, CancellationToken token);
        Task ChangeDocumentItemDescription(int documentItemId, string description, CancellationToken token);
        void SetInvoiceId(string docId, string invoiceId);
    }
}
