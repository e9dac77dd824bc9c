/*
 * Contract for orders, which are returned as Document objects. It covers listing and loading
 * orders, updating article stock, sending with a realize-as value, and removing. It also locks an
 * order for a user and reports whether an order was already sent.
 */
using CommonM.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IOrderService
    {
        Task<IEnumerable<Document>> GetOrders(DocumentType type, string searchQuery = "");
        Task<Document> GetOrderDetails(string docId);
        Task UpdateArticleStockInDocument(string docId, string symbol, decimal stock, System.Threading.CancellationToken token);
        Task UpdateArticleStockInOrderAndCopy(string docId, string symbol, decimal stock, System.Threading.CancellationToken token);
        Task SendOrder(string orderId, string realizeAs);
        Task RemoveOrder(string orderId);
        Task<string> AddUserLockedDocument(UserLockedDocument userLockedDocument, bool force = false);
        Task<bool> IsOrderSent(string orderId);
    }
}
