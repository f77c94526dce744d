using System.Data.Entity;
using System.Data.Entity.SqlServer;
using Valnevia.Journal.Model.Entity;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Контекст БД журнала событий.
    /// </summary>
    [DbConfigurationType(typeof(JournalDbConfiguration))]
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

    /// <summary>
    /// SQL Server provider, set in code (there is no app.config). Naming it on the context also
    /// spares EF its search of the assembly's types for a DbConfiguration.
    /// </summary>
    public class JournalDbConfiguration : DbConfiguration
    {
        public JournalDbConfiguration()
        {
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
        }
    }
}
