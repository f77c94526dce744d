using System.Data.Entity;
using Valnevia.Journal.Model.Entity;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Контекст БД журнала событий.
    /// </summary>
    public class JournalContext : DbContext
    {
        public JournalContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public DbSet<Entity.Record> Records { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<Module> Modules { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<Host> Hosts { get; set; }
        public DbSet<SourceHost> SourceHosts { get; set; }
        public DbSet<Parameter> Parameters { get; set; }
    }
}
