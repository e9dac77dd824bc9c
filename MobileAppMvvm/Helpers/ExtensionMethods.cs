/*
 * Keeps the app's settings object in a JSON file and gives documents helpers that compare them
 * with their database copies. Read fills an existing AppSettings instance in place, either from
 * the file or from defaults that it then writes out. Save replaces the whole file, and
 * CheckDocumentsCounters zeroes the yearly document counters and saves through Save. All three
 * reach the file through settings.SettingFilePath, and the counter check only makes sense after
 * Read has loaded DocumentsLastYear. GetLackItems and GetCompletedItems build new DocumentItem
 * lines from a local document and its database copy, finding quantities through
 * GetArticleInDocumentQuantity by symbol plus PozycjaId; SortBy orders such lines by an Article
 * property picked via reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonM.Models;
using MobileAppMvvm.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.IO;
using Xamarin.Essentials;

namespace MobileAppMvvm.Helpers
{
    /// <summary>
    /// The class is static and every method takes this, so they are called as members of
    /// AppSettings, string, Document or a DocumentItem sequence. The AppSettings methods change the
    /// passed instance or the file and return nothing.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Overwrites the whole settings file with the current object each time.
        /// </summary>
        public static void Save(this AppSettings settings)
        {
            // Serializes the instance as it stands, so changes made anywhere else on the same
            // object are written along with the caller's own.
            var json = JsonConvert.SerializeObject(settings);
            // Written beside and moved over the file, so that a Read on another thread never
            // meets a half-written file.
            var written = settings.SettingFilePath + "." + Guid.NewGuid().ToString("N");
            // If this write throws, for example on a full disk, the real settings file has not
            // been touched yet and still holds the previous save.
            File.WriteAllText(written, json);
            // The overwrite flag lets Move replace an existing settings file. Each call gets its
            // own temporary name, so two saves running at once never share a temp file, and
            // whichever Move runs last decides what the file holds.
            File.Move(written, settings.SettingFilePath, true);
        }

        /// <summary>
        /// Loads saved values into this instance field by field, or writes defaults on first start.
        /// </summary>
        public static void Read(this AppSettings settings)
        {
            // Malformed JSON makes DeserializeObject throw before any property is copied, so the
            // exception leaves this instance unchanged and reaches the caller.
            if (File.Exists(settings.SettingFilePath))
            {
                // Deserializes into a separate object and copies across so callers keep the same
                // instance; any property not listed below stays at its current value.
                var currentSettings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(settings.SettingFilePath));
                // A property added to AppSettings needs a line here and a default below, or it
                // will not survive a restart.
                settings.ProxyType = currentSettings.ProxyType;
                // Internal, external and current addresses are each restored as saved, so
                // CurrentServerAddress is not recomputed from the other two here.
                settings.InternalServerAddress = currentSettings.InternalServerAddress;
                settings.ExternalServerAddress = currentSettings.ExternalServerAddress;
                settings.CurrentServerAddress = currentSettings.CurrentServerAddress;
                settings.ServerPort = currentSettings.ServerPort;
                settings.TerminalName = currentSettings.TerminalName;
                settings.ShowDetails = currentSettings.ShowDetails;
                settings.MagName = currentSettings.MagName;
                settings.BranchName = currentSettings.BranchName;
                settings.ShowVirtualKeyboard = currentSettings.ShowVirtualKeyboard;
                settings.Timeout = currentSettings.Timeout;
                settings.SortArticlesBy = currentSettings.SortArticlesBy;
                settings.SortDocItemsBy = currentSettings.SortDocItemsBy;
                // The LastSynchronization values have no assignment in the default branch, so on a
                // first start they keep whatever the AppSettings instance already held.
                settings.LastSynchronizationOrders = currentSettings.LastSynchronizationOrders;
                settings.LastSynchronizationArticles = currentSettings.LastSynchronizationArticles;
                settings.LastSynchronizationContractors = currentSettings.LastSynchronizationContractors;
                settings.Username = currentSettings.Username;
                settings.Password = currentSettings.Password;
                // FirstStart comes straight from the file, so it is true after a restart only if
                // the saved value is true; only the default branch sets it to true.
                settings.FirstStart = currentSettings.FirstStart;
                settings.SetUserMagAfterLog = currentSettings.SetUserMagAfterLog;
                // These nine counters are the same set that CheckDocumentsCounters zeroes, and
                // DocumentsLastYear below is the year it compares with the clock.
                settings.DocumentsWZLastNumber = currentSettings.DocumentsWZLastNumber;
                settings.DocumentsINWLastNumber = currentSettings.DocumentsINWLastNumber;
                settings.DocumentsPZLastNumber = currentSettings.DocumentsPZLastNumber;
                settings.DocumentsWZVLastNumber = currentSettings.DocumentsWZVLastNumber;
                settings.DocumentsPZVLastNumber = currentSettings.DocumentsPZVLastNumber;
                settings.DocumentsZKLastNumber = currentSettings.DocumentsZKLastNumber;
                settings.DocumentsPWLastNumber = currentSettings.DocumentsPWLastNumber;
                settings.DocumentsRWLastNumber = currentSettings.DocumentsRWLastNumber;
                settings.DocumentsMMLastNumber = currentSettings.DocumentsMMLastNumber;
                // Restoring the saved year matters: if it were left at the instance's initial
                // value, CheckDocumentsCounters could take every start for a new year and reset
                // the counters.
                settings.DocumentsLastYear = currentSettings.DocumentsLastYear;
                settings.SynchronizeZD = currentSettings.SynchronizeZD;
                settings.SynchronizeZK = currentSettings.SynchronizeZK;
                settings.SynchronizeWZ_K = currentSettings.SynchronizeWZ_K;
                settings.SynchronizePZ_K = currentSettings.SynchronizePZ_K;
                settings.SynchronizeFS_K = currentSettings.SynchronizeFS_K;
                settings.SynchronizePA_K = currentSettings.SynchronizePA_K;
                settings.SynchronizeFZ_K = currentSettings.SynchronizeFZ_K;
                settings.SynchronizeMW_K = currentSettings.SynchronizeMW_K;
                settings.SynchronizeRW_K = currentSettings.SynchronizeRW_K;
                settings.IsSyncServicesInOrders = currentSettings.IsSyncServicesInOrders;
                settings.SyncContractorsWithPerson = currentSettings.SyncContractorsWithPerson;
                settings.SyncOptionalDeliveryCode = currentSettings.SyncOptionalDeliveryCode;
                settings.ArticlesListVisible = currentSettings.ArticlesListVisible;
                settings.AddArticleAtTheTop = currentSettings.AddArticleAtTheTop;
                settings.DocumentsFilterStartDate = currentSettings.DocumentsFilterStartDate;
                settings.DocumentsFilterEndDate = currentSettings.DocumentsFilterEndDate;
                settings.FilterOn = currentSettings.FilterOn;
                settings.SortBy = currentSettings.SortBy;
                settings.SoundAfterAddedArticle = currentSettings.SoundAfterAddedArticle;
                settings.RunSendAfterFullCompletion = currentSettings.RunSendAfterFullCompletion;
                settings.SendOnlyAllCompletedDoc = currentSettings.SendOnlyAllCompletedDoc;
                settings.SynchronizeFromDays = currentSettings.SynchronizeFromDays;
                settings.ShowStockBiggerThanZero = currentSettings.ShowStockBiggerThanZero;
                settings.ChangeDocumentStatus = currentSettings.ChangeDocumentStatus;
                settings.UseMobilePrinter = currentSettings.UseMobilePrinter;
                settings.MobilePrinterName = currentSettings.MobilePrinterName;
                settings.AddInInwArticleWithZeroQuantity = currentSettings.AddInInwArticleWithZeroQuantity;
                settings.MobilePrinterMacAddress = currentSettings.MobilePrinterMacAddress;
                settings.CanAddedDeliveryCode = currentSettings.CanAddedDeliveryCode;
                settings.CanAddedDeliveryCodeToOrder = currentSettings.CanAddedDeliveryCodeToOrder;
                settings.CanGetDeliveryCodeWithOrder = currentSettings.CanGetDeliveryCodeWithOrder;
                settings.SeveCompletationState = currentSettings.SeveCompletationState;
                settings.SumArticlesToOnePosition = currentSettings.SumArticlesToOnePosition;
                settings.AddZeroPositionInRealiseFromZkZD = currentSettings.AddZeroPositionInRealiseFromZkZD;
                settings.isAnySeveServerSettings = currentSettings.isAnySeveServerSettings;
                settings.AddCompletedDateTime = currentSettings.AddCompletedDateTime;
                settings.AddCompletedUser = currentSettings.AddCompletedUser;
                settings.BsExtraField1dShow = currentSettings.BsExtraField1dShow;
                settings.BsExtraField2dShow = currentSettings.BsExtraField2dShow;
                settings.BsImportImages = currentSettings.BsImportImages;
                settings.BsMaxImportOrders = currentSettings.BsMaxImportOrders;
                settings.isLocation2Description = currentSettings.isLocation2Description;
                settings.isLocation3Description = currentSettings.isLocation3Description;
                settings.Location2 = currentSettings.Location2;
                settings.Location3 = currentSettings.Location3;
                settings.UserCanCompletedItemTouchIn = currentSettings.UserCanCompletedItemTouchIn;
                settings.UserCanComplitedItemFromArticleList = currentSettings.UserCanComplitedItemFromArticleList;
                settings.SearchArticleForDeliveryCode = currentSettings.SearchArticleForDeliveryCode;
                settings.SearchArticleForSupplierSymbol = currentSettings.SearchArticleForSupplierSymbol;
                settings.SearchArticleForLocation = currentSettings.SearchArticleForLocation;
                settings.SearchArticleForLocation2 = currentSettings.SearchArticleForLocation2;
                settings.SearchArticleForLocation3 = currentSettings.SearchArticleForLocation3;
                settings.RemoveCompletedDocumentAfterSent = currentSettings.RemoveCompletedDocumentAfterSent;
                settings.RemoveNewDocumentAfterSent = currentSettings.RemoveNewDocumentAfterSent;
                settings.ShowCompletingOrInvoicingDate = currentSettings.ShowCompletingOrInvoicingDate;
                settings.UseUoMPurchase = currentSettings.UseUoMPurchase;
                settings.UseUoMSale = currentSettings.UseUoMSale;
                settings.UserDocumetLock = currentSettings.UserDocumetLock;
                settings.AddExpirationDateToDeliveryCode = currentSettings.AddExpirationDateToDeliveryCode;
                settings.QuantityCharToSearchArticle = currentSettings.QuantityCharToSearchArticle;
                settings.SetMAXDeliveryInNewDoc = currentSettings.SetMAXDeliveryInNewDoc;
                settings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery = currentSettings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery;
                settings.CheckInRealTimeSerialCodeAndSerialQuantity = currentSettings.CheckInRealTimeSerialCodeAndSerialQuantity;

                // UPS
                settings.UPS_CanAddNewArticle = currentSettings.UPS_CanAddNewArticle;
                // The permission flags are copied one by one like the other values, so a new UPS_
                // property also needs its own line here and a default in the else branch.
                settings.UPS_CanEditArticle = currentSettings.UPS_CanEditArticle;
                settings.UPS_CanEditArticleSymbol = currentSettings.UPS_CanEditArticleSymbol;
                settings.UPS_CanEditArticleName = currentSettings.UPS_CanEditArticleName;
                settings.UPS_CanEditArticleBarecode = currentSettings.UPS_CanEditArticleBarecode;
                settings.UPS_CanAddedAnotherArticleBarecodes = currentSettings.UPS_CanAddedAnotherArticleBarecodes;
                settings.UPS_CanEditArticleGroup = currentSettings.UPS_CanEditArticleGroup;
                settings.UPS_CanEditArticleLocation = currentSettings.UPS_CanEditArticleLocation;
                settings.UPS_CanEditArticleOwnField1 = currentSettings.UPS_CanEditArticleOwnField1;
                settings.UPS_CanEditArticleOwnField2 = currentSettings.UPS_CanEditArticleOwnField2;
                settings.UPS_CanSeeArticleStockFromAnotherWarehouses = currentSettings.UPS_CanSeeArticleStockFromAnotherWarehouses;

                settings.UPS_CanAddNewPZ = currentSettings.UPS_CanAddNewPZ;
                settings.UPS_CanAddNewPZV = currentSettings.UPS_CanAddNewPZV;
                settings.UPS_CanAddNewWZ = currentSettings.UPS_CanAddNewWZ;
                settings.UPS_CanAddNewWZV = currentSettings.UPS_CanAddNewWZV;
                settings.UPS_CanAddNewMM = currentSettings.UPS_CanAddNewMM;
                settings.UPS_CanAddNewPW = currentSettings.UPS_CanAddNewPW;
                settings.UPS_CanAddNewRW = currentSettings.UPS_CanAddNewRW;
                settings.UPS_CanAddNewINW = currentSettings.UPS_CanAddNewINW;

                // Completion permissions are restored the same way; each is a separate bool, so
                // none is derived from another.
                settings.UPS_CanCompletedDods = currentSettings.UPS_CanCompletedDods;
                settings.UPS_CanCompleteZKasWZ = currentSettings.UPS_CanCompleteZKasWZ;
                settings.UPS_CanCompleteZKasWZv = currentSettings.UPS_CanCompleteZKasWZv;
                settings.UPS_CanCompleteZKasFS = currentSettings.UPS_CanCompleteZKasFS;
                settings.UPS_CanCompleteZKasPA = currentSettings.UPS_CanCompleteZKasPA;
                settings.UPS_CanCompleteZDasPZ = currentSettings.UPS_CanCompleteZDasPZ;
                settings.UPS_CanCompleteZDasPZv = currentSettings.UPS_CanCompleteZDasPZv;
                settings.UPS_CanCompleteZDasFZ = currentSettings.UPS_CanCompleteZDasFZ;


                // New Flag instances so settings never shares objects with the temporary
                // deserialized copy.
                settings.DownloadDocumentWithFlag = new Flag
                {
                    Id = currentSettings.DownloadDocumentWithFlag.Id,
                    Name = currentSettings.DownloadDocumentWithFlag.Name
                };

                // Reading Id and Name assumes each Flag object is present in the file; the default
                // branch sets all three before its first write, so files written from this
                // instance carry them unless code sets one to null.
                settings.DownloadDocumentFC = new Flag
                {
                    Id = currentSettings.DownloadDocumentFC.Id,
                    Name = currentSettings.DownloadDocumentFC.Name
                };

                // Same copy as the two flags above, giving this instance its own Flag object.
                settings.DownloadDocumentNC = new Flag
                {
                    Id = currentSettings.DownloadDocumentNC.Id,
                    Name = currentSettings.DownloadDocumentNC.Name
                };
            }
            else
            {
                // Defaults for a device with no settings file yet.
                settings.InternalServerAddress = "192.168.0.1";
                // All three addresses start equal, so whichever one is used reaches the same host
                // until the user edits one of them.
                settings.ExternalServerAddress = "192.168.0.1";
                settings.CurrentServerAddress = "192.168.0.1";
                // The port and the addresses are stored separately, so changing one does not touch
                // the other.
                settings.ServerPort = 9995;
                settings.isAnySeveServerSettings = false;
                settings.MagName = "";
                settings.BranchName = "";
                // ProxyType is copied in the file branch but has no default here, so a first start
                // keeps the value the instance was created with.
                settings.TerminalName = "terminal";
                settings.ShowDetails = false;
                settings.ShowVirtualKeyboard = false;
                // Timeout starts at 5; its unit is whatever its readers apply.
                settings.Timeout = 5;
                settings.SortArticlesBy = SortArticles.Symbol;
                settings.SortDocItemsBy = SortDocItems.Symbol;
                // Counters start at 0 and, with DocumentsLastYear set to the current year further
                // down, stay at 0 until something increments them.
                settings.DocumentsINWLastNumber = 0;
                settings.DocumentsPZLastNumber = 0;
                settings.DocumentsWZLastNumber = 0;
                settings.DocumentsPZVLastNumber = 0;
                settings.DocumentsWZVLastNumber = 0;
                settings.DocumentsZKLastNumber = 0;
                settings.DocumentsPWLastNumber = 0;
                settings.DocumentsRWLastNumber = 0;
                settings.DocumentsMMLastNumber = 0;
                // Credentials start as empty strings rather than null.
                settings.Username = string.Empty;
                settings.Password = string.Empty;
                // FirstStart is true only here; the file branch takes whatever was last saved.
                settings.FirstStart = true;
                settings.SynchronizeZK = true;
                settings.SynchronizeZD = true;
                settings.SynchronizeWZ_K = false;
                settings.SynchronizePZ_K = false;
                settings.SynchronizeFS_K = false;
                settings.SynchronizePA_K = false;
                settings.SynchronizeFZ_K = false;
                settings.SynchronizeMW_K = false;
                settings.SynchronizeRW_K = false;
                settings.IsSyncServicesInOrders = false;
                // Only two synchronization switches start on among the document ones: ZK and ZD.
                // The _K variants all start off.
                settings.SyncContractorsWithPerson = true;
                settings.SyncOptionalDeliveryCode = false;
                settings.ArticlesListVisible = true;
                settings.AddArticleAtTheTop = false;
                settings.FilterOn = false;
                // SortBy is stored as text, unlike the enum-typed SortArticlesBy and
                // SortDocItemsBy, so this exact string is what gets saved and read back.
                settings.SortBy = "Malejąco po dacie";
                settings.SoundAfterAddedArticle = false;
                settings.SendOnlyAllCompletedDoc = false;
                settings.RunSendAfterFullCompletion = false;
                // SynchronizeFromDays starts at 365.
                settings.SynchronizeFromDays = 365;
                settings.ShowStockBiggerThanZero = true;
                settings.SumArticlesToOnePosition = true;
                settings.ChangeDocumentStatus = true;
                settings.UseMobilePrinter = false;
                settings.MobilePrinterName = string.Empty;
                settings.MobilePrinterMacAddress = string.Empty;
                settings.AddZeroPositionInRealiseFromZkZD = true;
                settings.SetUserMagAfterLog = false;
                // All three flags start with Id 0 and the same name, each as its own Flag object
                // so they are never shared.
                settings.DownloadDocumentWithFlag = new Flag { Id = 0, Name = "Brak" };
                settings.DownloadDocumentFC = new Flag { Id = 0, Name = "Brak" };
                settings.DownloadDocumentNC = new Flag { Id = 0, Name = "Brak" };
                // Counters start in the current year so the first CheckDocumentsCounters call does
                // not reset them.
                settings.DocumentsLastYear = DateTime.Now.Year;
                // Both filter bounds start at today's midnight, giving a range that covers a
                // single day.
                settings.DocumentsFilterStartDate = System.DateTime.Today;
                settings.DocumentsFilterEndDate = System.DateTime.Today;
                settings.AddInInwArticleWithZeroQuantity = false;
                settings.CanAddedDeliveryCode = false;
                settings.CanAddedDeliveryCodeToOrder = false;
                settings.CanGetDeliveryCodeWithOrder = false;
                settings.SeveCompletationState = false;
                settings.AddCompletedDateTime = true;
                settings.AddCompletedUser = true;
                settings.BsExtraField1dShow = false;
                settings.BsExtraField2dShow = false;
                settings.BsImportImages = false;
                // BsMaxImportOrders starts at 5.
                settings.BsMaxImportOrders = 5;
                settings.isLocation2Description = false;
                settings.isLocation3Description = false;
                settings.Location2 = "";
                settings.Location3 = "";
                settings.UserCanCompletedItemTouchIn = true;
                settings.UserCanComplitedItemFromArticleList = true;
                settings.SearchArticleForDeliveryCode = false;
                settings.SearchArticleForSupplierSymbol = false;
                settings.SearchArticleForLocation = false;
                settings.SearchArticleForLocation2 = false;
                settings.SearchArticleForLocation3 = false;
                settings.RemoveNewDocumentAfterSent = true;
                settings.RemoveCompletedDocumentAfterSent = true;
                settings.ShowCompletingOrInvoicingDate = false;
                settings.UseUoMSale = false;
                settings.UseUoMPurchase = false;
                settings.UserDocumetLock = false;
                settings.AddExpirationDateToDeliveryCode = false;
                // QuantityCharToSearchArticle starts at 1.
                settings.QuantityCharToSearchArticle = 1;
                settings.SetMAXDeliveryInNewDoc = false;
                settings.NotSaveDocIfSerialCodeNotFoundOrToLittelQuantityOnDelivery = false;
                settings.CheckInRealTimeSerialCodeAndSerialQuantity = false;

                // UPS
                settings.UPS_CanAddNewArticle = true;
                // Every UPS_ permission starts true, so a new device allows each listed action
                // until a setting turns it off.
                settings.UPS_CanEditArticle = true;
                settings.UPS_CanEditArticleSymbol = true;
                settings.UPS_CanEditArticleName = true;
                settings.UPS_CanEditArticleBarecode = true;
                settings.UPS_CanAddedAnotherArticleBarecodes = true;
                settings.UPS_CanEditArticleGroup = true;
                settings.UPS_CanEditArticleLocation = true;
                settings.UPS_CanEditArticleOwnField1 = true;
                settings.UPS_CanEditArticleOwnField2 = true;
                settings.UPS_CanSeeArticleStockFromAnotherWarehouses = true;

                // Adding new documents of each listed type is allowed by default.
                settings.UPS_CanAddNewPZ = true;
                settings.UPS_CanAddNewPZV = true;
                settings.UPS_CanAddNewWZ = true;
                settings.UPS_CanAddNewWZV = true;
                settings.UPS_CanAddNewMM = true;
                settings.UPS_CanAddNewPW = true;
                settings.UPS_CanAddNewRW = true;
                settings.UPS_CanAddNewINW = true;

                // Completion permissions also all start true.
                settings.UPS_CanCompletedDods = true;
                settings.UPS_CanCompleteZKasWZ = true;
                settings.UPS_CanCompleteZKasWZv = true;
                settings.UPS_CanCompleteZKasFS = true;
                settings.UPS_CanCompleteZKasPA = true;
                settings.UPS_CanCompleteZDasPZ = true;
                settings.UPS_CanCompleteZDasPZv = true;
                settings.UPS_CanCompleteZDasFZ = true;




                // Persists the defaults right away so the next Read takes the file branch.
                File.WriteAllText(settings.SettingFilePath, JsonConvert.SerializeObject(settings));
            }
        }
        /// <summary>
        /// Yearly rollover: on the first check in a new year every document counter goes back to 0,
        /// e.g. year 2023 saved and 2024 now means the next number starts from 1 again if callers
        /// increment first.
        /// </summary>
        public static void CheckDocumentsCounters(this AppSettings settings)
        {
            // The test is inequality, not less-than, so a saved year later than the clock's also
            // triggers the reset. When the years match, nothing is changed and nothing is written.
            if (settings.DocumentsLastYear != DateTime.Now.Year)
            {
                // Zeroes the same nine counters that Read restores and that the default branch
                // sets to 0.
                settings.DocumentsINWLastNumber = 0;
                settings.DocumentsPZLastNumber = 0;
                settings.DocumentsWZLastNumber = 0;
                settings.DocumentsPZVLastNumber = 0;
                settings.DocumentsWZVLastNumber = 0;
                settings.DocumentsZKLastNumber = 0;
                settings.DocumentsPWLastNumber = 0;
                settings.DocumentsRWLastNumber = 0;
                settings.DocumentsMMLastNumber = 0;
                // Year is updated before saving so the reset happens only once per year.
                settings.DocumentsLastYear = DateTime.Now.Year;

                // Saves only when a reset happened; an unchanged year writes nothing.
                Save(settings);
            }
        }
        /// <summary>
        /// Case-aware substring test; a null source gives false because the null-conditional makes
        /// the comparison null, and null &gt;= 0 is false.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // An empty toCheck gives IndexOf a result of 0, so any non-null source contains it and
            // the method returns true. A null toCheck makes IndexOf throw even when source is not
            // null.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
        /// <summary>
        /// Yields only positions whose quantity differs from the database copy, with the difference
        /// as quantity: 10 here and 4 in the database gives 6. Lines only in dbDocument are never
        /// yielded.
        /// </summary>
        public static IEnumerable<DocumentItem> GetLackItems(this Document document, Document dbDocument)
        {
            // The method is an iterator, so nothing runs until the result is enumerated.
            // Document.Items is read at that time, not when GetLackItems is called.
            foreach (var item in document.Items)
            {
                // Matches by article symbol and PozycjaId together, so the same article on two
                // positions is compared separately.
                var quantity = document.GetArticleInDocumentQuantity(item.Article.Symbol, item.PozycjaId);
                // A position missing from the database copy gives 0 here, so the whole local
                // quantity is yielded: 3 here and none in the database gives 3. With 2 here and 5
                // there, the line is yielded with -3.
                var dbQuantity = dbDocument.GetArticleInDocumentQuantity(item.Article.Symbol, item.PozycjaId);

                // Negative results are yielded too when the database holds more than this
                // document.
                if (quantity != dbQuantity)
                    yield return new DocumentItem
                    {
                        Article = item.Article,
                        Quantity = quantity - dbQuantity,
                        DocumentId = document.Id,
                        DeliveryCode = item.DeliveryCode,
                        PozycjaId = item.PozycjaId
                    };
            }
        }
        /// <summary>
        /// The lines in the order the setting names: by the article property of its name (less
        /// "Desc"), ascending for the even values and descending for the odd ones.
        /// </summary>
        public static IEnumerable<DocumentItem> SortBy(this IEnumerable<DocumentItem> items, SortDocItems sort)
        {
            // The property name is the enum member's name with every "Desc" removed, wherever it
            // appears. For example, SortDocItems.Symbol looks up Article.Symbol. If no property
            // has that name, prop is null and the error only appears when the result is
            // enumerated.
            var prop = typeof(Article).GetProperty(sort.ToString().Replace("Desc", ""));
            // The ordering is deferred, and it reads the property through reflection for each
            // item. LINQ's OrderBy is stable, so lines with equal keys keep their input order. The
            // keys are compared as objects, so the property's type must be comparable.
            return (int)sort % 2 == 0
                ? items.OrderBy(item => prop.GetValue(item.Article))
                : items.OrderByDescending(item => prop.GetValue(item.Article));
        }
        /// <summary>
        /// Yields every dbDocument position, but stamps them with this document's Id.
        /// </summary>
        public static IEnumerable<DocumentItem> GetCompletedItems(this Document document, Document dbDocument)
        {
            // Every database position is yielded, whether or not the local document has it. The
            // result is deferred like GetLackItems.
            foreach (var item in dbDocument.Items)
            {
                // The quantity is looked up again by symbol and PozycjaId instead of taken from
                // item.Quantity. For a unique pair both give the same value; a duplicate pair
                // makes the lookup throw.
                yield return new DocumentItem
                {
                    Article = item.Article,
                    Quantity = dbDocument.GetArticleInDocumentQuantity(item.Article.Symbol, item.PozycjaId),
                    DocumentId = document.Id,
                    DeliveryCode = item.DeliveryCode,
                    PozycjaId = item.PozycjaId
                };
            }
        }
        /// <summary>
        /// Zero when no position matches; SingleOrDefault throws if two items share both symbol and
        /// PozycjaId.
        /// </summary>
        public static decimal GetArticleInDocumentQuantity(this Document doc, string id, int pozycjaId)
        {
            // Symbol.Equals is ordinal and case-sensitive, so "abc" does not match "ABC". A null
            // id matches nothing and gives zero.
            return doc.Items.SingleOrDefault(x => x.Article.Symbol.Equals(id) && x.PozycjaId == pozycjaId)?.Quantity ?? decimal.Zero;
        }
    }
}
