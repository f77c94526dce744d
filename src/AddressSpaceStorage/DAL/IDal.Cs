using System;
using System.Data;
using Grid.Events;

namespace AddressSpaceStorage.DAL
{
  public interface IDal
    : IDalObjects,
      IDalLinks,
      IDalMeterings,
      IDalProperties,
      IDalLibs,
      IDalEvents,
      IDisposable
  {
    EProvider Provider { get; }

    void OpenSession();

    void CloseSession();

    void BeginTransaction();

    void CommitTransaction();

    void RollbackTransaction();

    IDbCommand CreateCommand();

    void Exec(string query);

    void ClearBlobs();
  }
}
