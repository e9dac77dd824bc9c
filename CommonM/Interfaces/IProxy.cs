/*
 * Defines the back-end contract for article, stock, document, contractor and flag operations, each
 * taking or returning the shared CommonM.Models types. Write operations such as CreateArticle,
 * EditArticle, UpdateLocation, NewDocument, CreateDocument and AddOrEditContractor take a
 * LoginModel, while most reads take only a warehouse name or nothing. Login and GetInstance also
 * take a LoginModel, and GetInstance returns an untyped object, the same type OrderImport accepts
 * as its instance argument. The interface extends IDisposable, so whoever creates an
 * implementation owns it and must dispose it.
 */
using CommonM.Enums;
using CommonM.Models;
using System;
using System.Collections.Generic;

namespace CommonM.Interfaces
{
    public interface IProxy : IDisposable
    {
        List<Article> GetArticles(string warehouseName);
        byte[] getImage(string symbol);
        List<ArticleElement> GetAdditionalServices();
        List<ArticleBarcode> GetArticleBarcodes();
        List<ArticleDeliveryStock> GetArticlesDeliveryStock(string warehouseName);

        /// <summary>
        /// location2 and location3 come after loginData in the parameter order, so positional
        /// callers must not place them next to location.
        /// </summary>
        void CreateArticle(
            string symbol,
            string name,
            string barcode,
            string groupId,
            string location,
            LoginModel loginData,
            string location2,
            string location3);

        /// <summary>
        /// Takes the first ten parameters of CreateDocument in the same order; CreateDocument adds
        /// user, flag, unit-of-measure, branch and serial-check options.
        /// </summary>
        string NewDocument(
            Document document,
            List<DocumentType> types,
            string warehouseName,
            string outWarehouseName,
            string RealizeAs,
            LoginModel loginData,
            bool realizeCompletion,
            bool CanAddedDeliveryCode,
            bool SeveCompletationState,
            bool canAddCompletedDateTime);

        /// <summary>
        /// Unlike CreateArticle, carries both symbol and startSymbol, and optionalBarcode comes
        /// last, after the extra locations.
        /// </summary>
        void EditArticle(
            string symbol,
            string name,
            string barcode,
            string groupId,
            string startSymbol,
            string location,
            LoginModel loginData,
            string location2,
            string location3,
            string optionalBarcode);

        /// <summary>
        /// Takes the article as a string id plus a warehouse name and returns a single decimal
        /// stock level.
        /// </summary>
        decimal GetStockForArticle(string id, string warehouseName);

        void CheckSerialNumberAndSerialQuantity(string articleSymbol, decimal articleQuantity, string serialCode, string warehouseName);

        /// <summary>
        /// timeSpan is a plain int with no unit in the signature; Field1 and Field2 are passed
        /// through as given.
        /// </summary>
        List<Document> GetOrders(
            List<DocumentType> types,
            Flag flag,
            string warehouseName,
            int timeSpan,
            bool IsSyncServicesInOrders,
            LoginModel loginModel,
            bool canGetDeliveryCodeWithOrder,
            bool Field1,
            bool Field2);

        List<ArticleStock> GetAllStocks(string warehouseName);
        /// <summary>
        /// Keyed by symbol, unlike GetStockForArticle, which takes an id.
        /// </summary>
        List<ArticleStock> GetAllStockForArticle(string symbol);
        IEnumerable<string> GetArticleGroups();
        string GetGroupName(string id);
        string GetGroupId(string name);
        void UpdateLocation(string symbol, string location, LoginModel loginData);
        List<string> GetWarehousesName();
        List<string> GetBranchesName();
        List<Contractor> GetContractors(bool SyncContractorsWithPerson);
        List<ContractorGroup> GetContractorGroups();
        IEnumerable<string> GetFlagNames(List<DocumentType> types);
        IEnumerable<string> GetFlagsForSendDocument(List<DocumentType> types);
        bool CheckFlagsAvailability();
        bool CheckFlagsForMobileAvailability();

        string CreateDocument(
            Document document,
            List<DocumentType> types,
            string warehouseName,
            string outWarehouseName,
            string RealizeAs,
            LoginModel loginData,
            bool realizeCompletion,
            bool canAddDeliveryCode,
            bool SeveCompletationState,
            bool canAddCompletedDateTime,
            bool AddCompletedUser,
            Flag DownloadDocumentFC,
            Flag DownloadDocumentNC,
            bool AddZeroPositionInRealiseFromZkZD,
            bool canAddDeliveryCodeToOrder,
            bool canUseUoMSale,
            bool canUseUoMPurchase,
            string branchName,
            bool NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery);

        void Login(LoginModel loginData);
        string GetUserMagName(LoginModel login);
        List<Storage> GetStoragesList();
        List<Warehosue> GetInventoryWarehouses();
        int OrderImport(Document document, Object instance);
        Object GetInstance(LoginModel loginData);
        List<CompletationStatuses> GetCompletationStatuses();
        List<ArticleGroup> GetArticlseGroups();
        List<ArticleElement> Complete(string articleId, string warehouseName);
        List<Document> GetDocumentstSQL(string numerZewnetrzny);
        ArticleElement GetArticleByCaseId(string numerZewnetrzny);
        string GetUniqueSymbol(string symbolComplete);
        Contractor AddOrEditContractor(Contractor contractor, LoginModel loginData);
    }
}
