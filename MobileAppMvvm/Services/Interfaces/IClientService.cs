/*
 * Contract for syncing articles, contractors and orders, and for creating documents and articles
 * or updating locations with a LoginModel. It also returns lookup lists such as flags, warehouses,
 * branches, storages and completion statuses, and these come back synchronously. Several members
 * return void, including Login, CheckServerConnection and CheckSerialNumberAndSerialQuantity.
 * Because they return nothing, a caller learns of failure from them only through an exception or
 * changed state.
 */
using CommonM.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IClientService
    {
        Task GetArticlesDb(string warehouseName, bool isSyncOptionalDeliveryCode);
        Task GetContractorsDb();
        Task GetOrdersDb();
        Task<string> CreateDocument(Document document, LoginModel loginData, string RealizeAs = "");
        Task CreateArticle(string symbol, string name, string barcode, string groupId, string location, LoginModel loginData, string location2, string location3);
        Task EditArticle(string symbol, string name, string barcode, string groupId, string startSymbol, string location, LoginModel loginData, string location2, string location3, string optionalBarcode);
        Task UpdateLocation(string symbol, string location, LoginModel loginData);
        
        List<string> GetFlagNames();
        List<string> GetLocationsDescription();
        List<string> GetFlagsForSendDocument();
        List<string> GetWarehousesName();
        List<string> GetBranchesName();

        Task<List<ArticleStock>> GetAllStocks(string warehouseName);
        Task<List<ArticleStock>> GetAllStockForArticle(string articleSymbol);
        IEnumerable<string> GetArticleGroups();
        Task<decimal> GetStockForArticle(string id, string warehouseName);
        /// <summary>
        /// Looks up a group name by id; GetGroupId below does the reverse lookup.
        /// </summary>
        string GetGroupName(string id);
        string GetGroupId(string name);
        string GetProxyType();

        bool CheckFlagsAvailability();
        bool CheckFlagsForMobileAvailability();
        void Login(LoginModel loginData);
        void CheckServerConnection(string s);
        void GetUserMagName(LoginModel login);
        Task<List<string>> DownloadLabelToPrint(Article article);
        List<Storage> GetStoragesList();
        List<Warehosue> GetInventoryWarehouses();
        /// <summary>
        /// force defaults to false; the string result is whatever the implementation reports back.
        /// </summary>
        Task<string> AddUserLockedDocument(UserLockedDocument userLockedDocument, bool force = false);
        List<CompletationStatuses> GetCompletationStatuses();
        bool CheckAdminPassword(string password);
        /// <summary>
        /// Returns the raw image bytes for the article with this symbol.
        /// </summary>
        byte[] getItemImage(string symbol);
        void CheckSerialNumberAndSerialQuantity(string articleSymbol, decimal articleQuantity, string serialCode, string warehouseName);
    }
}
