using CommonM.Models;
using Microsoft.EntityFrameworkCore;

namespace MobileAppMvvm.DAL
{
    /// <summary>Contractors.db: contractors with their phones and groups as the server sends them.</summary>
    public class ContractorsContext : LocalDbContext
    {
        public ContractorsContext() : base("Contractors.db") { }

        public DbSet<Contractor> Contractors { get; set; }
    }
}
