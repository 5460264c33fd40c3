/*
 * Gives each test its own Configuration, backed by a private in-memory SQLite database and a new
 * temp folder that holds wwwroot, and removes both on Dispose.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting.Internal;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Data;

namespace PelvoNia.Tests
{
    /// <summary>
    /// A Configuration over a fresh in-memory SQLite Database and a temp content root, as a host builds it.
    /// </summary>
    public sealed class Blog : IDisposable
    {
        private readonly SqliteConnection Connection = new SqliteConnection("Data Source=:memory:");
        public Configuration Configuration { get; }
        public string Root { get; } = Directory.CreateTempSubdirectory("pelvonia").FullName;

        public Blog()
        {
            // The connection must stay open until Dispose, because closing it drops the in-memory
            // database.
            Connection.Open();
            Directory.CreateDirectory(Path.Combine(Root, "wwwroot"));
            Configuration = new Configuration(new HostingEnvironment { ContentRootPath = Root });
            Configuration.Database = new Database(new DbContextOptionsBuilder<Database>().UseSqlite(Connection).Options);
            Configuration.Database.Database.EnsureCreated();
        }

        public void Dispose()
        {
            Configuration.Database.Dispose();
            Connection.Dispose();
            // The recursive delete also removes any files written under wwwroot.
            Directory.Delete(Root, true);
        }
    }
}
