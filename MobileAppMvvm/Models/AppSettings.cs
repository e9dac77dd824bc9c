/*
 * Holds the app's configuration as plain settable properties: server addresses and port,
 * credentials, per-document synchronization switches, sort and filter choices, last-used document
 * numbers, printer details and a block of UPS_ flags. It has no behaviour beyond storage.
 * SettingFilePath names a JSON file in the local application-data folder, and the public
 * parameterless constructor with public setters lets an instance be filled property by property.
 */
using AutoMapper;
using System;

namespace MobileAppMvvm.Models
{
    /// <summary>
    /// Until they are set, properties hold CLR defaults: false for bools, 0 for ints, null for
    /// strings and DateTime.MinValue for dates.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// The constructor sets nothing, so a new AppSettings() starts with every property at its
        /// default value.
        /// </summary>
        public AppSettings() { }
        public string InternalServerAddress { get; set; }

        public string ExternalServerAddress { get; set; }

        /// <summary>
        /// Nothing in this class ties CurrentServerAddress to InternalServerAddress or
        /// ExternalServerAddress, so switching servers means assigning it explicitly.
        /// </summary>
        public string CurrentServerAddress { get; set; }

        public string TerminalName { get; set; }

        public string MagName { get; set; }

        public string BranchName { get; set; }
        public bool ShowDetails { get; set; }

        public bool ShowVirtualKeyboard { get; set; }

        /// <summary>
        /// The port is kept apart from the address strings and is 0 on a fresh instance.
        /// </summary>
        public int ServerPort { get; set; }

        public bool SynchronizeZK { get; set; }

        public bool SynchronizeZD { get; set; }

        public bool SynchronizeWZ_K { get; set; }

        public bool SynchronizePZ_K { get; set; }

        public bool SynchronizeFS_K { get; set; }

        public bool SynchronizePA_K { get; set; }

        public bool SynchronizeFZ_K { get; set; }

        public bool SynchronizeMW_K { get; set; }
        public bool SynchronizeRW_K { get; set; }

        public bool IsSyncServicesInOrders { get; set; }

        public bool SyncContractorsWithPerson { get; set; }

        public bool SyncOptionalDeliveryCode { get; set; }

