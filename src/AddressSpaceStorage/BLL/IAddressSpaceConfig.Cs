using System.Collections.Generic;

namespace AddressSpaceStorage.BLL
{
  public interface IAddressSpaceConfig
  {
    void CreateDatabase(string dbName);
    IEnumerable<string> DatabasesList();
    IEnumerable<string> AvailableServers(EProvider provider);
    void DropDatabase(string dbName);
    bool IsDatabaseExist(string dbName);
  }
}
