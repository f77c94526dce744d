/*
 * Carries out CRUD operations by building SQL text with SqlQueryHelper and passing it to the
 * IOrmWrapper's Query, Exec, Execute or Write methods. For PostgreSql, the one-argument Insert,
 * the dictionary Update and DeleteWithRowcount go through Execute, with parameters for the insert
 * and update; other providers get values embedded as literals. An optional prepareQuery is
 * prefixed with a semicolon, so both are sent as one command text. Session, transaction and
 * command creation calls are passed straight to the ORM wrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AddressSpaceStorage.DAL
{
    internal class SqlCrudWrapper : ICrudWrapper
    {
        private readonly SqlQueryHelper _helper;
        private readonly IOrmWrapper _ormWrapper;
        public SqlCrudWrapper(IOrmWrapper ormWrapper)
        {
            _ormWrapper = ormWrapper;
            // The helper captures the provider once here, while Provider re-reads it from the ORM
            // wrapper on each call.
            _helper = new SqlQueryHelper(_ormWrapper.Provider);
        }

        public IEnumerable<T> Select<T>()
        {
            return Select<T>(null);
        }

        public IEnumerable<T> Select<T>(string restrictions, string prepareQuery = null)
        {
            string query;
            // Only a lowercase "select" prefix marks a complete query; anything else, including
            // "SELECT ...", is appended after the generated column list and table, so it must
            // carry its own where keyword.
            if (restrictions != null && restrictions.StartsWith("select"))
            {
                query = restrictions;
            }
            else
            {
                query = string.Format("select {0} from {1}", _helper.GetColumns<T>(), _helper.GetTableAttribute<T>().TableName);
                if (!string.IsNullOrEmpty(restrictions))
                {
                    query += " " + restrictions;
                }
            }
            return _ormWrapper.Query<T>(AddQueryToBegin(prepareQuery, query)); 
        }

        public void Insert<T>(T obj)
        {
            if (Provider == EProvider.PostgreSql)
            {
                _ormWrapper.Execute(_helper.GetInsertQueryWithParameters<T>(), _helper.GetParameters(obj));
                return;
            }
            var query = _helper.GetInsertDirectQuery(obj);
            _ormWrapper.Exec(query);
        }

        public string GetInsertQuery<T>(T obj)
        {
            return _helper.GetInsertDirectQuery(obj);
        }

        public string GetInsertQueryForCommand<T>()
        {
            return _helper.GetInsertQueryForCommand<T>();
        }

        public int GetNewId<T>()
        {
            MyTableAttribute tableAttribute = _helper.GetTableAttribute<T>();

            // Example: a max of 41 gives 42; an empty table makes max null, null + 1 stays null,
            // and ?? yields 1.
            return _ormWrapper.Query<int?>(string.Format("select max({0}) from {1}", tableAttribute.IdentColumn, tableAttribute.TableName)).FirstOrDefault() + 1 ?? 1;
        }

        public void Delete<T>(string restrictions = null)
        {
            var tableAttribute = _helper.GetTableAttribute<T>();

            var query = string.Format("delete from {0}", tableAttribute.TableName);
            if (!string.IsNullOrEmpty(restrictions))
            {
                // Unlike Select, restrictions here are a bare condition and the where keyword is
                // added.
                query += string.Format(" where {0}", restrictions);
            }
            _ormWrapper.Exec(query);
        }

        public int DeleteWithRowcount<T>(string restrictions = null)
        {
            var tableAttribute = _helper.GetTableAttribute<T>();

            var query = string.Format("delete from {0}", tableAttribute.TableName);
            if (!string.IsNullOrEmpty(restrictions))
            {
                query += string.Format(" where {0}", restrictions);
            }
            // PostgreSql takes the affected count from Execute; other providers batch select
            // @@ROWCOUNT after the delete and read it, with a null result counted as 0.
            if (Provider == EProvider.PostgreSql)
                return _ormWrapper.Execute(query, null);
            query += ";select @@ROWCOUNT";
            var rowcount = _ormWrapper.Query<int>(query);
            if (rowcount == null)
                return 0;
            return rowcount.FirstOrDefault();
        }

        private string AddQueryToBegin(string beforeMain, string main)
        {
            // Example: ("SET X", "select 1") gives "SET X;select 1"; an empty prefix leaves the
            // main query unchanged.
            return string.Format("{0}{1}", (string.IsNullOrEmpty(beforeMain) ? "" : (string.Format("{0};", beforeMain))), main);
        }

        public void Update<T>(Dictionary<string, object> updates, string restrictions, string prepareQuery)
        {
            if (_helper.GetTableAttribute<T>() == null)
                throw new AssException("GetTableAttribute failed " + typeof(T));

            // Keys must be property names of T, since an unknown name makes the helper throw. Each
            // key is mapped to its column name, or kept when the attribute has no name, and two
            // keys mapping to one column make ToDictionary throw.
            var fieldsRules = updates.ToDictionary(upd => _helper.GetMyColumnAttribute<T>(upd.Key)?.Name ?? upd.Key, upd => upd.Value);
            if (Provider == EProvider.PostgreSql)
            {
                var parameters = new Dapper.DynamicParameters();
                // The same DynamicParameters instance is handed to the query builder and then to
                // Execute.
                _ormWrapper.Execute(AddQueryToBegin(prepareQuery, _helper.GetUpdateQueryWithParameters<T>(fieldsRules, restrictions, parameters)), parameters);
                return;
            }

            _ormWrapper.Exec(AddQueryToBegin(prepareQuery,_helper.GetUpdateQuery<T>(fieldsRules, restrictions)));
        }

        public string GetUpdateQuery<T>(T obj)
        {
            return _helper.GetUpdateQuery(obj);
        }

        public string GetUpdateQueryForCommand<T>()
        {
            return _helper.GetUpdateQueryForCommand<T>();
        }

        public IEnumerable<T> Get<T>(string query)
        {
            return _ormWrapper.Query<T>(query);
        }

        public void Exec(string query)
        {
            _ormWrapper.Exec(query);
        }

        public IEnumerable<T> Get<T>(string query, object param)
        {
            return _ormWrapper.Query<T>(query, param);
        }

        public int Execute(string query, object param)
        {
            return _ormWrapper.Execute(query, param);
        }

        public void Insert<T>(T obj, Dictionary<string, string> replaces, string prepareQuery)
        {
            // Entries in replaces, keyed by property name, put raw SQL text in place of that
            // property's value; this overload always embeds literals, whatever the provider.
            var query = _helper.GetInsertDirectQuery(obj, replaces);
            var execectuQuery = AddQueryToBegin(prepareQuery, query);
            _ormWrapper.Exec(execectuQuery);
        }

        public void Write<T>(T obj)
        {
            var tableAttribute = _helper.GetTableAttribute<T>();

            if (tableAttribute == null)
                throw new AssException("GetTableAttribute failed " + typeof(T));

            var propList = new Dictionary<string, object>();
            // Properties come from the runtime type and are keyed by column name, so each needs a
            // column attribute with a distinct, non-null Name or Add throws.
            foreach (PropertyInfo prop in obj.GetType().GetProperties())
                propList.Add(_helper.GetMyColumnAttribute(prop)?.Name, prop.GetValue(obj, null));

            _ormWrapper.Write<T>(tableAttribute.TableName, propList);
        }

        public EProvider Provider
        {
            get { return _ormWrapper.Provider; }
        }

        public void OpenSession()
        {
            _ormWrapper.OpenSession();
        }

        public void CloseSession()
        {
            _ormWrapper.CloseSession();
        }

        public void BeginTransaction()
        {
            _ormWrapper.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _ormWrapper.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _ormWrapper.RollbackTransaction();
        }

        public IDbCommand CreateCommand()
        {
            return _ormWrapper.CreateCommand();
        }
    }
}
