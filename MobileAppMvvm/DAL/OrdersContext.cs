using CommonM.Models;
using Microsoft.EntityFrameworkCore;

namespace MobileAppMvvm.DAL
{
    /// <summary>
    /// Orders.db: the orders to complete, with their lines, as the server sends them; empty
    /// until the first order synchronisation.
    /// </summary>
    public class OrdersContext : LocalDbContext
    {
        public OrdersContext() : base("Orders.db")
        {
            Database.EnsureCreated();
        }

        public DbSet<Document> Documents { get; set; }
        public DbSet<DocumentItem> Items { get; set; }

        /// <summary>A line keeps its own copy of the article as it was when the line was made.</summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
            => modelBuilder.Entity<DocumentItem>().OwnsOne(i => i.Article);
    }
}
