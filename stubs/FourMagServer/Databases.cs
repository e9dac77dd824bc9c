// The SQLite files the 4MAG server stand-in sends to the app: the same tables as the app's
// ArticlesContext, ContractorsContext and OrdersContext.
using System;
using System.IO;
using CommonM.Models;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace FourMagServer
{
    public abstract class FileContext : DbContext
    {
        private readonly string _path;

        protected FileContext(string path) => _path = path;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite("Data Source=" + _path + ";Pooling=False");

        /// <summary>Builds a database file with the rows the fill adds and returns its bytes.</summary>
        public static Stream Build<T>(string folder, Func<string, T> create, Action<T> fill) where T : FileContext
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".db");
            using (var context = create(path))
            {
                context.Database.EnsureCreated();
                fill(context);
                context.SaveChanges();
            }
            SqliteConnection.ClearAllPools();
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return new MemoryStream(bytes);
        }
    }

    public class ArticlesFile : FileContext
    {
        public ArticlesFile(string path) : base(path) { }

        public DbSet<Article> Articles { get; set; }
        public DbSet<ArticleBarcode> ArticleBarcodes { get; set; }
        public DbSet<ArticleDeliveryStock> ArticleDeliveryStocks { get; set; }
        public DbSet<ArticleGroup> ArticleGroup { get; set; }

        /// <summary>The app numbers new extra barcodes from the row count: the ids start at 0.</summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
            => modelBuilder.Entity<ArticleBarcode>().Property(b => b.Id).ValueGeneratedNever();
    }

    public class ContractorsFile : FileContext
    {
        public ContractorsFile(string path) : base(path) { }

        public DbSet<Contractor> Contractors { get; set; }
    }

    public class OrdersFile : FileContext
    {
        public OrdersFile(string path) : base(path) { }

        public DbSet<Document> Documents { get; set; }
        public DbSet<DocumentItem> Items { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
            => modelBuilder.Entity<DocumentItem>().OwnsOne(i => i.Article);
    }
}
