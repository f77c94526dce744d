/*
 * Declares operations on links between objects: lookup by both endpoints, by one object and
 * direction, by link id or in bulk by relation, reading and adding time records, uninstalling at a
 * given time, and permanent removal.
 */
using System;
using System.Collections.Generic;

namespace AddressSpaceStorage.DAL
{
  public interface IDalLinks
  {
    void ClearLinks();

    IEnumerable<DbObjects.TblLinkObjects> GetLinks(int fromId, int toId);

    IEnumerable<DbObjects.TblLinkObjects> GetLinks(int objectId, bool bFromObject);

    IEnumerable<DbObjects.TblLinkObjects> GetLinksMany(IEnumerable<int> objectIds, IEnumerable<int> relations, bool bFromObject);

    DbObjects.TblLinkObjects GetLinkByIdLink(int linkId);

    /// <summary>
    /// Returns a dictionary from int keys to arrays of time records for the requested links.
    /// </summary>
    Dictionary<int, DbObjects.TblLinkObjectsTime[]> GetLinksHistory(IEnumerable<int> links);

    void AddLinkObjectsTime(DbObjects.TblLinkObjectsTime linkObjectsTime);

    void UninstallLink(int idLink, DateTime timeUninstall);

    void UninstallLinks(List<int> linksIds, DateTime uninstallTime);

    /// <summary>
    /// Unlike the uninstall methods, this removal takes only ids and no time.
    /// </summary>
    void RemoveLinksForever(IEnumerable<int> linksIds);

    void UpdateLinkHistory(LinkObjectUpdateArgs linkObjectUpdateArgs);
  }
}
