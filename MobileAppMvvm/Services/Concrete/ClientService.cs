/*
 * Reaches a remote IService contract over BasicHttpBinding, building a new channel on every call
 * from the server address, port and timeout held in the shared AppSettings. Login first probes the
 * internal address, then the external one, and stores whichever answers as CurrentServerAddress;
 * GetClient refuses to work until that address is set. The three Get...Db methods stream database
 * files built by the server into the local application data folder and then record their
 * synchronization time in settings. Most other public methods forward a single call to a fresh
 * channel, and some pass along the list of document types enabled for synchronization.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using CommonM.Interfaces;
using CommonM.Models;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;

namespace MobileAppMvvm.Services.Concrete
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// Settings instance obtained once from the settings service. Methods here call Read on it
        /// before use, and call Save after changing a sync time, the current server address or
        /// MagName.
        /// </summary>
        private readonly AppSettings _appSettings;
        /// <summary>
        /// Folder that holds Articles.db, Contractors.db and Orders.db. File.Create truncates any
        /// earlier copy, so each download fully replaces the previous file.
        /// </summary>
        private static readonly string AppDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public ClientService(ISettingsService settingsService)
        {
            // Settings are read once at construction; GetClient, GetClientToTest, Login and
            // GetUserMagName read them again before each use.
            this._appSettings = settingsService.Get();
            AppSettings settings = this._appSettings;
            settings.Read();
        }

        /// <summary>
        /// Builds the channel used by nearly every public method. A new ChannelFactory and channel
        /// are created on each call, so a changed address, port or timeout takes effect on the next
        /// call.
        /// </summary>
        private IService GetClient()
        {
            AppSettings appSettings = this._appSettings;
            appSettings.Read();
            // Fails until a server has been chosen. CheckServerConnection, which Login calls, sets
            // this address after a successful probe.
            if (string.IsNullOrEmpty(this._appSettings.CurrentServerAddress))
            {
                throw new Exception("Brak ustawionego serwera");
            }
            // Timeout is taken in seconds and applied to all four phases. For example, a value of
            // 30 gives 30-second open, send, receive and close limits.
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding
            {
                ReceiveTimeout = TimeSpan.FromSeconds(this._appSettings.Timeout),
                CloseTimeout = TimeSpan.FromSeconds(this._appSettings.Timeout),
                OpenTimeout = TimeSpan.FromSeconds(this._appSettings.Timeout),
                SendTimeout = TimeSpan.FromSeconds(this._appSettings.Timeout)
            };
            ClientService.ApplyTransportSecurity(basicHttpBinding, this._appSettings.CurrentServerAddress);
            if (ClientService.StartsWithHttp(this._appSettings.CurrentServerAddress))
                return new ChannelFactory<IService>(binding: basicHttpBinding, remoteAddress: new EndpointAddress(string.Format("{0}:{1}", this._appSettings.CurrentServerAddress, this._appSettings.ServerPort))).CreateChannel();
            else
                return new ChannelFactory<IService>(binding: basicHttpBinding, remoteAddress: new EndpointAddress(string.Format("http://{0}:{1}", this._appSettings.CurrentServerAddress, this._appSettings.ServerPort))).CreateChannel();
        }

        public static bool StartsWithHttp(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private static void ApplyTransportSecurity(BasicHttpBinding binding, string address)
        {
            if (address != null && address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
        }

        /// <summary>
        /// Builds a probe channel for an address that is not yet stored. It uses fixed 5-second
        /// timeouts instead of the Timeout setting, so a dead server is detected quickly.
        /// </summary>
        private IService GetClientToTest(string serverAdress)
        {
            AppSettings appSettings = this._appSettings;
            appSettings.Read();
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding
            {
                ReceiveTimeout = TimeSpan.FromSeconds(5.0),
                CloseTimeout = TimeSpan.FromSeconds(5.0),
                OpenTimeout = TimeSpan.FromSeconds(5.0),
                SendTimeout = TimeSpan.FromSeconds(5.0)
            };
            ClientService.ApplyTransportSecurity(basicHttpBinding, serverAdress);
            if (System.Net.IPAddress.TryParse(serverAdress, out var _) || !ClientService.StartsWithHttp(serverAdress))
            {
                if (ClientService.StartsWithHttp(serverAdress))
                    return new ChannelFactory<IService>(binding: basicHttpBinding, remoteAddress: new EndpointAddress(string.Format("{0}:{1}", serverAdress, this._appSettings.ServerPort))).CreateChannel();
                else
                    return new ChannelFactory<IService>(binding: basicHttpBinding, remoteAddress: new EndpointAddress(string.Format("http://{0}:{1}", serverAdress, this._appSettings.ServerPort))).CreateChannel();
            }
            else
                return new ChannelFactory<IService>(binding: basicHttpBinding, remoteAddress: new EndpointAddress(string.Format("{0}:{1}", serverAdress, this._appSettings.ServerPort))).CreateChannel();
        }

        /// <summary>
        /// Downloads the article database for one warehouse into Articles.db, then stamps
        /// LastSynchronizationArticles.
        /// </summary>
        public async Task GetArticlesDb(string warehouseName, bool isSyncOptionalDeliveryCode)
        {
            MobileAppMvvm.Services.Concrete.ClientService sender = this;
            IService client = sender.GetClient();
            // The response stream stays open until the copy ends, and the file is closed before
            // the settings are saved.
            using (Stream db = client.getArticles(warehouseName, isSyncOptionalDeliveryCode))
            {
                using (FileStream outputStream = File.Create(Path.Combine(MobileAppMvvm.Services.Concrete.ClientService.AppDirectory, "Articles.db")))
                    await sender.WriteDbStream(db, outputStream);
            }
            AppSettings settings = sender._appSettings;
            // This is reached only after the copy succeeds. An exception from the server or from
            // the write leaves the previous sync time unchanged.
            settings.LastSynchronizationArticles = DateTime.Now;
            settings.Save();
        }

        /// <summary>
        /// Same flow as GetArticlesDb, writing Contractors.db. The server is told whether to
        /// include contact persons through SyncContractorsWithPerson.
        /// </summary>
        public async Task GetContractorsDb()
        {
            MobileAppMvvm.Services.Concrete.ClientService sender = this;
            IService client = sender.GetClient();
            using (Stream db = client.getContractors(_appSettings.SyncContractorsWithPerson))
            {
                using (FileStream outputStream = File.Create(Path.Combine(MobileAppMvvm.Services.Concrete.ClientService.AppDirectory, "Contractors.db")))
                    await sender.WriteDbStream(db, outputStream);
            }
            AppSettings settings = sender._appSettings;
            settings.LastSynchronizationContractors = DateTime.Now;
            settings.Save();
        }

        /// <summary>
        /// Downloads Orders.db filtered by the enabled document types, a flag, the warehouse, a day
        /// range and other order options, then stamps LastSynchronizationOrders.
        /// </summary>
        public async Task GetOrdersDb()
        {
            MobileAppMvvm.Services.Concrete.ClientService sender = this;
            // A separate AppSettings instance supplies the order options, while the credentials,
            // the document types and the sync timestamp use the shared _appSettings.
            AppSettings sett = new AppSettings();
            AppSettings settings = sett;
            settings.Read();
            // The stored password is Base64 text over UTF-8 bytes and is decoded here before being
            // sent. A value that is not valid Base64 makes Convert.FromBase64String throw before
            // any server call.
            LoginModel login = new LoginModel(sender._appSettings.Username, Encoding.UTF8.GetString(Convert.FromBase64String(sender._appSettings.Password)));
            // The configured flag is the default; it is replaced only for the BaselinkerProxy type
            // when image import is on.
            Flag flag = sett.DownloadDocumentWithFlag;
            if (sett.ProxyType == "BaselinkerProxy")
            {
                if (sett.BsImportImages)
                {
                    // The limit falls back to 5 unless a positive limit is set. For example,
                    // BsMaxImportOrders 0 keeps 5, and 12 uses 12.
                    int maxImportOrders = 5;
                    if (sett.BsMaxImportOrders > 0)
                        maxImportOrders = sett.BsMaxImportOrders;
                    // The flag name carries a JSON option instead of a real flag name. With a
                    // limit of 12 it reads {"get_images_for_order_item":"12"}, and Id is 0.
                    string name = "{\"get_images_for_order_item\":\"" + maxImportOrders.ToString() + "\"}";
                    flag = new Flag()
                    {
                        Id = 0,
                        Name = name
                    };
                }
            }
            IService client = sender.GetClient();
            using (Stream orders = client.getOrders(sender.GetDocumentTypes(), flag, sett.MagName, sett.SynchronizeFromDays, sett.IsSyncServicesInOrders, login, sett.CanGetDeliveryCodeWithOrder, sett.BsExtraField1dShow, sett.BsExtraField2dShow))
            {
                using (FileStream outputStream = File.Create(Path.Combine(MobileAppMvvm.Services.Concrete.ClientService.AppDirectory, "Orders.db")))
                    await sender.WriteDbStream(orders, outputStream);
            }
            AppSettings appSettings = sender._appSettings;
            appSettings.LastSynchronizationOrders = DateTime.Now;
            appSettings.Save();
        }

        /// <summary>
        /// Sends a document to the server and returns the server's string result. The branch
        /// decides the warehouse passed first and the boolean passed after loginData; all other
        /// options come from _appSettings.
        /// </summary>
        public async Task<string> CreateDocument(
          Document document,
          LoginModel loginData,
          string RealizeAs)
        {
            MobileAppMvvm.Services.Concrete.ClientService sender = this;
            AppSettings sett = new AppSettings();
            AppSettings settings = sett;
            settings.Read();
            IService client = sender.GetClient();
            // The device id from the platform license checker travels with every created document.
            string id = DependencyService.Get<ILicenseChecker>().GetDeviceId();
            // MM uses the document's own WarehouseIn and always passes true after loginData.
            if (document.Type == DocumentType.MM)
                return client.createDocument(document, sender.GetDocumentTypes(), document.WarehouseIn, document.WarehouseOut, RealizeAs, loginData, true, sender._appSettings.CanAddedDeliveryCode, sender._appSettings.SeveCompletationState, sender._appSettings.AddCompletedDateTime, sender._appSettings.AddCompletedUser, sender._appSettings.DownloadDocumentFC, sender._appSettings.DownloadDocumentNC, sender._appSettings.AddZeroPositionInRealiseFromZkZD, id, sender._appSettings.CanAddedDeliveryCodeToOrder, sender._appSettings.UseUoMSale, sender._appSettings.UseUoMPurchase, sender._appSettings.BranchName, sender._appSettings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery);
            // ZK and ZD also keep WarehouseIn, but pass the ChangeDocumentStatus setting. Every
            // other type replaces WarehouseIn with the configured MagName and passes true.
            return document.Type == DocumentType.ZK || document.Type == DocumentType.ZD ? client.createDocument(document, sender.GetDocumentTypes(), document.WarehouseIn, document.WarehouseOut, RealizeAs, loginData, sender._appSettings.ChangeDocumentStatus, sender._appSettings.CanAddedDeliveryCode, sender._appSettings.SeveCompletationState, sender._appSettings.AddCompletedDateTime, sender._appSettings.AddCompletedUser, sender._appSettings.DownloadDocumentFC, sender._appSettings.DownloadDocumentNC, sender._appSettings.AddZeroPositionInRealiseFromZkZD, id, sender._appSettings.CanAddedDeliveryCodeToOrder, sender._appSettings.UseUoMSale, sender._appSettings.UseUoMPurchase, sender._appSettings.BranchName, sender._appSettings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery) : client.createDocument(document, sender.GetDocumentTypes(), sett.MagName, document.WarehouseOut, RealizeAs, loginData, true, sender._appSettings.CanAddedDeliveryCode, sender._appSettings.SeveCompletationState, sender._appSettings.AddCompletedDateTime, sender._appSettings.AddCompletedUser, sender._appSettings.DownloadDocumentFC, sender._appSettings.DownloadDocumentNC, sender._appSettings.AddZeroPositionInRealiseFromZkZD, id, sender._appSettings.CanAddedDeliveryCodeToOrder, sender._appSettings.UseUoMSale, sender._appSettings.UseUoMPurchase, sender._appSettings.BranchName, sender._appSettings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery);
        }

        public async Task<string> AddUserLockedDocument(
          UserLockedDocument userLockedDocument,
          bool force = false)
        {
            // The server call completes synchronously inside the async method, so any exception
            // surfaces when the returned Task is awaited.
            return GetClient().AddUserLockedDocument(userLockedDocument, force);
        }

        public async Task CreateArticle(
          string symbol,
          string name,
          string barcode,
          string groupId,
          string location,
          LoginModel loginData,
          string location2,
          string location3)
        {
            GetClient().CreateArticle(symbol, name, barcode, groupId, location, loginData, location2, location3);
        }

        public async Task EditArticle(
          string symbol,
          string name,
          string barcode,
          string groupId,
          string startSymbol,
          string location,
          LoginModel loginData,
          string location2,
          string location3,
          string optionalBarcode)
        {
            GetClient().EditArticle(symbol, name, barcode, groupId, startSymbol, location, loginData, location2, location3, optionalBarcode);
        }

        public async Task UpdateLocation(string symbol, string location, LoginModel loginData)
        {
            GetClient().UpdateLocation(symbol, location, loginData);
        }

        /// <summary>
        /// Copies the whole response into the file through a 4 MiB buffer until Read returns 0. A
        /// stream that is empty from the start leaves an empty file.
        /// </summary>
        private async Task WriteDbStream(Stream stream, FileStream outputStream)
        {
            int bytesRead = 0;
            byte[] buffer = new byte[4194304];
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
            outputStream.Flush();
        }

        /// <summary>
        /// Builds the document types enabled for synchronization, always in the order ZD, ZK, WZ_K,
        /// PZ_K, PA_K, FS_K, FZ_K, MW_K, RW_K. For example, with only ZK and FS_K enabled it
        /// returns [ZK, FS_K]; with nothing enabled the list is empty.
        /// </summary>
        private System.Collections.Generic.List<DocumentType> GetDocumentTypes()
        {
            System.Collections.Generic.List<DocumentType> documentTypes = new System.Collections.Generic.List<DocumentType>();
            if (this._appSettings.SynchronizeZD)
                documentTypes.Add(DocumentType.ZD);
            if (this._appSettings.SynchronizeZK)
                documentTypes.Add(DocumentType.ZK);
            if (this._appSettings.SynchronizeWZ_K)
                documentTypes.Add(DocumentType.WZ_K);
            if (this._appSettings.SynchronizePZ_K)
                documentTypes.Add(DocumentType.PZ_K);
            if (this._appSettings.SynchronizePA_K)
                documentTypes.Add(DocumentType.PA_K);
            if (this._appSettings.SynchronizeFS_K)
                documentTypes.Add(DocumentType.FS_K);
            if (this._appSettings.SynchronizeFZ_K)
                documentTypes.Add(DocumentType.FZ_K);
            if (this._appSettings.SynchronizeMW_K)
                documentTypes.Add(DocumentType.MW_K);
            if (this._appSettings.SynchronizeRW_K)
                documentTypes.Add(DocumentType.RW_K);
            return documentTypes;
        }

        public System.Collections.Generic.List<string> GetLocationsDescription()
        {
            return GetClient().GetLocationsDescription();
        }

        public System.Collections.Generic.List<string> GetFlagNames()
        {
            return GetClient().GetFlagNames(GetDocumentTypes());
        }

        public System.Collections.Generic.List<string> GetFlagsForSendDocument()
        {
            System.Collections.Generic.List<string> list = GetClient().GetFlagsForSendDocument(GetDocumentTypes());
            // Drops the "Wszystkie" entry that the server may include. List.Remove removes only
            // its first occurrence and does nothing when it is absent.
            list.Remove("Wszystkie");
            return list;
        }

        public System.Collections.Generic.List<string> GetWarehousesName()
        {
            return GetClient().GetWarehousesName();
        }

        public Task<System.Collections.Generic.List<ArticleStock>> GetAllStocks(
          string warehouseName)
        {
            // The server call runs synchronously before the Task is returned, so a failure throws
            // here rather than inside the Task.
            return Task.FromResult(this.GetClient().GetAllStocks(warehouseName));
        }

        public Task<System.Collections.Generic.List<ArticleStock>> GetAllStockForArticle(
          string articleSymbol)
        {
            return Task.FromResult(this.GetClient().GetAllStockForArticle(articleSymbol));
        }

        public System.Collections.Generic.IEnumerable<string> GetArticleGroups()
        {
            return GetClient().GetArticleGroups();
        }

        public Task<decimal> GetStockForArticle(string symbol, string warehouseName)
        {
            return Task.FromResult(this.GetClient().GetStockForArticle(symbol, warehouseName));
        }

        public string GetGroupName(string id)
        {
            return this.GetClient().GetGroupName(id);
        }

        public string GetGroupId(string name)
        {
            if (name == null)
                name = string.Empty;
            return this.GetClient().GetGroupId(name);
        }

        public string GetProxyType()
        {
            return this.GetClient().GetProxyType();
        }

        public bool CheckFlagsAvailability()
        {
            return GetClient().CheckFlagsAvailability();
        }

        public bool CheckFlagsForMobileAvailability()
        {
            return GetClient().CheckFlagsForMobileAvailability();
        }

        /// <summary>
        /// The internal address is tried first. Any exception falls back to the external address,
        /// and if that also fails its exception propagates and no login call is made.
        /// </summary>
        public void Login(LoginModel loginData)
        {
            this._appSettings.Read();
            try
            {
                this.CheckServerConnection(this._appSettings.InternalServerAddress);
            }
            catch (Exception)
            {
                this.CheckServerConnection(this._appSettings.ExternalServerAddress);
            }
            // GetClient uses the CurrentServerAddress that the successful check just stored.
            IService client = this.GetClient();
            // The app version from the platform service is sent along with the credentials.
            string version = DependencyService.Get<IAppVersion>().GetVersion();
            client.Login(loginData, version);
        }

        public void GetUserMagName(LoginModel loginData)
        {
            this._appSettings.Read();
            string userMagName = this.GetClient().GetUserMagName(loginData);
            // An empty answer keeps the configured MagName; otherwise the server's warehouse name
            // replaces it and is saved.
            if (userMagName.Equals(""))
                return;
            this._appSettings.MagName = userMagName;
            this._appSettings.Save();
        }

        public void CheckServerConnection(string serverAddress)
        {
            // On success the probed address becomes current. Otherwise EndpointNotFoundException
            // is thrown, and the earlier address stays in place and is not saved.
            if (this.GetClientToTest(serverAddress).IsConnectedToServer())
                this._appSettings.CurrentServerAddress = serverAddress;
            else
                throw new EndpointNotFoundException("Nie można połączyć się z serwerem");
            this._appSettings.Save();
        }

        public Task<System.Collections.Generic.List<string>> DownloadLabelToPrint(Article article)
        {
            return Task.FromResult(this.GetClient().downloadLabelToPrint(article));
        }

        public System.Collections.Generic.List<Storage> GetStoragesList()
        {
            return GetClient().GetStoragesList();
        }

        public System.Collections.Generic.List<Warehosue> GetInventoryWarehouses()
        {
            return GetClient().GetInventoryWarehouses();
        }

        public System.Collections.Generic.List<CompletationStatuses> GetCompletationStatuses()
        {
            return GetClient().GetCompletationStatuses();
        }

        public bool CheckAdminPassword(string password)
        {
            return GetClient().CheckAdminPassword(password);
        }

        public System.Collections.Generic.List<string> GetBranchesName()
        {
            return GetClient().GetBranchesName();
        }
        public byte[] getItemImage(string symbol)
        {
            return GetClient().getItemImage(symbol);
        }
        public void CheckSerialNumberAndSerialQuantity(string articleSymbol, decimal articleQuantity, string serialCode, string warehouseName)
        {
            GetClient().CheckSerialNumberAndSerialQuantity(articleSymbol, articleQuantity, serialCode, warehouseName);
        }
    }
}
