/*
 * Declares operations on stored objects: reading roots, by ids or by type ids, adding objects and
 * object links with int results, renaming, and removing either at a given time or permanently.
 */
using System;
using System.Collections.Generic;

namespace AddressSpaceStorage.DAL
{
  public interface IDalObjects
  {
    void ClearObjects();

    IEnumerable<DbObjects.TblObjects> GetRoots();

    IEnumerable<DbObjects.TblObjects> GetObjects(IEnumerable<int> ids);

    IEnumerable<DbObjects.TblObjects> GetObjectsByType(IEnumerable<int> ids);

    int AddObject(DbObjects.TblObjects objectInfo);

    int AddLinkObjects(DbObjects.TblLinkObjects linkObjects);

    void RemoveObject(int id, DateTime timeDeleted);

    void RemoveObjectForever(int id);

    void UpdateObject(int idObject, string newName);
  }
}
