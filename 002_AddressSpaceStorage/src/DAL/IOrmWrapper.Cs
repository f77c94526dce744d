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

    IEnumerable<T> Query<T>(string sql);

    void Exec(string sql);
    void Write<T>(string table, Dictionary<string, object> fields);
  }
}
