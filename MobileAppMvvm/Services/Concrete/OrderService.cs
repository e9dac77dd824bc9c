using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonM.Models;
using Microsoft.EntityFrameworkCore;
using MobileAppMvvm.DAL;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// The orders downloaded to Orders.db and their completion: what is picked is kept in the
    /// order's local copy in Documents.db, and that copy is what goes to the server.
    /// </summary>
    public class OrderService : IOrderService
    {
        private readonly OrdersContext _ordersContext;
        private readonly DocumentsContext _documentsContext;
        private readonly IClientService _clientService;
        private readonly AppSettings _appSettings;

        public OrderService(OrdersContext ordersContext, DocumentsContext documentsContext, IClientService clientService, ISettingsService settingsService)
        {
            _ordersContext = ordersContext;
            _documentsContext = documentsContext;
            _clientService = clientService;
            _appSettings = settingsService.Get();
        }

        /// <summary>The orders of a type; an order with a local copy shows the copy's state.</summary>
        public Task<IEnumerable<Document>> GetOrders(DocumentType type, string searchQuery = "")
        {
            lock (_ordersContext)
                lock (_documentsContext)
                    return Task.FromResult<IEnumerable<Document>>(Orders(type, searchQuery));
        }

        private List<Document> Orders(DocumentType type, string searchQuery)
        {
            var orders = DocumentService.OfType(_ordersContext.Documents.AsNoTracking(), type, searchQuery);
            foreach (var order in orders)
            {
                var copy = _documentsContext.Documents.AsNoTracking().FirstOrDefault(d => d.Id == order.Id);
                if (copy == null)
                    continue;
                order.IsSent = copy.IsSent;
                order.IsCompleted = copy.IsCompleted;
                order.InvoiceId = copy.InvoiceId;
                order.Comment = copy.Comment;
            }
            return orders;
        }

        /// <summary>The pages read from the main thread and from workers: one at a time.</summary>
        public Task<Document> GetOrderDetails(string docId)
        {
            lock (_ordersContext)
                return Task.FromResult(_ordersContext.Documents.AsNoTracking().Include(d => d.Items).FirstOrDefault(d => d.Id == docId));
        }

        private static Task UpdateStock(DbContext context, IQueryable<DocumentItem> items, string docId, string symbol, decimal stock)
        {
            lock (context)
            {
                foreach (var item in items.Where(i => i.DocumentId == docId).ToList().Where(i => i.Article?.Symbol == symbol))
                    item.Article.Stock = stock;
                context.SaveChanges();
            }
            return Task.CompletedTask;
        }

        /// <summary>The stock of an article on the order's lines.</summary>
        public Task UpdateArticleStockInDocument(string docId, string symbol, decimal stock, CancellationToken token)
            => UpdateStock(_ordersContext, _ordersContext.Items, docId, symbol, stock);

        /// <summary>The stock of an article on the order's lines and on its local copy.</summary>
        public async Task UpdateArticleStockInOrderAndCopy(string docId, string symbol, decimal stock, CancellationToken token)
        {
            await UpdateArticleStockInDocument(docId, symbol, stock, token);
            await UpdateStock(_documentsContext, _documentsContext.Items, docId, symbol, stock);
        }

        /// <summary>
        /// Sends what was picked to the server as the logged-in user, realised as asked ("" for
        /// a plain send); then the order is removed or marked sent as the settings say.
        /// </summary>
        public async Task SendOrder(string orderId, string realizeAs)
        {
            Document copy;
            lock (_documentsContext)
                copy = _documentsContext.Documents.AsNoTracking().Include(d => d.Items).FirstOrDefault(d => d.Id == orderId)
                    ?? throw new Exception("Nie rozpoczęto kompletacji dokumentu " + orderId);
            var login = new LoginModel(_appSettings.Username, Encoding.UTF8.GetString(Convert.FromBase64String(_appSettings.Password)));
            await _clientService.CreateDocument(copy, login, realizeAs ?? "");
            if (_appSettings.RemoveCompletedDocumentAfterSent)
            {
                await RemoveOrder(orderId);
                return;
            }
            lock (_documentsContext)
            {
                _documentsContext.Documents.First(d => d.Id == orderId).IsSent = true;
                _documentsContext.SaveChanges();
            }
        }

        /// <summary>Removes the order and its local copy.</summary>
        public Task RemoveOrder(string orderId)
        {
            lock (_ordersContext)
            {
                var order = _ordersContext.Documents.Include(d => d.Items).FirstOrDefault(d => d.Id == orderId);
                if (order != null)
                {
                    _ordersContext.Items.RemoveRange(order.Items);
                    _ordersContext.Documents.Remove(order);
                    _ordersContext.SaveChanges();
                }
            }
            lock (_documentsContext)
            {
                var copy = _documentsContext.Documents.Include(d => d.Items).FirstOrDefault(d => d.Id == orderId);
                if (copy != null)
                {
                    _documentsContext.Items.RemoveRange(copy.Items);
                    _documentsContext.Documents.Remove(copy);
                    _documentsContext.SaveChanges();
                }
            }
            return Task.CompletedTask;
        }

        public Task<string> AddUserLockedDocument(UserLockedDocument userLockedDocument, bool force = false)
            => _clientService.AddUserLockedDocument(userLockedDocument, force);

        public Task<bool> IsOrderSent(string orderId)
        {
            lock (_documentsContext)
                return Task.FromResult(_documentsContext.Documents.AsNoTracking().Any(d => d.Id == orderId && d.IsSent));
        }
    }
}
