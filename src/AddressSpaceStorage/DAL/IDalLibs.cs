/*
 * Declares read access to library records for object types, type properties, object-to-object
 * links and object-to-property links, each queried by a collection of integer ids.
 */
using System.Collections.Generic;

namespace AddressSpaceStorage.DAL
{
  public interface IDalLibs
  {
    IEnumerable<DbObjects.TblLibTypeObjects> GetLibTypeObjects(IEnumerable<int> typesIds);

    IEnumerable<DbObjects.TblLibLinkObjectObject> GetLibLinkObjectObject(IEnumerable<int> objectsFromIds);

    IEnumerable<DbObjects.TblLibTypeProperties> GetLibTypeProperties(IEnumerable<int> typesIds = null);

    IEnumerable<DbObjects.TblLibLinkObjectProperty> GetLibLinkObjectProperty(IEnumerable<int> objectsIds);
  }
}
