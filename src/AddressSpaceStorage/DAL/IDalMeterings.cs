/*
 * Declares adding, updating, removing and querying of metering records; queries take a filter
 * object, and metering holes are read through their own filter type.
 */
using System.Collections.Generic;

namespace AddressSpaceStorage.DAL
{
  public interface IDalMeterings
  {
    void AddMetering(DbObjects.TblMeterings metering);

    /// <summary>
    /// The batch add-or-update returns a string rather than a count.
    /// </summary>
    string AddOrUpdateMeterings(IEnumerable<DbObjects.TblMeterings> enumerable);

    void AddUpdatedMetering(DbObjects.TblMeterings metering);

    int RemoveMetering(DbObjects.TblMeterings tblMetering);

    /// <summary>
    /// Both removals return an int, unlike the void add methods.
    /// </summary>
    int RemoveMeterings(IEnumerable<DbObjects.TblMeterings> meterings);

    IEnumerable<DbObjects.TblMeterings> GetLastMeterings(DalMeteringsFilters filters);

    IEnumerable<DbObjects.TblMeterings> GetMeterings(DalMeteringsFilters filters);

    IEnumerable<DbObjects.TblMeteringHole> GetMeteringHoles(DalMeteringHolesFilters filters);
  }
}