        public bool FirstStart { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Timeout { get; set; }

        public SortArticles SortArticlesBy { get; set; }

        public SortDocItems SortDocItemsBy { get; set; }

        /// <summary>
        /// The three LastSynchronization timestamps start at DateTime.MinValue, so that value marks
        /// a sync that was never recorded.
        /// </summary>
        public DateTime LastSynchronizationOrders { get; set; }

        public DateTime LastSynchronizationArticles { get; set; }

        public DateTime LastSynchronizationContractors { get; set; }

        public bool SetUserMagAfterLog { get; set; }

        public bool UseMobilePrinter { get; set; }

        public string MobilePrinterName { get; set; }

        public string MobilePrinterMacAddress { get; set; }

        /// <summary>
        /// Each document kind has its own last-used number, so the kinds count independently. Every
        /// counter starts at 0, and as an int it cannot go past 2,147,483,647.
        /// </summary>
        public int DocumentsPZLastNumber { get; set; }

        public int DocumentsWZLastNumber { get; set; }
        
        public int DocumentsPZVLastNumber { get; set; }

        public int DocumentsWZVLastNumber { get; set; }

        public int DocumentsZKLastNumber { get; set; }

        public int DocumentsINWLastNumber { get; set; }

        public int DocumentsPWLastNumber { get; set; }

        public int DocumentsRWLastNumber { get; set; }

        public int DocumentsMMLastNumber { get; set; }

        /// <summary>
        /// Nothing in this class resets the counters above when DocumentsLastYear changes; the year
        /// is stored next to them as a separate value.
        /// </summary>
        public int DocumentsLastYear { get; set; }

        public bool ArticlesListVisible { get; set; }

        public bool AddArticleAtTheTop { get; set; }

        public bool FilterOn { get; set; }

        public string SortBy { get; set; }

        public int SynchronizeFromDays { get; set; }

        public bool ShowStockBiggerThanZero { get; set; }

        public bool SoundAfterAddedArticle { get; set; }

        public bool ChangeDocumentStatus { get; set; }

        public bool RunSendAfterFullCompletion { get; set; }

        public bool SendOnlyAllCompletedDoc { get; set; }

        public bool AddInInwArticleWithZeroQuantity { get; set; }

        public bool CanAddedDeliveryCode { get; set; }

        public bool CanAddedDeliveryCodeToOrder { get; set; }

        public bool CanGetDeliveryCodeWithOrder { get; set; }

        public bool SeveCompletationState { get; set; }

        public bool SumArticlesToOnePosition { get; set; }

        public bool AddZeroPositionInRealiseFromZkZD { get; set; }

        public bool AddExpirationDateToDeliveryCode { get; set; }

        /// <summary>
        /// The two filter dates are independent, and nothing here makes the start date come before
        /// the end date; both begin at DateTime.MinValue.
        /// </summary>
        public DateTime DocumentsFilterStartDate { get; set; }

        public DateTime DocumentsFilterEndDate { get; set; }

        /// <summary>
        /// Flag comes from CommonM.Models and is written fully qualified because that namespace is
        /// not imported in this file.
        /// </summary>
        public CommonM.Models.Flag DownloadDocumentWithFlag { get; set; }

        public CommonM.Models.Flag DownloadDocumentFC { get; set; }

        public CommonM.Models.Flag DownloadDocumentNC { get; set; }

        public string ProxyType { get; set; }

        public bool isAnySeveServerSettings { get; set; }

        public bool AddCompletedDateTime { get; set; }

        public bool AddCompletedUser { get; set; }

        public bool UserDocumetLock { get; set; }

        public bool BsExtraField1dShow { get; set; }
        public bool BsExtraField2dShow { get; set; }
        public bool BsImportImages { get; set; }
        public int BsMaxImportOrders { get; set; }

        /// <summary>
        /// Each isLocationNDescription flag goes with the Location string just below it, and each
        /// of the two is set on its own.
        /// </summary>
        public bool isLocation2Description { get; set; }
        public string Location2 { get; set; }

        public bool isLocation3Description { get; set; }
        public string Location3 { get; set; }

        public bool UserCanCompletedItemTouchIn { get; set; }

        public bool UserCanComplitedItemFromArticleList { get; set; }

        public bool SearchArticleForDeliveryCode { get; set; }

        public bool SearchArticleForSupplierSymbol { get; set; }

        public bool SearchArticleForLocation { get; set; }

        public bool SearchArticleForLocation2 { get; set; }

        public bool SearchArticleForLocation3 { get; set; }

        public bool RemoveCompletedDocumentAfterSent { get; set; }

        public bool RemoveNewDocumentAfterSent { get; set; }

        public bool ShowCompletingOrInvoicingDate { get; set; }

        public bool UseUoMPurchase { get; set; }
        public bool UseUoMSale { get; set; }


        /// <summary>
        /// A character count used for article search; it is 0 until set, and no range is checked
        /// here.
        /// </summary>
        public int QuantityCharToSearchArticle { get; set; }

        public bool SetMAXDeliveryInNewDoc { get; set; }

        public bool NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery { get; set; }

        public bool CheckInRealTimeSerialCodeAndSerialQuantity { get; set; }

        // UPS
        public bool UPS_CanAddNewArticle { get; set; }

        /// <summary>
        /// The UPS_ properties are plain booleans, so every one of them starts as false until it is
        /// assigned.
        /// </summary>
        public bool UPS_CanEditArticle { get; set; }

        public bool UPS_CanEditArticleSymbol { get; set; }
        public bool UPS_CanEditArticleName { get; set; }
        public bool UPS_CanEditArticleBarecode { get; set; }
        public bool UPS_CanAddedAnotherArticleBarecodes { get; set; }
        public bool UPS_CanEditArticleGroup { get; set; }
        public bool UPS_CanEditArticleLocation { get; set; }
        public bool UPS_CanEditArticleOwnField1 { get; set; }
        public bool UPS_CanEditArticleOwnField2 { get; set; }
        public bool UPS_CanSeeArticleStockFromAnotherWarehouses { get; set; }

        public bool UPS_CanAddNewPZ { get; set; }
        public bool UPS_CanAddNewPZV { get; set; }
        public bool UPS_CanAddNewWZ { get; set; }
        public bool UPS_CanAddNewWZV { get; set; }
        public bool UPS_CanAddNewMM { get; set; }
        public bool UPS_CanAddNewPW { get; set; }
        public bool UPS_CanAddNewRW { get; set; }
        public bool UPS_CanAddNewINW { get; set; }

        public bool UPS_CanCompletedDods { get; set; }
        public bool UPS_CanCompleteZKasWZ { get; set; }
        public bool UPS_CanCompleteZKasWZv { get; set; }
        public bool UPS_CanCompleteZKasFS { get; set; }
        public bool UPS_CanCompleteZKasPA { get; set; }
        public bool UPS_CanCompleteZDasPZ { get; set; }
        public bool UPS_CanCompleteZDasPZv { get; set; }
        public bool UPS_CanCompleteZDasFZ { get; set; }
        /// <summary>
        /// Because this is a readonly field rather than a property, it is computed once when the
        /// instance is created and cannot change afterwards. Path.Combine joins the folder and the
        /// file name with the platform's separator.
        /// </summary>
        public readonly string SettingFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppSettings.json");

    }
}
