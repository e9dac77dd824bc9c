/*
 * Contract for article operations: searching articles, reading stock by delivery code, creating
 * and editing articles, and reading article groups and per-warehouse stock. It also adds articles
 * to documents or orders and prints labels. All members except GetGroupName and
 * GetDefaultUnitOfMeasure are asynchronous. Stock and location updates take a CancellationToken,
 * so a caller can abandon them.
 */
using CommonM.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IArticleService
    {
        Task<IEnumerable<Article>> GetArticles(string searchQuery = "");
        Task<IEnumerable<ArticleDeliveryStock>> GetArticleDeliveryStocks(string articleSymbol = "");
        Task<IEnumerable<ArticleDeliveryStock>> GetArticleForDelivery(string deliveryCode);
        Task CreateArticle(string symbol, string name, string barcode, string groupId, string groupName, string location, string location2, string location3);
        /// <summary>
        /// Unlike CreateArticle, this takes a startSymbol next to symbol, plus an optionalBarcode.
        /// </summary>
        Task EditArticle(string symbol, string name, string barcode, string groupId, string startSymbol, string groupName, string location, string location2, string location3, string optionalBarcode);
        Task<Article> GetArticleByBarcode(string barcode);
        Task<List<ArticleGroup>> GetArticlesGroups();
        string GetGroupName(string GroupId);
        Task<Article> GetArticleForRefreshing(string barcode);
        Task UpdateArticleStock(string symbol, decimal stock, CancellationToken token);
        Task UpdateArticleLocation(string symbol, string location, CancellationToken token);
        Task<List<ArticleStock>> GetStocksForArticles(string warehouseName);
        Task<List<ArticleStock>> GetAllStockForArticle(string articleSymbol);
        Task<decimal> GetStockForArticle(string symbol, string warehouseName);
        /// <summary>
        /// The delivery stock argument is optional and defaults to null.
        /// </summary>
        Task AddArticleToDocument(string id, Article article, decimal quantity, ArticleDeliveryStock DeliveryCode = null);
        /// <summary>
        /// Both the delivery stock and pozycjaId are optional; pozycjaId defaults to zero.
        /// </summary>
        Task AddArticleToOrder(string id, Article article, decimal quantity, ArticleDeliveryStock deliveryStock = null, int pozycjaId = 0);
        string GetDefaultUnitOfMeasure(string symbol);
        Task PrintLabel(Article article);
    }
}
