/*
 * Implements IOrmWrapper over one IDbConnection using Dapper, holding at most one current
 * transaction. Query, Execute and CreateCommand attach that transaction to their commands. Query
 * and Execute open the connection on demand through CheckConnection and use a 600-second timeout.
 * They rethrow any failure as an AssException containing the SQL text. BeginTransaction disposes
 * any existing transaction without committing it before starting a new one, while Commit and
 * Rollback clear it afterwards. Write inserts one row through a SqlDataAdapter and works only on a
 * SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;

namespace AddressSpaceStorage.DAL
{
    internal class DapperWrapper : IOrmWrapper
    {
        private readonly IDbConnection _connection;

        /// <summary>
        /// Null while no transaction is open; set by BeginTransaction and cleared only by
        /// CloseTransaction.
        /// </summary>
        private IDbTransaction _currentTransaction;
        #region IOrmWrapper

        public EProvider Provider { get; private set; }

        /// <summary>
        /// Taken by CloseTransaction, CommitTransaction, RollbackTransaction and Query.
        /// </summary>
        readonly object _sync = new object();

        public DapperWrapper(IDbConnection connection, EProvider provider)
        {
            if (connection == null)
            {
                throw new AssException("Подключение не создано");
            }
            _connection = connection;
            Provider = provider;
        }

        public void OpenSession()
        {
            _connection.Open();
        }

        /// <summary>
        ///     Закрываем подключение в самом конце
        /// </summary>
        public void CloseSession()
        {
            // The transaction is disposed before the connection closes, so uncommitted work is not
            // committed.
            CloseTransaction();
            if (_connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Opens the connection if it is not open and throws if it is still not open afterwards.
        /// </summary>
        private void CheckConnection()
        {
            if (_connection.State != ConnectionState.Open)
            {
                OpenSession();
            }
            if (_connection.State != ConnectionState.Open)
            {
                throw new AssException("Db connect error!");
            }
        }

        public void BeginTransaction()
        {
            CheckConnection();
            // An already open transaction is disposed here without a commit, and the new one
            // replaces it.
            CloseTransaction();

            _currentTransaction = _connection.BeginTransaction();
        }

        public IDbCommand CreateCommand()
        {
            IDbCommand comm = _connection.CreateCommand();
            // Commands made while a transaction is open are bound to it so they run inside that
            // transaction.
            if (_currentTransaction != null)
                comm.Transaction = _currentTransaction;
            return comm;
        }

        private void CloseTransaction()
        {
            lock (_sync)
            {
                if (_currentTransaction == null)
                {
                    return;
                }

                _currentTransaction.Dispose();
                _currentTransaction = null;
            }
        }

        public void CommitTransaction()
        {
            lock (_sync)
            {
                if (_currentTransaction == null)
                {
                    throw new AssException("Commit: Transaction not opened");
                }
                _currentTransaction.Commit();
                // CloseTransaction takes the same lock again; this is allowed because the monitor
                // is re-entrant on the same thread.
                CloseTransaction();
            }
        }

        public void RollbackTransaction()
        {
            lock (_sync)
            {
                if (_currentTransaction == null)
                {
                    throw new AssException("Rollback: Transaction not opened");
                }
                _currentTransaction.Rollback();
                CloseTransaction();
            }
        }

        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            lock (_sync)
            {
                CheckConnection();
                try
                {
                    // Dapper buffers by default, so rows are read before the lock is released.
                    return SqlMapper.Query<T>(_connection, sql, param, transaction: _currentTransaction, commandTimeout: 600);
                }
                catch (Exception e)
                {
                    throw new AssException(
                        string.Format("{1}: Exception on sql query: {0}", sql, e.Message), e);
                }
            }
        }

        public void Write<T>(string table, Dictionary<string, object> fields)
        {
            CheckConnection();
            // With no current transaction, a local one is started, and this method commits or
            // rolls it back itself.
            var transaction = _currentTransaction ?? _connection.BeginTransaction();
            try
            {
                // This check runs after a local transaction may already exist; the catch below
                // rolls that transaction back.
                if (!(_connection is SqlConnection))
                {
                    throw new AssException("Write not access from not Sql");
                }
                // The top(1) select only loads the schema (with keys through AddWithKey) so
                // SqlCommandBuilder can generate the INSERT; the table name is inserted as given.
                var da = new SqlDataAdapter(string.Format("Select top(1) * From {0}", table),
                                            _connection as SqlConnection);
                var cb = new SqlCommandBuilder(da);
                var ds = new DataSet(table);

                // The adapter's select must join the open transaction, or the connection refuses
                // the command.
                da.SelectCommand.Transaction = (SqlTransaction) transaction;
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, table);
                DataRow row = ds.Tables[table].NewRow();
                // Keys must be column names of the table; an unknown key throws and ends up as an
                // AssException.
                foreach (var pair in fields)
                {
                    row[pair.Key] = pair.Value;
                }
                ds.Tables[table].Rows.Add(row);
                // The single added row becomes one INSERT.
                da.Update(ds, table);

                if (_currentTransaction == null)
                {
                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                if (_currentTransaction == null)
                {
                    transaction.Rollback();
                }
                throw new AssException(
                    string.Format("{1}: exception on write to sql :type {0}.", typeof (T), e.Message), e);
            }
        }

        /// <summary>
        /// Runs without parameters and discards the affected-row count.
        /// </summary>
        public void Exec(string sql)
        {
            Execute(sql, null);
        }

        public int Execute(string sql, object param)
        {
            CheckConnection();
            try
            {
                // Returns the affected-row count reported by Dapper.
                return SqlMapper.Execute(_connection, sql, param, transaction: _currentTransaction, commandTimeout: 600);
            }
            catch (Exception e)
            {
                throw new AssException(
                    string.Format("{1}: Exception on sql query: {0}", sql, e.Message), e);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            CloseSession();
        }

        #endregion
    }
}
