/*
 * Exposes the warehouse operations as a WCF service contract, mostly mirroring IProxy but adding
 * device-side calls such as IsConnectedToServer, GetProxyType, downloadLabelToPrint,
 * AddUserLockedDocument and CheckAdminPassword. Operations marked WebGet answer HTTP GET and bind
 * query-string variables from their UriTemplate to parameters by name, while WebInvoke operations
 * default to POST. The WebGet operations return Stream, so the implementation writes the response
 * body itself instead of letting WCF serialize a result. Operations marked only with
 * OperationContract have no URI template of their own.
 */
using CommonM.Enums;
using CommonM.Models;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CommonM.Interfaces
{
    [ServiceContract]
    public interface IService
    {
        /// <summary>
        /// Returns the article list as a raw stream; isSyncOptionalDeliveryCode has no counterpart
        /// in IProxy.GetArticles.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "articles?warehouseName={warehouseName}&isSyncOptionalDeliveryCode={isSyncOptionalDeliveryCode}")]
        System.IO.Stream getArticles(string warehouseName, Boolean isSyncOptionalDeliveryCode);

        /// <summary>
        /// Returns the image as a serialized byte array rather than a stream, and has no web
        /// template.
        /// </summary>
        [OperationContract]
        byte[] getItemImage(string symbol);

        /// <summary>
        /// Each {name} in the template must match a parameter name; renaming either side breaks the
        /// binding.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "complete?warehouseName={warehouseName}&isSyncOptionalDeliveryCode={isSyncOptionalDeliveryCode}&symbolComplete={symbolComplete}&numerZewnetrzny={numerZewnetrzny}")]
        System.IO.Stream getCompleteBySymbol(string warehouseName, Boolean isSyncOptionalDeliveryCode, string symbolComplete, string numerZewnetrzny);

        [OperationContract]
        [WebGet(UriTemplate = "additionalServices?numerZewnetrzny={numerZewnetrzny}")]
        System.IO.Stream getAdditionalServices(string numerZewnetrzny);

        /// <summary>
        /// Parameters keep the order of IProxy.GetOrders, so an implementation can forward them one
        /// to one.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "orders?types={types}&flag={flag}&warehouseName={warehouseName}&timeSpan={timeSpan}&IsSyncServicesInOrders={IsSyncServicesInOrders}&loginModel={loginModel}&canGetDeliveryCodeWithOrder={canGetDeliveryCodeWithOrder}&Field1={Field1}&Field2={Field2}")]
        System.IO.Stream getOrders(List<DocumentType> types, Flag flag, string warehouseName, int timeSpan, bool IsSyncServicesInOrders, LoginModel loginModel, bool canGetDeliveryCodeWithOrder, bool Field1, bool Field2);

        [OperationContract]
        [WebGet(UriTemplate = "contractors?SyncContractorsWithPerson={SyncContractorsWithPerson}")]
        System.IO.Stream getContractors(bool SyncContractorsWithPerson);

        /// <summary>
        /// Unlike getContractors, takes no parameters and uses a fixed template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "contractorsList")]
        System.IO.Stream getContractorsList();

        /// <summary>
        /// The response format is JSON even though the method returns nothing; parameters match
        /// IProxy.CreateArticle one for one.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "createArticle", ResponseFormat = WebMessageFormat.Json)]
        void CreateArticle(string symbol,
            string name,
            string barcode,
            string groupId,
            string location,
            LoginModel loginData,
            string location2,
            string location3);

        [OperationContract]
        [WebInvoke(UriTemplate = "editArticle", ResponseFormat = WebMessageFormat.Json)]
        void EditArticle(string symbol,
            string name,
            string barcode,
            string groupId,
            string startSymbol,
            string location,
            LoginModel loginData,
            string location2,
            string location3,
            string optionalBarcode);

        [OperationContract]
        [WebInvoke(UriTemplate = "updateLocation", ResponseFormat = WebMessageFormat.Json)]
        void UpdateLocation(string symbol, string location, LoginModel loginData);

        [OperationContract]
        [WebInvoke(UriTemplate = "checkSerialNumberAndSerialQuantity", ResponseFormat = WebMessageFormat.Json)]
        void CheckSerialNumberAndSerialQuantity(string articleSymbol, decimal articleQuantity, string serialCode, string warehouseName);

        /// <summary>
        /// Same parameters as IProxy.CreateDocument except MobileDeviceId, inserted after
        /// AddZeroPositionInRealiseFromZkZD, so forwarding must drop or reposition it. Its template
        /// is documents, one letter apart from NewDocument's document.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "documents", ResponseFormat = WebMessageFormat.Json)]
        string createDocument(Document document, List<DocumentType> types, string warehouseName,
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
            string MobileDeviceId,
            bool canAddDeliveryCodeToOrder,
            bool canUseUoMSale,
            bool canUseUoMPurchase,
            string branchName,
            bool NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery);


        /// <summary>
        /// force is a plain flag sent alongside the lock record; the string result is returned as
        /// JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "addUserLockedDocument", ResponseFormat = WebMessageFormat.Json)]
        string AddUserLockedDocument(UserLockedDocument userLockedDocument, bool force);

        /// <summary>
        /// Returns List&lt;string&gt; where IProxy.GetFlagNames returns IEnumerable&lt;string&gt;,
        /// so a forwarding implementation must materialize the sequence.
        /// </summary>
        [OperationContract]
        List<string> GetFlagNames(List<DocumentType> types);

        [OperationContract]
        List<string> GetFlagsForSendDocument(List<DocumentType> types);

        [OperationContract]
        List<string> GetWarehousesName();

        [OperationContract]
        List<string> GetBranchesName();

        [OperationContract]
        IEnumerable<string> GetArticleGroups();

        [OperationContract]
        decimal GetStockForArticle(string id, string warehouseName);

        [OperationContract]
        List<string> GetLocationsDescription();

        [OperationContract]
        List<ArticleStock> GetAllStocks(string warehouseName);

        [OperationContract]
        List<ArticleStock> GetAllStockForArticle(string articleSymbol);

        [OperationContract]
        string GetGroupName(string id);

        [OperationContract]
        bool CheckFlagsAvailability();

        [OperationContract]
        bool CheckFlagsForMobileAvailability();

        [OperationContract]
        string GetGroupId(string name);

        /// <summary>
        /// Adds mobileVersion to IProxy.Login, which takes only the LoginModel.
        /// </summary>
        [OperationContract]
        void Login(LoginModel loginData, string mobileVersion);

        [OperationContract]
        string GetUserMagName(LoginModel login);        

        [OperationContract]
        bool IsConnectedToServer();

        /// <summary>
        /// Returns a string, not ProxyTypeEnum.
        /// </summary>
        [OperationContract]
        string GetProxyType();

        [OperationContract]
        List<string> downloadLabelToPrint(Article article);

        [OperationContract]
        List<Storage> GetStoragesList();

        [OperationContract]
        List<Warehosue> GetInventoryWarehouses();

        /// <summary>
        /// Uses XML responses, unlike createDocument's JSON; parameters match IProxy.NewDocument in
        /// order.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "document", ResponseFormat = WebMessageFormat.Xml)]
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

        [OperationContract]
        List<CompletationStatuses> GetCompletationStatuses();

        /// <summary>
        /// No ResponseFormat is set, so WCF falls back to its XML default.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "uniqueSymbol")]
        string GetUniqueSymbol(string symbolComplete);

        /// <summary>
        /// Carries no web attribute, unlike the other write operations, and returns the resulting
        /// Contractor.
        /// </summary>
        [OperationContract]
        Contractor AddOrEditContractor(Contractor contractor, LoginModel loginData);

        /// <summary>
        /// Checks the given password against the admin password, which never leaves the server.
        /// </summary>
        [OperationContract]
        bool CheckAdminPassword(string password);
    }
}
