/*
 * Keeps the app's own documents in the documents database context and edits them for the pages. It
 * lists and searches documents by type, creates numbered documents, stores mapped view models,
 * changes single fields of documents and lines, and sends a document through the client service.
 * Numbers come from per-type counters in AppSettings, which ChangeCounter moves and saves, and
 * DeductNumber undoes the last number handed out for a type. Every access to the context runs
 * under a lock on the context itself. The private helpers Store, Create, GiveBack and Remove
 * expect their caller to hold that lock already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using CommonM.Models;
using Microsoft.EntityFrameworkCore;
using MobileAppMvvm.DAL;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// The app's own documents and the local completion copies of orders, kept in
    /// Documents.db; numbers come from the per-type counters of the settings.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// Besides serving queries, this object is the lock used by every method here, so only one
        /// database operation runs at a time through this service.
        /// </summary>
        private readonly DocumentsContext _context;
        private readonly IClientService _clientService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Taken once from the settings service; ChangeCounter writes the counters into this same
        /// object and saves it.
        /// </summary>
        private readonly AppSettings _appSettings;

        public DocumentService(DocumentsContext context, IClientService clientService, IMapper mapper, ISettingsService settingsService)
        {
            _context = context;
            _clientService = clientService;
            _mapper = mapper;
            _appSettings = settingsService.Get();
        }

        public Task<IEnumerable<Document>> GetDocuments(DocumentType type, string searchQuery = "")
        {
            // OfType ends in ToList, so the query finishes inside the lock, and the returned task
            // is already complete.
            lock (_context)
                return Task.FromResult<IEnumerable<Document>>(OfType(_context.Documents, type, searchQuery));
        }

        /// <summary>The documents of a type whose number, contractor or original number holds the search, newest first.</summary>
        internal static List<Document> OfType(IQueryable<Document> documents, DocumentType type, string searchQuery)
        {
            // A null search becomes empty, which matches every document of the type. Both the
            // search text and each field are lowercased, so matching ignores case; for example,
            // the search "ab" finds a contractor named "ABC Trade". The order service runs this
            // same filter over its own context.
            var search = (searchQuery ?? "").ToLower();
            return documents
                .Where(d => d.Type == type)
                .Where(d => search == "" || d.Id.ToLower().Contains(search) || d.ContractorName.ToLower().Contains(search) || d.OriginalNumber.ToLower().Contains(search))
                .OrderByDescending(d => d.Date)
                .ToList();
        }

        public Task<Document> GetDocumentDetails(string docId)
        {
            // The lines are loaded with the header; the result is null when no document has the
            // id.
            lock (_context)
                return Task.FromResult(_context.Documents.Include(d => d.Items).FirstOrDefault(d => d.Id == docId));
        }

        public bool IsDocumentExist(string id)
        {
            lock (_context)
                return _context.Documents.Any(d => d.Id == id);
        }

        /// <summary>
        /// Stores the document's header: a new document (the local copy of an order) starts with
        /// no lines, a known one keeps its lines.
        /// </summary>
        public void AddDocument(DocumentViewModel document)
        {
            lock (_context)
                Store(document);
        }

        private void Store(DocumentViewModel document)
        {
            // Looks the document up by Id. A missing document is created from the view model, and
            // an existing one is overwritten by mapping onto the tracked entity.
            var stored = _context.Documents.FirstOrDefault(d => d.Id == document.Id);
            if (stored == null)
            {
                stored = _mapper.Map<Document>(document);
                // Replaces whatever lines the mapping produced, so a newly stored document always
                // starts with none.
                stored.Items = new List<DocumentItem>();
                _context.Documents.Add(stored);
            }
            else
                _mapper.Map(document, stored);
            // One SaveChanges covers both the insert path and the update path.
            _context.SaveChanges();
        }

        public Document CreateDocument(DocumentType type)
        {
            lock (_context)
                return Create(type);
        }

        private Document Create(DocumentType type)
        {
            _appSettings.CheckDocumentsCounters();
            // A step of 1 takes the next number. For example, with the PZ counter at 4 the new
            // document gets 5, and the settings are saved with 5 before the document is added.
            var number = ChangeCounter(type, 1);
            var document = new Document
            {
                Id = DocumentNumber(type, number),
                Type = type,
                Date = DateTime.Now,
                WarehouseIn = _appSettings.MagName,
                Items = new List<DocumentItem>()
            };
            _context.Documents.Add(document);
            _context.SaveChanges();
            return document;
        }

        /// <summary>
        /// Numbers have the form "&lt;type&gt; &lt;counter&gt;/&lt;current year&gt;", so WZ with
        /// counter 5 gives "WZ 5/" followed by the year. The year is read on every call, so a
        /// number built in an earlier year no longer matches.
        /// </summary>
        private static string DocumentNumber(DocumentType type, int number) => $"{type} {number}/{DateTime.Now.Year}";

        /// <summary>Moves the type's counter by step, saves it and returns the new value.</summary>
        private int ChangeCounter(DocumentType type, int step)
        {
            int number;
            // A step of 0 only reads the counter, although the settings are still saved; GiveBack
            // uses this to learn the last number before it steps back with -1.
            switch (type)
            {
                case DocumentType.PZ: number = _appSettings.DocumentsPZLastNumber += step; break;
                case DocumentType.WZ: number = _appSettings.DocumentsWZLastNumber += step; break;
                case DocumentType.PZV: number = _appSettings.DocumentsPZVLastNumber += step; break;
                case DocumentType.WZV: number = _appSettings.DocumentsWZVLastNumber += step; break;
                case DocumentType.ZK: number = _appSettings.DocumentsZKLastNumber += step; break;
                case DocumentType.INW: number = _appSettings.DocumentsINWLastNumber += step; break;
                case DocumentType.PW: number = _appSettings.DocumentsPWLastNumber += step; break;
                case DocumentType.RW: number = _appSettings.DocumentsRWLastNumber += step; break;
                case DocumentType.MM: number = _appSettings.DocumentsMMLastNumber += step; break;
                // Any other type has no counter and gets no number; the exception is thrown before
                // anything is saved.
                default: throw new ArgumentException("Nie można utworzyć dokumentu typu " + type);
            }
            _appSettings.Save();
            return number;
        }

        /// <summary>Gives the last number of the type back, with the empty document that carried it.</summary>
        public void DeductNumber(DocumentType type)
        {
            lock (_context)
                GiveBack(type);
        }

        private void GiveBack(DocumentType type)
        {
            // Reads the current counter, for example 5 for WZ, and looks for "WZ 5/<year>". That
            // document is removed only if it has no lines, and the counter then drops to 4 whether
            // or not a document was found.
            var number = ChangeCounter(type, 0);
            var document = _context.Documents.Include(d => d.Items).FirstOrDefault(d => d.Id == DocumentNumber(type, number));
            if (document != null && document.Items.Count == 0)
            {
                _context.Documents.Remove(document);
                _context.SaveChanges();
            }
            // A counter already at zero stays at zero.
            if (number > 0)
                ChangeCounter(type, -1);
        }

        public void RemoveDocument(string documentId)
        {
            lock (_context)
                Remove(documentId);
        }

        private void Remove(string documentId)
        {
            var document = _context.Documents.Include(d => d.Items).FirstOrDefault(d => d.Id == documentId);
            if (document == null)
                return;
            // The lines are loaded with Include and deleted together with the header in the one
            // SaveChanges below.
            _context.Items.RemoveRange(document.Items);
            _context.Documents.Remove(document);
            _context.SaveChanges();
        }

        public void RemoveDocumentItem(string documentId, int documentItemId)
        {
            lock (_context)
            {
                // Matches both the document id and the line id, so a line id that belongs to
                // another document removes nothing.
                var item = _context.Items.FirstOrDefault(i => i.DocumentId == documentId && i.Id == documentItemId);
                if (item == null)
                    return;
                _context.Items.Remove(item);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Sends the stored document to the server as the logged-in user, then marks it sent or
        /// removes it as the settings say.
        /// </summary>
        public async Task SendDocument(string documentId)
        {
            // An unknown id makes GetDocumentDetails return null, which becomes an exception
            // before anything is sent.
            var document = await GetDocumentDetails(documentId) ?? throw new Exception("Nie znaleziono dokumentu " + documentId);
            // The stored password is Base64 of UTF-8 text and is decoded here for the login;
            // malformed Base64 throws a FormatException.
            var login = new LoginModel(_appSettings.Username, Encoding.UTF8.GetString(Convert.FromBase64String(_appSettings.Password)));
            // The empty third argument is the same value OrderService.SendOrder passes for a plain
            // send.
            await _clientService.CreateDocument(document, login, "");
            // The document changes only after the server call returns without an exception; a
            // failed send leaves it stored and not marked sent.
            if (_appSettings.RemoveNewDocumentAfterSent)
            {
                RemoveDocument(documentId);
                return;
            }
            UpdateDocument(documentId, d => d.IsSent = true);
        }

        /// <summary>The pages read and write from the main thread and from workers: one at a time.</summary>
        private void UpdateItem(int documentItemId, Action<DocumentItem> change)
        {
            // An id that no longer exists is ignored, and nothing is saved.
            lock (_context)
            {
                var item = _context.Items.FirstOrDefault(i => i.Id == documentItemId);
                if (item == null)
                    return;
                change(item);
                _context.SaveChanges();
            }
        }

        private void UpdateDocument(string documentId, Action<Document> change)
        {
            lock (_context)
            {
                // Loads the header without its lines, so a change made through this helper can
                // only touch document fields.
                var document = _context.Documents.FirstOrDefault(d => d.Id == documentId);
                if (document == null)
                    return;
                change(document);
                _context.SaveChanges();
            }
        }

        public void ChangeDocumentItemQuantity(int documentItemId, decimal val) => UpdateItem(documentItemId, i => i.Quantity = val);

        public void ChangeDocumentComment(string documentId, string comment) => UpdateDocument(documentId, d => d.Comment = comment);

        public void SetCompleted(string id) => UpdateDocument(id, d => d.IsCompleted = true);

        public void SetWarehouses(string id, string warehouseIn, string warehouseOut)
            => UpdateDocument(id, d => { d.WarehouseIn = warehouseIn; d.WarehouseOut = warehouseOut; });

        public void SetInvoiceId(string docId, string invoiceId) => UpdateDocument(docId, d => d.InvoiceId = invoiceId);

        public Task UpdateArticleStockInDocument(string docId, string symbol, decimal stock, CancellationToken token)
        {
            lock (_context)
            {
                // The document filter runs in the database. The symbol test runs in memory after
                // ToList, and lines whose Article is null are skipped.
                foreach (var item in _context.Items.Where(i => i.DocumentId == docId).ToList().Where(i => i.Article?.Symbol == symbol))
                    item.Article.Stock = stock;
                _context.SaveChanges();
            }
            // All of the work is done synchronously under the lock, and the returned task is
            // already complete.
            return Task.CompletedTask;
        }

        public Task UpdateArticleStockInDocumentItem(int docItemId, decimal stock, CancellationToken token)
        {
            UpdateItem(docItemId, i => i.Article.Stock = stock);
            return Task.CompletedTask;
        }

        /// <summary>Sets the line's delivery as ArticleService does when it adds one.</summary>
        public void ChangeDocumentItemDeliveryCode(int documentItemId, ArticleDeliveryStock deliveryCode)
            => UpdateItem(documentItemId, item =>
            {
                // The delivery code is always copied. The disposition id is copied only when
                // SubiektID parses as a positive integer: "17" sets 17, while "0" or "abc" keeps
                // the old value. The expiration date is copied only when the setting asks for it.
                item.DeliveryCode = deliveryCode.DeliveryCode;
                if (int.TryParse(deliveryCode.SubiektID, out var dispositionId) && dispositionId > 0)
                    item.DCDispositionID = dispositionId;
                if (_appSettings.AddExpirationDateToDeliveryCode)
                    item.DeliveryExpirationDate = deliveryCode.ExpirationDate;
            });

        public Task ChangeDocumentItemLocation(int documentItemId, string location, CancellationToken token)
        {
            // Like the other single-field changes, this goes through UpdateItem, which locks,
            // finds the line by id and saves.
            UpdateItem(documentItemId, i => i.Article.Location = location);
            return Task.CompletedTask;
        }

        public Task ChangeDocumentItemDescription(int documentItemId, string description, CancellationToken token)
        {
            UpdateItem(documentItemId, i => i.Description = description);
            return Task.CompletedTask;
        }
    }
}
