/*
 * Creates, lists, checks and drops databases through an IOrmWrapper, switching SQL dialect on the
 * wrapper's provider. PostgreSQL reads pg_database and quotes names with double quotes; every
 * other provider reads sys.databases and quotes with square brackets. CreateDatabase and
 * DropDatabase first ask IsDatabaseExist, then wrap any failure, including their own existence
 * check, in an AssException that names the database. Server discovery is supported for SQL Server
 * only.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Linq;
using AddressSpaceStorage.DAL;

namespace AddressSpaceStorage.BLL
{
    public class DbAddressSpaceConfig : IAddressSpaceConfig
    {
        /// <summary>
        /// IsPostgreSql treats a null wrapper as not PostgreSQL, so dialect choices fall to the SQL
        /// Server branch.
        /// </summary>
        private readonly IOrmWrapper _dbWrapper;

        public DbAddressSpaceConfig(IOrmWrapper orm)
        {
            _dbWrapper = orm;
        }

        public void CreateDatabase(string dbName)
        {
            try
            {
                // The AssException thrown here is caught by the handler below and wrapped again,
                // so its message ends up nested inside the outer one.
                if (IsDatabaseExist(dbName))
                {
                    throw new AssException("База уже существует:" + dbName);
                }
                _dbWrapper.Exec(CreateDatabaseQuery(dbName));
                // The collation step runs only on the non-PostgreSQL path and only after CREATE
                // succeeded.
                if (!IsPostgreSql)
                    _dbWrapper.Exec(SetCollation(dbName));
            }
            catch (Exception e)
            {
                throw new AssException(string.Format("Ошибка создания базы {0}:{1}", dbName, e.Message), e);
            }
        }

        private bool IsPostgreSql
        {
            get { return _dbWrapper != null && _dbWrapper.Provider == EProvider.PostgreSql; }
        }

        public bool IsDatabaseExist(string dbName)
        {
            if (IsPostgreSql)
                return _dbWrapper.Query<string>("select datname from pg_database where datname = @name", new { name = dbName ?? string.Empty }).Any();
            // Single quotes are doubled before being put into the literal, e.g. a'b becomes
            // 'a''b'.
            string sql = string.Format("select name from [sys].[databases] where name='{0}'",
                                       (dbName ?? string.Empty).Replace("'", "''"));
            var res = _dbWrapper.Query<string>(sql);
            // A null result from the wrapper counts as "not found".
            return res != null && res.Any();
        }

        public IEnumerable<string> DatabasesList()
        {
            // On PostgreSQL, template databases are left out of the list.
            string sql = IsPostgreSql ? "select datname from pg_database where not datistemplate" : "select name from [sys].[databases]";
            return _dbWrapper.Query<string>(sql);
        }

        public IEnumerable<string> AvailableServers(EProvider provider)
        {
            switch (provider)
            {
                case EProvider.SqlServer:
                    var result = new List<string>();
                    var table = SqlDataSourceEnumerator.Instance.GetDataSources();
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Rows whose InstanceName is not a string give the bare server name;
                        // otherwise the two are joined, e.g. SRV and SQLEXPRESS give
                        // SRV\SQLEXPRESS.
                        if (table.Rows[i]["InstanceName"] is string)
                        {
                            result.Add(string.Format("{0}\\{1}", table.Rows[i]["ServerName"],
                                                     table.Rows[i]["InstanceName"]));
                        }
                        else
                        {
                            result.Add(table.Rows[i]["ServerName"].ToString());
                        }
                    }
                    return result;
                // Every other provider, PostgreSQL included, is rejected.
                default:
                    throw new AssException("Поиск серверов не поддерживается для провайдера " + provider);
            }
        }

        public void DropDatabase(string dbName)
        {
            try
            {
                if (!IsDatabaseExist(dbName))
                {
                    throw new AssException("База не существует:" + dbName);
                }
                _dbWrapper.Exec(string.Format("DROP DATABASE {0}", QuoteName(dbName)));
            }
            catch (Exception e)
            {
                throw new AssException(string.Format("Ошибка удаления базы {0}:{1}", dbName, e.Message), e);
            }
        }

        private string CreateDatabaseQuery(string dbName)
        {
            return string.Format("CREATE DATABASE {0}", QuoteName(dbName));
        }

        private string SetCollation(string dbName)
        {
            return string.Format("ALTER DATABASE {0} COLLATE Cyrillic_General_CI_AS", QuoteName(dbName));
        }

        /// <summary>
        /// Only the closing delimiter is doubled, e.g. a]b becomes [a]]b] on SQL Server and a"b
        /// becomes "a""b" on PostgreSQL; null is quoted as an empty name.
        /// </summary>
        private string QuoteName(string name)
        {
            if (IsPostgreSql)
                return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

    }
}
