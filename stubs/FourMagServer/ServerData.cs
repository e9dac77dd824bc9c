// The 4MAG server stand-in's data: read from data.json beside the program; what the app sends
// (documents, new and edited articles, locks) changes it in memory, and the received documents
// are also written to documents.json in the server's state folder.
using System.Collections.Generic;
using CommonM.Models;

namespace FourMagServer
{
    public class ServerData
    {
        public string ProxyType { get; set; }
        public string AdminPassword { get; set; }
        public List<string> Warehouses { get; set; } = new List<string>();
        public List<string> Branches { get; set; } = new List<string>();
        public List<ServerUser> Users { get; set; } = new List<ServerUser>();
        public List<string> LocationDescriptions { get; set; } = new List<string>();
        public List<ArticleGroup> Groups { get; set; } = new List<ArticleGroup>();
        public string LabelTemplate { get; set; }
        public List<ServerArticle> Articles { get; set; } = new List<ServerArticle>();
        public List<Contractor> Contractors { get; set; } = new List<Contractor>();
        public List<Flag> Flags { get; set; } = new List<Flag>();
        public List<CompletationStatuses> CompletionStatuses { get; set; } = new List<CompletationStatuses>();
        public List<ServerOrder> Orders { get; set; } = new List<ServerOrder>();
    }

    public class ServerUser
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Warehouse { get; set; }
    }

    public class ServerArticle : Article
    {
        public List<string> Barcodes { get; set; } = new List<string>();
        public Dictionary<string, decimal> Stocks { get; set; } = new Dictionary<string, decimal>();
        public List<ServerDelivery> Deliveries { get; set; } = new List<ServerDelivery>();
    }

    public class ServerDelivery
    {
        public string DeliveryCode { get; set; }
        public string ExpirationDate { get; set; }
        public string Warehouse { get; set; }
        public decimal Stock { get; set; }
        public string DocumentNumber { get; set; }
    }

    public class ServerOrder
    {
        public string Id { get; set; }
        public DocumentType Type { get; set; }
        public int DaysAgo { get; set; }
        public string ContractorId { get; set; }
        public string ContractorName { get; set; }
        public string WarehouseIn { get; set; }
        public string OriginalNumber { get; set; }
        public string Flag { get; set; }
        public bool IsDone { get; set; }
        public List<ServerOrderLine> Lines { get; set; } = new List<ServerOrderLine>();
    }

    public class ServerOrderLine
    {
        public int PozycjaId { get; set; }
        public string Symbol { get; set; }
        public decimal Quantity { get; set; }
    }
}
