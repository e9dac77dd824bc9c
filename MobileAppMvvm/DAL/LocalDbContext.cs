using System;
using System.IO;
using Microsoft.EntityFrameworkCore;

namespace MobileAppMvvm.DAL
{
    /// <summary>
    /// A SQLite database file in the app's local data folder; the synchronisation downloads the
    /// files of the server's data and DeleteBd removes one before a new download.
    /// </summary>
    public abstract class LocalDbContext : DbContext
    {
        private readonly string _path;

        protected LocalDbContext(string fileName)
        {
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite("Data Source=" + _path + ";Pooling=False");

        /// <summary>Deletes the database file and forgets every tracked row.</summary>
        public void DeleteBd()
        {
            ChangeTracker.Clear();
            Database.CloseConnection();
            if (File.Exists(_path))
                File.Delete(_path);
        }
    }
}
