using System.Collections.Generic;
using System.Data;

namespace AddressSpaceStorage.DAL
{
  public interface IOrmWrapper
  {
    EProvider Provider { get; }

    void OpenSession();

    void CloseSession();

    void BeginTransaction();

    void CommitTransaction();
    void RollbackTransaction();

    IDbCommand CreateCommand();

    IEnumerable<T> Query<T>(string sql, object param = null);

    void Exec(string sql);

    /// <summary> Runs sql with its parameters; gives the number of rows it changed </summary>
    int Execute(string sql, object param);
    void Write<T>(string table, Dictionary<string, object> fields);
  }
}
