using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using AddressSpaceStorage.DAL;
using NLog;
using Logger = NLog.Logger;

namespace AddressSpaceStorage.BLL
{
  class SqlDalFactory : IDalFactory
  {
    public readonly EProvider Provider;
    readonly string _connectionString;

    readonly Dictionary<int, IDal> _dals = new Dictionary<int, IDal>();
    readonly Dictionary<int, IOrmWrapper> _orms = new Dictionary<int, IOrmWrapper>();

    public SqlDalFactory(EProvider provider, string connectionString)
    {
      Provider = provider;
      _connectionString = connectionString;
    }

    IDbConnection GetConnection()
    {
      if (string.IsNullOrEmpty(_connectionString))
        return null;

      try
      {
        IDbConnection con;

        switch (Provider)
        {
          case EProvider.Sql:
            con = new SqlConnection(_connectionString);
            break;

          case EProvider.PostgreSql:
            con = new Npgsql.NpgsqlConnection(_connectionString);
            break;

          default:
            throw new ArgumentOutOfRangeException();
        }
        con.Open();
        return con;
      }
      catch (Exception e)
      {
        throw new AssException("Не могу создать подключение к БД:" + e.Message);
      }
    }

    public IDal GetDal()
    {
      lock (_dals)
      {
        IDal dal;
        return _dals.TryGetValue(System.Threading.Thread.CurrentThread.ManagedThreadId, out dal)
            ? dal
            : (_dals[System.Threading.Thread.CurrentThread.ManagedThreadId] =
                new Dal(new SqlCrudWrapper(GetOrm())));
      }
    }

    public IOrmWrapper GetOrm()
    {
      lock (_orms)
      {
        IOrmWrapper orm;
        return _orms.TryGetValue(System.Threading.Thread.CurrentThread.ManagedThreadId, out orm)
            ? orm
            : (_orms[System.Threading.Thread.CurrentThread.ManagedThreadId] =
                new DapperWrapper(GetConnection(), Provider));
      }
    }
  }
}
