using System;
using System.IO;
using AddressSpaceStorage;
using AddressSpaceStorage.BLL;
using AddressSpaceStorage.DAL;
using Grid;
using Xunit;

namespace Grid.Tests.Storage
{
    /// <summary>
    /// A database of its own on the PostgreSQL server that GRID_TEST_PG names (a connection
    /// string to a database the tests may create databases from; .ci/run starts one), made
    /// through StorageFactory with the shipped scripts, and dropped at the end. An unreachable
    /// server fails the tests.
    /// </summary>
    public sealed class PostgresDatabase : IDisposable
    {
        public static string ServerConnectionString =>
            (Environment.GetEnvironmentVariable("GRID_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Database=postgres") + ";Pooling=false";

        public readonly string Name = "grid_test_" + Guid.NewGuid().ToString("N");
        public readonly IAddressSpaceStorage Storage;
        public readonly IDalFactory Dal;

        public PostgresDatabase()
        {
            StorageFactory.GetAssConfig(ServerConnectionString, EProvider.PostgreSql).CreateDatabase(Name);
            var connection = new Npgsql.NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = Name }.ToString();
            Storage = StorageFactory.GetStorageInstance(connection, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "PostgreSql"), EProvider.PostgreSql);
            Dal = StorageFactory.GetStorageDal();
            Storage.CreateAddressSpace();
            // Two property types of the dictionary: one that keeps its history, one stored as a blob.
            using (var dal = Dal.GetDal())
                dal.Exec("insert into LIB_TYPE_PROPERTIES (IDTYPE_PROPERTY, TYPE_PROPERTY_NAME, IS_HISTORY, IS_BLOB) values (100, 'History', 1, 0), (101, 'Blob', 1, 1)");
        }

        public void Dispose()
        {
            StorageFactory.GetAssConfig(ServerConnectionString, EProvider.PostgreSql).DropDatabase(Name);
        }
    }

    /// <summary> StorageFactory keeps one container, so the storage tests run one at a time. </summary>
    [CollectionDefinition("PostgreSQL")]
    public class PostgresCollection
    {
    }
}
