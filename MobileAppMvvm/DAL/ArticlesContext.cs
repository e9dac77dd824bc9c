/*
 * EF Core context over Articles.db with four sets: articles, barcodes, delivery stocks and groups;
 * unlike the document and order contexts, its constructor does not create the schema.
 */
using CommonM.Models;
using Microsoft.EntityFrameworkCore;

namespace MobileAppMvvm.DAL
{
    /// <summary>Articles.db: the warehouse's articles as the server sends them.</summary>
    public class ArticlesContext : LocalDbContext
    {
        public ArticlesContext() : base("Articles.db") { }

        public DbSet<Article> Articles { get; set; }
        public DbSet<ArticleBarcode> ArticleBarcodes { get; set; }
        public DbSet<ArticleDeliveryStock> ArticleDeliveryStocks { get; set; }
        public DbSet<ArticleGroup> ArticleGroup { get; set; }
    }
}
