using CommonM.Models;
using Microsoft.EntityFrameworkCore;

namespace MobileAppMvvm.DAL
{
    /// <summary>Documents.db: the app's own documents and the completions of orders.</summary>
    public class DocumentsContext : LocalDbContext
    {
        public DocumentsContext() : base("Documents.db")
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
