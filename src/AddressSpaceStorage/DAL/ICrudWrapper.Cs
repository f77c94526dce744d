using System.Collections.Generic;
using System.Data;

namespace AddressSpaceStorage.DAL
{
  public interface ICrudWrapper
  {
    EProvider Provider { get; }

    void OpenSession();
    void CloseSession();

    void BeginTransaction();
    void CommitTransaction();
    void RollbackTransaction();

    IDbCommand CreateCommand();

    IEnumerable<T> Select<T>();

    IEnumerable<T> Select<T>(string restrictions, string prepareQuery = null);

    void Insert<T>(T obj);

    void Insert<T>(T obj, Dictionary<string, string> replaces, string prepareQuery);

    string GetInsertQuery<T>(T obj);

    string GetInsertQueryForCommand<T>();

    int GetNewId<T>();

    void Delete<T>(string restrictions = null);

    int DeleteWithRowcount<T>(string meteringWhereQuery);

    void Update<T>(Dictionary<string, object> updates, string restrictions, string prepareQuery = null);

    string GetUpdateQuery<T>(T obj);

    string GetUpdateQueryForCommand<T>();

    IEnumerable<T> Get<T>(string query);

    void Exec(string query);

    IEnumerable<T> Get<T>(string query, object param);

    int Execute(string query, object param);

    void Write<T>(T obj);
  }
}
