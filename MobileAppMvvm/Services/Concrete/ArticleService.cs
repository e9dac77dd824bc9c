/*
 * Serves article data to the app from local EF Core contexts, pushes article changes to a remote
 * client service, and turns scanned articles into document and order lines. The three search
 * methods reread the settings first and throw until an article synchronization time has been
 * stored. They then filter every row in memory with case-insensitive substring matching. Create,
 * edit and location updates change the local article table and call ClientService with login data
 * built from the stored, Base64-encoded password. Adding to documents and orders works on the item
 * tables of DocumentsContext, and order picks are checked against quantities from OrdersContext.
 * Label printing writes downloaded label text to a paired Bluetooth printer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using AutoMapper;
using CommonM.Models;
using Microsoft.EntityFrameworkCore;
using MobileAppMvvm.DAL;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Java.Util;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// The three contexts are held for the lifetime of the instance. Entities loaded without
    /// AsNoTracking stay in the change tracker for later calls, which is why some methods detach
    /// entities after saving or load them untracked.
    /// </summary>
    public class ArticleService : IArticleService
    {
        /// <summary>
        /// Settings snapshot taken once in the constructor; the search methods call Read on it
        /// before using its values.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly ArticlesContext _articlesContext;
        private readonly DocumentsContext _documentContext;
        private readonly OrdersContext _ordersContext;

        private readonly ClientService _clientService;
        private readonly IMapper _mapper;

        public ArticleService(ISettingsService settingsService, ArticlesContext articlesContext,
            DocumentsContext documentContext, OrdersContext ordersContext, ClientService clientService, IMapper mapper)
        {
            _appSettings = settingsService.Get();
            _articlesContext = articlesContext;
            _documentContext = documentContext;
            _ordersContext = ordersContext;
            _clientService = clientService;
            _mapper = mapper;
        }

        /// <summary>
        /// Loads every delivery stock row and keeps those whose ArticleSymbol contains symbol,
        /// ignoring case, ordered by WarehauseDeliveryDate. The returned Task is already completed,
        /// but the query is deferred: the table is read only when the caller enumerates the result,
        /// so the context must still be alive then.
        /// </summary>
        public Task<IEnumerable<ArticleDeliveryStock>> GetArticleDeliveryStocks(string symbol)
        {
            _appSettings.Read();
            // LastSynchronizationArticles left at DateTime.MinValue means no synchronization time
            // was ever stored, and the method throws instead of querying.
            if (_appSettings.LastSynchronizationArticles == DateTime.MinValue)
            {
                throw new Exception("Nie zsynchronizowano bazy artykułów");
            }
            // AsEnumerable moves the filter into memory, so the ExtensionMethods.Contains
            // comparison runs in C# on every row rather than in SQL.
            var articleDeliveryStocks = (from stocks in _articlesContext.ArticleDeliveryStocks.AsNoTracking().AsEnumerable()
                    where ExtensionMethods.Contains(stocks.ArticleSymbol, symbol, StringComparison.OrdinalIgnoreCase)
                    orderby stocks.WarehauseDeliveryDate
                    select stocks)
                .AsEnumerable();
            return Task.FromResult(articleDeliveryStocks);
        }

        /// <summary>
        /// Same in-memory scan, but it matches DeliveryCode by substring, in storage order. For
        /// example, a code of "12" returns every row whose delivery code contains 12, such as
        /// "A120" or "x12".
        /// </summary>
        public Task<IEnumerable<ArticleDeliveryStock>> GetArticleForDelivery(string deliveryCode)
        {
            _appSettings.Read();
            if (_appSettings.LastSynchronizationArticles == DateTime.MinValue)
            {
                throw new Exception("Nie zsynchronizowano bazy artykułów");
            }
            var articles = (from article in _articlesContext.ArticleDeliveryStocks.AsNoTracking().AsEnumerable()
                where ExtensionMethods.Contains(article.DeliveryCode, deliveryCode, StringComparison.OrdinalIgnoreCase)
                select article).AsEnumerable();
            return Task.FromResult(articles);
        }

        /// <summary>
        /// Builds the article list for the search screen. The sort property is looked up by name
        /// from the SortArticlesBy setting and read by reflection for every row. When
        /// ArticlesListVisible is set, any query runs the full search, including the default empty
        /// one. Otherwise, queries shorter than two characters return null.
        /// </summary>
        public Task<IEnumerable<Article>> GetArticles(string searchQuery = "")
        {
            _appSettings.Read();

            // SortArticlesBy's text must name a public Article property. Otherwise prop is null,
            // and the orderby below throws when the result is enumerated. This lookup also runs
            // before the synchronization check.
            PropertyInfo prop = typeof(Article).GetProperty(_appSettings.SortArticlesBy.ToString());

            if (_appSettings.LastSynchronizationArticles == DateTime.MinValue)
            {
                throw new Exception("Nie zsynchronizowano bazy artykułów");
            }

            IEnumerable<Article> articles;

            if (_appSettings.ArticlesListVisible)
            {
                if (_appSettings.SyncOptionalDeliveryCode)
                {
                    // Symbols of articles whose optional barcodes contain the query. An article
                    // matches either on its own fields or by appearing in this list, which is
                    // scanned linearly for each row.
                    var articleIds = GetArticleIdsByOptionalBarcode(searchQuery);

                    // An article matches if any of seven text fields contains the query, ignoring
                    // case. For example, the query "A-1" finds an article whose Location2 is
                    // "a-12" even if its name and barcode do not match.
                    articles = (from article in _articlesContext.Articles.AsNoTracking().AsEnumerable()
                            where
                            ExtensionMethods.Contains(article.PrimaryBarcode, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Name, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Symbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location2, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location3, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.SupplierSymbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            articleIds.Contains(article.Symbol)
                            orderby prop.GetValue(article)
                            select article).AsEnumerable();
                }
                else
                {
                    // Same seven-field match without the optional barcode lookup.
                    articles = (from article in _articlesContext.Articles.AsNoTracking().AsEnumerable()
                            where
                            ExtensionMethods.Contains(article.PrimaryBarcode, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Name, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Symbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location2, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location3, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.SupplierSymbol, searchQuery, StringComparison.OrdinalIgnoreCase)
                            orderby prop.GetValue(article)
                            select article).AsEnumerable();
                }
            }
            else
            {
                // Queries of zero or one character return null instead of an empty sequence. For
                // example, "x" yields null, while "xy" runs the search.
                if (searchQuery == "" || searchQuery.Length < 2)
                {
                    articles = null;
                }
                else if (_appSettings.SyncOptionalDeliveryCode)
                {
                    // Same optional-barcode search as the visible-list branch, reached only for
                    // queries of two or more characters.
                    var articleIds = GetArticleIdsByOptionalBarcode(searchQuery);

                    articles = (from article in _articlesContext.Articles.AsNoTracking().AsEnumerable()
                            where
                            ExtensionMethods.Contains(article.PrimaryBarcode, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Name, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Symbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location2, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location3, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.SupplierSymbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            articleIds.Contains(article.Symbol)
                            orderby prop.GetValue(article)
                            select article).AsEnumerable();
                }
                else
                {
                    articles = (from article in _articlesContext.Articles.AsNoTracking().AsEnumerable()
                            where
                            ExtensionMethods.Contains(article.PrimaryBarcode, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Name, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Symbol, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location2, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.Location3, searchQuery, StringComparison.OrdinalIgnoreCase) ||
                            ExtensionMethods.Contains(article.SupplierSymbol, searchQuery, StringComparison.OrdinalIgnoreCase)
                            orderby prop.GetValue(article)
                            select article).AsEnumerable();
                }
            }

            // The stock filter is applied only to a real result, and a null result passes through
            // unchanged. It keeps only articles with Stock greater than zero, so a stock of 0 or a
            // negative stock is dropped.
            if (_appSettings.ShowStockBiggerThanZero && articles != null)
            {
                articles = articles?.Where(x => x.Stock > 0);
            }

            // The returned sequence is still deferred: the article table is read, filtered and
            // sorted again each time the caller enumerates it.
            return Task.FromResult(articles);
        }

        /// <summary>
        /// Creates the article on the remote service first and stages the local row only after that
        /// call returns. The local save comes after the try block, so a remote failure that is
        /// rethrown leaves the local database unchanged.
        /// </summary>
        public async Task CreateArticle(string symbol, string name, string barcode, string groupId, string groupName,
            string location, string location2, string location3)
        {
            var article = new Article
                {
                    Name = name,
                    Symbol = symbol,
                    GroupId = _clientService.GetGroupId(groupName),
                    PrimaryBarcode = barcode,
                    Location = location,
                    Location2 = location2,
                    Location3 = location3,
                    UnitOfMeasure = null
                };
            try
            {
                // The stored password holds the Base64 form of its UTF-8 bytes. Decoding reverses
                // that before it is sent, and a malformed value makes Convert.FromBase64String
                // throw inside this try.
                var loginData = new LoginModel(_appSettings.Username,
                    Encoding.UTF8.GetString(Convert.FromBase64String(_appSettings.Password)));
                await _clientService.CreateArticle(symbol, name, barcode, groupName, location, loginData, location2,
                    location3);
                _articlesContext.Articles.Add(article);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                if (e.Message != null)
                {
                    if (!e.Message.Equals(""))
                    {
                        throw new Exception($"Wystąpił błąd podczas dodawania artykułu. {e.Message}");
                    }

                    throw new Exception($"Wystąpił błąd podczas dodawania artykułu.");
                }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {
                    if (!e.Message.Equals(""))
                    {
                        throw new Exception($"Wystąpił błąd podczas dodawania artykułu. {e.Message}");
                    }

                    throw new Exception($"Wystąpił błąd podczas dodawania artykułu.");
                }

                throw new Exception($"Wystąpił błąd podczas dodawania artykułu.");
            }

            // Saved only after the remote call succeeded. Detaching afterwards lets a later call
            // attach another instance with the same key without a tracking conflict.
            await _articlesContext.SaveChangesAsync();
            _articlesContext.Entry(article).State = EntityState.Detached;
        }

        /// <summary>
        /// Applies the edited values to the local article found by startSymbol, keeping its stock.
        /// It then optionally records optionalBarcode and finally sends the edit to the remote
        /// service. Local changes are saved before the remote call, so a remote failure leaves them
        /// in place.
        /// </summary>
        public async Task EditArticle(string symbol, string name, string barcode, string groupId, string startSymbol,
            string groupName, string location, string location2, string location3, string optionalBarcode)
        {
            var loginData = new LoginModel(_appSettings.Username,
                Encoding.UTF8.GetString(Convert.FromBase64String(_appSettings.Password)));

            // Read untracked so it can be updated from the edited values, while the tracked lookup
            // below is used for Remove.
            var articleDb = _articlesContext.Articles.AsNoTracking().SingleOrDefault(x => x.Symbol.Equals(startSymbol));
            // Stock is copied from the stored row, or 0 when none was found, because the edit form
            // does not supply it.
            var article = new Article
            {
                Name = name,
                Symbol = symbol,
                GroupId = _clientService.GetGroupId(groupName),
                PrimaryBarcode = barcode,
                Location = location,
                Location2 = location2,
                Location3 = location3,
                Stock = articleDb?.Stock ?? 0
            };

            // AutoMapper copies the edited values onto the loaded instance; since Stock was taken
            // from it, that value does not change.
            _mapper.Map(source: article, destination: articleDb);
            // Both lookups use startSymbol, the symbol before the edit, so an article whose symbol
            // is being changed is still found.
            _articlesContext.Articles.Update(articleDb ?? throw new Exception("Błąd przy edycji towaru"));
            _articlesContext.Articles.Remove(_articlesContext.Articles.SingleOrDefault(x => x.Symbol == startSymbol)
                                              ?? throw new Exception("Błąd przy edycji towaru"));
            await _articlesContext.SaveChangesAsync();
            _articlesContext.Entry(articleDb).State = EntityState.Detached;

            if (_appSettings.SyncOptionalDeliveryCode)
            {
                // Max over an empty table is null for int?, so the first id is -1 + 1 = 0; with
                // ids 0 to 4 stored, the next one is 5.
                var count = (_articlesContext.ArticleBarcodes.AsNoTracking().Max(x => (int?)x.Id) ?? -1) + 1;
                // The new barcode id follows the highest stored one, so gaps in the ids do not
                // collide; a barcode the article already has is not stored twice.
                var articleBarcode = new ArticleBarcode() {ArticleId = article.Symbol, Value = optionalBarcode, Id = count};
                if (!_articlesContext.ArticleBarcodes.AsNoTracking().Any(x => x.ArticleId == article.Symbol && x.Value == optionalBarcode))
                {
                    _articlesContext.ArticleBarcodes.Add(articleBarcode);
                    await _articlesContext.SaveChangesAsync();
                }
            }
                // The remote edit runs last, after every local save has completed.
                await _clientService.EditArticle(symbol, name, barcode, groupName, startSymbol, location, loginData,
                    location2, location3, optionalBarcode);
        }

        /// <summary>
        /// Finds an article by exact primary barcode, falling back to its symbol. When optional
        /// barcodes are synced, a second pass also tries the symbol resolved from the optional
        /// barcode table. That pass covers primary barcode, optional barcode and symbol, and its
        /// result replaces the first one.
        /// </summary>
        public async Task<Article> GetArticleForRefreshing(string barcode)
        {
            Article article;

            // SingleOrDefaultAsync throws if two articles share the primary barcode, while the
            // symbol fallback uses FirstOrDefault and takes any one match.
            var art = await _articlesContext.Articles.AsNoTracking().SingleOrDefaultAsync(x =>
                x.PrimaryBarcode.Equals(barcode));

            if (art == null)
            {
                art = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x =>
                    x.Symbol.Equals(barcode));
            }

            article = art;
            
            if (_appSettings.SyncOptionalDeliveryCode)
            {
                var articleId = GetArticleIdsByOptionalBarcodeEqual(barcode);

                art = await _articlesContext.Articles.AsNoTracking().SingleOrDefaultAsync(x =>
                    x.PrimaryBarcode.Equals(barcode) || x.Symbol.Equals(articleId));

                if (art == null)
                {
                    art = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x =>
                        x.Symbol.Equals(barcode));
                }
                article = art;
            }

            // Throws when nothing matched instead of returning null.
            return article ?? throw new Exception("Nie znaleziono towaru");
        }

        public async Task<List<ArticleGroup>> GetArticlesGroups()
        {
            return await _articlesContext.ArticleGroup.AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Returns an empty string when no group has the id. Ids are compared as text, so "7"
        /// matches a group whose Id prints as 7, but "07" does not. The query runs twice when a
        /// group is found.
        /// </summary>
        public string GetGroupName(string GroupId)
        {
            var group = "";
            if (_articlesContext.ArticleGroup.FirstOrDefault(x => x.Id.ToString() == GroupId) != null)
            {
                group = _articlesContext.ArticleGroup.FirstOrDefault(x => x.Id.ToString() == GroupId).Name;
            }

            return group;
        }

        /// <summary>
        /// Writes the new stock to the tracked article and saves synchronously. The save happens
        /// before the token is checked, so cancellation only changes the returned task, not the
        /// stored value.
        /// </summary>
        public Task UpdateArticleStock(string symbol, decimal stock, CancellationToken token)
        {
            var article = _articlesContext.Articles.SingleOrDefault(x => x.Symbol.Equals(symbol));
            if (article == null)
            {
                return Task.FromCanceled(token);
            }

            article.Stock = stock;
            _articlesContext.Articles.Update(article);
            _articlesContext.SaveChanges();


            if (!token.IsCancellationRequested)
            {
                return Task.FromResult(true);
            }

            return Task.FromCanceled(token);
        }

        /// <summary>
        /// The login data is built before the lookup, so a malformed stored password throws even
        /// for a symbol with no local article.
        /// </summary>
        public Task UpdateArticleLocation(string symbol, string location, CancellationToken token)
        {
            var loginData = new LoginModel(_appSettings.Username,
                Encoding.UTF8.GetString(Convert.FromBase64String(_appSettings.Password)));

            var article = _articlesContext.Articles.SingleOrDefault(x => x.Symbol.Equals(symbol));
            if (article == null)
            {
                return Task.FromCanceled(token);
            }

            // The tracked article is changed and saved at once, before the remote update is
            // started.
            article.Location = location;
            _articlesContext.Articles.Update(article);
            _articlesContext.SaveChanges();

            // The local location is already saved when the remote update runs; its task is handed
            // back, so the caller sees its errors.
            var update = _clientService.UpdateLocation(symbol, location, loginData);

            if (!token.IsCancellationRequested)
            {
                return update;
            }

            return Task.FromCanceled(token);
        }

        /// <summary>
        /// Stock figures come straight from the remote service; the local Stock column is neither
        /// read nor updated here.
        /// </summary>
        public async Task<decimal> GetStockForArticle(string symbol, string warehouseName)
        {
            return await _clientService.GetStockForArticle(symbol, warehouseName);
        }

        public async Task<List<ArticleStock>> GetStocksForArticles(string warehouseName)
        {
            return await _clientService.GetAllStocks(warehouseName);
        }

        public async Task<List<ArticleStock>> GetAllStockForArticle(string articleSymbol)
        {
            return await _clientService.GetAllStockForArticle(articleSymbol);
        }

        /// <summary>
        /// Resolves a scanned code through a chain of lookups, each tried only while nothing has
        /// been found. The order is primary barcode or symbol, then optional barcode when synced,
        /// supplier symbol, Location, Location2 and Location3, as enabled in settings. For example,
        /// with location search on, scanning a shelf code returns the first article stored at that
        /// location.
        /// </summary>
        public async Task<Article> GetArticleByBarcode(string barcode)
        {
            // SingleOrDefault throws when the code matches more than one article, for example one
            // article's barcode equal to another's symbol. The later fallbacks use FirstOrDefault
            // and take any one match.
            var article = await _articlesContext.Articles.AsNoTracking().SingleOrDefaultAsync(x =>
                x.PrimaryBarcode.Equals(barcode) || x.Symbol.Equals(barcode));

            if (_appSettings.SyncOptionalDeliveryCode)
            {
                var articleId = GetArticleIdsByOptionalBarcodeEqual(barcode);

                // Reruns the first lookup with the optional barcode's article symbol added, and
                // its result replaces the earlier one.
                article = await _articlesContext.Articles.AsNoTracking().SingleOrDefaultAsync(x =>
                    x.PrimaryBarcode.Equals(barcode) || x.Symbol.Equals(articleId) || x.Symbol.Equals(barcode));
            }

            if (article == null && _appSettings.SearchArticleForSupplierSymbol)
            {
                var supplierArticle = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x => x.SupplierSymbol.Equals(barcode));

                if (supplierArticle != null)
                {
                    article = supplierArticle;
                }
            }
            if (article == null && _appSettings.SearchArticleForLocation)
            {
                var supplierArticle = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x => x.Location.Equals(barcode));

                if (supplierArticle != null)
                {
                    article = supplierArticle;
                }
            }
            if (article == null && _appSettings.SearchArticleForLocation2)
            {
                var supplierArticle = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x => x.Location2.Equals(barcode));

                if (supplierArticle != null)
                {
                    article = supplierArticle;
                }
            }
            if (article == null && _appSettings.SearchArticleForLocation3)
            {
                var supplierArticle = await _articlesContext.Articles.AsNoTracking().FirstOrDefaultAsync(x => x.Location3.Equals(barcode));

                if (supplierArticle != null)
                {
                    article = supplierArticle;
                }
            }
            return article ?? throw new Exception("Nie znaleziono towaru o podanym kodzie kreskowym");
        }

        /// <summary>
        /// Adds a scanned quantity to document id. For some receiving document types it first
        /// checks the delivery code remotely. It then deletes items left without a document.
        /// Finally it either merges into the existing line for the same article, when
        /// SumArticlesToOnePosition is set, or appends a new line, with demo builds capped at five
        /// lines.
        /// </summary>
        public async Task AddArticleToDocument(string id, Article article, decimal quantity, ArticleDeliveryStock DeliveryCode = null)
        {
            // Searched only among Document entities already tracked in memory; no database query
            // is issued.
            var localNoteContext = _documentContext.Documents.Local.FirstOrDefault(x => x.Id.Equals(id));

            if (_appSettings.CheckInRealTimeSerialCodeAndSerialQuantity && _appSettings.CanAddedDeliveryCode && DeliveryCode != null && !string.IsNullOrEmpty(DeliveryCode.DeliveryCode))
            {
                // The remote serial check applies only to the PZ, PZV, PW and ZD document types.
                if (localNoteContext.Type == DocumentType.PZ || localNoteContext.Type == DocumentType.PZV || localNoteContext.Type == DocumentType.PW || localNoteContext.Type == DocumentType.ZD)
                {
                    _clientService.CheckSerialNumberAndSerialQuantity(article.Symbol, quantity, DeliveryCode.DeliveryCode, _appSettings.MagName);
                }
            }



            // Items with a null DocumentId are deleted and saved before anything is added.
            var localDocumentItem = _documentContext.Items.Where(x => x.DocumentId.Equals(null));
            if (localDocumentItem.Any())
            {
                _documentContext.Items.RemoveRange(localDocumentItem);
                await _documentContext.SaveChangesAsync();
            }

            if (_appSettings.SumArticlesToOnePosition)
            {
                // The merge target is this document's single line whose article symbol matches;
                // two such lines make SingleOrDefaultAsync throw.
                var items = _documentContext.Items.Include(x => x.Article).Where(x => x.DocumentId.Equals(id));
                var value = await items.SingleOrDefaultAsync(x => x.Article.Symbol.Equals(article.Symbol));
                if (value != null)
                {
                    // Quantities add up: a line holding 3 plus a scan of 2 gives 5, and a negative
                    // quantity lowers it.
                    value.Quantity += quantity;
                    value.Timestamp = DateTime.Now;
                    if (DeliveryCode != null)
                    {
                        value.DeliveryCode = DeliveryCode.DeliveryCode;
                        // SubiektID must parse as an int, or int.Parse throws. A value of zero or
                        // below leaves DCDispositionID as it was.
                        if (int.Parse(DeliveryCode.SubiektID) > 0)
                        {
                            value.DCDispositionID = int.Parse(DeliveryCode.SubiektID);
                        }
                        if (_appSettings.AddExpirationDateToDeliveryCode)
                        {
                            value.DeliveryExpirationDate = DeliveryCode.ExpirationDate;
                        }
                    }
                    _documentContext.Items.Update(value);
                    _documentContext.SaveChanges();
                }
                else
                {
                    // The five-line demo limit applies only when a new line would be added;
                    // merging into an existing line is never capped.
                    if (items.Count() >= 5 && App.AppDetails.Demo)
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        Vibration.Vibrate(300);
                        throw new Exception("W wersji demo dokument nie może posiadać więcej niż 5 pozycji");
                    }
                    var documentItem = new DocumentItem();
                    documentItem.Article = article;
                    documentItem.Quantity = quantity;
                    documentItem.DocumentId = id;
                    documentItem.Timestamp = DateTime.Now;
                    if (DeliveryCode != null)
                    {
                        documentItem.DeliveryCode = DeliveryCode.DeliveryCode;
                        if (int.Parse(DeliveryCode.SubiektID) > 0)
                        {
                            documentItem.DCDispositionID = int.Parse(DeliveryCode.SubiektID);
                        }
                        if (_appSettings.AddExpirationDateToDeliveryCode)
                        {
                            documentItem.DeliveryExpirationDate = DeliveryCode.ExpirationDate;
                        }
                    }
                    _documentContext.Items.Add(documentItem);
                    _documentContext.SaveChanges();
                }
            }
            else
            {
                // Without merging, every add creates a line, so in demo mode the add that would
                // make a sixth line throws after the sound and vibration.
                if (_documentContext.Items.Include(x => x.Article).Where(x => x.DocumentId.Equals(id)).Count() >=
                    5 &&
                    App.AppDetails.Demo)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    Vibration.Vibrate(300);
                    throw new Exception("W wersji demo dokument nie może posiadać więcej niż 5 pozycji");
                }

                var documentItem = new DocumentItem();
                documentItem.Article = article;
                documentItem.Quantity = quantity;
                documentItem.DocumentId = id;
                documentItem.Timestamp = DateTime.Now;
                if (DeliveryCode != null)
                {
                    documentItem.DeliveryCode = DeliveryCode.DeliveryCode;
                    if (int.Parse(DeliveryCode.SubiektID) > 0)
                    {
                        documentItem.DCDispositionID = int.Parse(DeliveryCode.SubiektID);
                    }
                    if (_appSettings.AddExpirationDateToDeliveryCode)
                    {
                        documentItem.DeliveryExpirationDate = DeliveryCode.ExpirationDate;
                    }
                }
                _documentContext.Items.Add(documentItem);
                _documentContext.SaveChanges();
            }
        }

        /// <summary>
        /// Records a picked quantity for an order on the document side. An existing document line
        /// for the article, narrowed by pozycjaId when positive, is increased after checks against
        /// the ordered quantity and against going below zero. Otherwise, a new line is created only
        /// if the order contains the article. Delivery codes accumulate in the line's DeliveryCode
        /// text as tagged segments.
        /// </summary>
        public async Task AddArticleToOrder(string id, Article article, decimal quantity, ArticleDeliveryStock DeliveryCode = null, int pozycjaId = 0)
        {
            var orderItems = _ordersContext.Items.Include(x => x.Article).Where(x => x.DocumentId.Equals(id));
            var items = _documentContext.Items.Include(x => x.Article).Where(x => x.DocumentId.Equals(id));
            // The remote serial check runs only for ids containing "ZK " and for a non-empty
            // delivery code.
            if (_appSettings.CheckInRealTimeSerialCodeAndSerialQuantity && _appSettings.CanAddedDeliveryCodeToOrder && id.Contains("ZK ") && DeliveryCode != null && !string.IsNullOrEmpty(DeliveryCode.DeliveryCode))
            {
                _clientService.CheckSerialNumberAndSerialQuantity(article.Symbol, quantity, DeliveryCode.DeliveryCode, _appSettings.MagName);
            } 

            //Sprawdzenie czy towar jest już w dokumencie (Ilość towaru w dokumencie może być mniejsza od ilości fizycznej)
            DocumentItem value;
            if (pozycjaId > 0)
            {
                // With a position id, the match requires that position; otherwise any line of the
                // article in this document counts.
                value = await items.FirstOrDefaultAsync(x =>
                x.Article.Symbol.Equals(article.Symbol) && x.PozycjaId == pozycjaId && x.DocumentId == id);
            }
            else
            {
                value = await items.FirstOrDefaultAsync(x =>
                    x.Article.Symbol.Equals(article.Symbol) && x.DocumentId == id);
            }
            if (value != null)
            {
                // The order line is matched by pozycjaId first, falling back to any order line for
                // the same article.
                var valueInOrder = orderItems.SingleOrDefault(x =>
                    x.Article.Symbol.Equals(article.Symbol) && x.PozycjaId == pozycjaId);
                
                if (valueInOrder != null && valueInOrder.PozycjaId != pozycjaId)
                {
                    _ordersContext.Entry(valueInOrder).Reload();
                }
                if (valueInOrder == null)
                {
                    valueInOrder = orderItems.FirstOrDefault(x =>
                        x.Article.Symbol.Equals(article.Symbol));
                }
                
                // Example: with 4 picked, a scan of 3 and 6 ordered, 4 + 3 = 7 exceeds 6 and
                // throws, while a scan of 2 gives 6 and passes.
                if (valueInOrder != null && value.Quantity + quantity > valueInOrder.Quantity)
                {
                    throw new Exception(
                        $"Towar już został skompletowany lub podałeś za dużą ilość do skompletowania (Skompletowano: {value.Quantity:N2} szt., zeskanowano: {quantity:N2} szt., całkowita ilość do zeskanowania: {valueInOrder.Quantity:N2} szt.)");
                }

                // Negative quantities undo scans. Undoing 5 when 3 were picked gives -2 and
                // throws.
                if (value.Quantity + quantity < 0)
                {
                    throw new Exception("Próbowano anulować skanowanie większej ilości produktu niż zostało zeskanowane");
                }

                value.Quantity += quantity;
                if (DeliveryCode != null)
                {
                    // Each scan with a delivery code appends a segment, and segments after the
                    // first are preceded by <NextDC>. A line scanned twice therefore holds the
                    // first segment, then <NextDC>, then the second segment, each with its own
                    // quantity.
                    if (!string.IsNullOrEmpty(value.DeliveryCode))
                    {
                        value.DeliveryCode = $"{value.DeliveryCode}<NextDC><DeliveryCode>{DeliveryCode.DeliveryCode}</DeliveryCode><DCDispositionID>{DeliveryCode.SubiektID}</DCDispositionID><Quantity>{quantity}</Quantity><DeliveryExpirationDate>{DeliveryCode.ExpirationDate}</DeliveryExpirationDate>";
                    }
                    else
                    {
                        value.DeliveryCode = $"<DeliveryCode>{DeliveryCode.DeliveryCode}</DeliveryCode><DCDispositionID>{DeliveryCode.SubiektID}</DCDispositionID><Quantity>{quantity}</Quantity><DeliveryExpirationDate>{DeliveryCode.ExpirationDate}</DeliveryExpirationDate>";
                    }
                }

                _documentContext.Items.Update(value);
                _documentContext.SaveChanges();
            }
            else
            {
                if (_documentContext.Items.Include(x => x.Article).Where(x => x.DocumentId.Equals(id)).Count() >=
                    5 && App.AppDetails.Demo)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    Vibration.Vibrate(300);
                    throw new Exception("W wersji demo dokument nie może posiadać więcej niż 5 pozycji");
                }

                // When the order does not contain the article, a message is shown and the method
                // returns without adding anything.
                if (!orderItems.Any(x => x.Article.Symbol.Equals(article.Symbol)))
                {
                    await PageNavigationHelper.ShowError("Infrormacja", "Nie znaleziono towaru w zamówieniu.");
                    return;
                }

                var orderItem = orderItems.FirstOrDefault(x => x.Article.Symbol.Equals(article.Symbol));
                if (orderItem != null && orderItem.PozycjaId != pozycjaId)
                {
                    _ordersContext.Entry(orderItem).Reload();
                }
              
                // There is no earlier document line, so only this scan is checked against the
                // ordered quantity. For example, a scan of 8 against 6 ordered throws.
                if (orderItem != null && quantity > orderItem.Quantity)
                {
                    throw new Exception(
                        $"Towar już został skompletowany lub podałeś za dużą ilość do skompletowania (Zeskanowano: {quantity:N2} szt., całkowita ilość do zeskanowania: {orderItem.Quantity:N2} szt.)");
                }

                var localDocumentItem = _documentContext.Items.Where(x => x.DocumentId.Equals(null));
                if (localDocumentItem.Any())
                {
                    _documentContext.Items.RemoveRange(localDocumentItem);
                    await _documentContext.SaveChangesAsync();
                }

                var localDocument = _documentContext.Documents.Local
                    .FirstOrDefault(x => x.Id.Equals(id)); //Czyszczenie cache z bazy danych w celu odświeżenia pozycji z zamówienia
                if (localDocument != null)
                {
                    foreach (var item in localDocument.Items)
                    {
                        _documentContext.Entry(item).State = EntityState.Detached;
                        _documentContext.Entry(item.Article).State = EntityState.Detached;
                    }

                    _documentContext.Entry(localDocument).State = EntityState.Detached;
                }

                // Zeroing the ids gives both entities their default key, so Add treats any
                // untracked one among them as new for the database to key.
                article.Id = 0;
                var documentItem = new DocumentItem()
                {
                    Id = 0,
                    Article = article,
                    Quantity = quantity,
                    DocumentId = id,
                    PozycjaId = orderItem == null ? 0 : orderItem.PozycjaId
                };
                if (DeliveryCode != null)
                {
                    documentItem.DeliveryCode =
                        $"<DeliveryCode>{DeliveryCode.DeliveryCode}</DeliveryCode><DCDispositionID>{DeliveryCode.SubiektID}</DCDispositionID><Quantity>{quantity}</Quantity><DeliveryExpirationDate>{DeliveryCode.ExpirationDate}</DeliveryExpirationDate>";
                }
                _documentContext.Items.Add(documentItem);
                await _documentContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Null when no article has the symbol; SingleOrDefault throws if several do.
        /// </summary>
        public string GetDefaultUnitOfMeasure(string symbol) =>_articlesContext.Articles.SingleOrDefault(x => x.Symbol.Equals(symbol))?.UnitOfMeasure;

        /// <summary>
        /// Returns an empty list for a null or empty query, so nothing matches by optional barcode.
        /// Otherwise it returns the article symbols of every barcode containing the query, repeated
        /// when an article has several matching barcodes.
        /// </summary>
        private List<string> GetArticleIdsByOptionalBarcode(string searchQuery)
        {
            var articleId = new List<string>();
            if (!string.IsNullOrEmpty(searchQuery))
            {
                articleId = (from article in _articlesContext.ArticleBarcodes.AsNoTracking().AsEnumerable()
                    where
                    ExtensionMethods.Contains(article.Value, searchQuery, StringComparison.OrdinalIgnoreCase)
                    select article.ArticleId)
                    .ToList();
            }

            return articleId;
        }

        /// <summary>
        /// Exact case-insensitive match done in memory, returning null when none matches.
        /// SingleOrDefault throws if two stored values are equal ignoring case, for example "abc"
        /// and "ABC".
        /// </summary>
        private string GetArticleIdsByOptionalBarcodeEqual(string searchQuery)
        {
            var articleId = _articlesContext.ArticleBarcodes.AsNoTracking().AsEnumerable()
                .SingleOrDefault(x => string.Equals(x.Value, searchQuery, StringComparison.OrdinalIgnoreCase))?.ArticleId;
            return articleId;
        }


        /// <summary>
        /// Downloads the label from the remote service and sends its first string, as UTF-8 bytes,
        /// to the paired device whose address equals MobilePrinterMacAddress. When no paired device
        /// has that address, a message is shown and nothing is printed.
        /// </summary>
        public async Task PrintLabel(Article article)
        {
            var etiFile = await _clientService.DownloadLabelToPrint(article);

            // Only the first element is sent; an empty download makes this indexing throw.
            byte[] data = Encoding.UTF8.GetBytes(etiFile[0]);

            var pairedDevices = GetPairedDevices();
            // The address comparison is exact and case-sensitive, so the setting must be written
            // exactly as the device reports it.
            var phone = pairedDevices.FirstOrDefault(x => x.Address.Equals(_appSettings.MobilePrinterMacAddress));
            if (phone == null)
            {
                await PageNavigationHelper.ShowError("Informacja", "Nie znaleziono drukarki.");
                return;
            }

            // A new RFCOMM socket is created on each call for the fixed service UUID, and it
            // starts out unconnected.
            BluetoothSocket socket =
                phone.CreateRfcommSocketToServiceRecord(UUID.FromString(
                    "00001101-0000-1000-8000-00805f9b34fb"));
            if (socket.IsConnected)
            {
                socket.Close();
            }

            // Connect blocks until the link is up or throws. The socket is closed after writing
            // or a failure, so the printer takes the next connection.
            try
            {
                socket.Connect();
                socket.OutputStream.Write(data, 0, data.Length);
            }
            finally
            {
                socket.Close();
            }
        }
        
        /// <summary>
        /// Throws when the device has no Bluetooth adapter or the adapter is turned off. Otherwise
        /// it returns the bonded devices, which may be an empty list.
        /// </summary>
        public List<BluetoothDevice> GetPairedDevices()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                throw new Exception("Adapter bluetooth jest niedostępny");
            }

            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                throw new Exception("Proszę włączyć bluetooth");
            }

            return BluetoothAdapter.DefaultAdapter.BondedDevices.ToList();
        }
    }
}
