/*
 * Declares access to object properties, their change history and binary blobs: reading by object,
 * by property ids or by property type, adding, updating with value, quality and timestamp, and
 * removing by ids.
 */
using System;
using System.Collections.Generic;

namespace AddressSpaceStorage.DAL
{
  public interface IDalProperties
  {
    IEnumerable<DbObjects.TblProperties> GetProperties(int objectId);

    IEnumerable<DbObjects.TblProperties> GetProperties(IEnumerable<int> objectsIds);

    DbObjects.TblProperties GetPropertyByType(int objectId, int propertyType);

    IEnumerable<DbObjects.TblProperties> GetPropertiesByIds(IEnumerable<int> propsIds);

    IEnumerable<DbObjects.TblHistoryChangeProperties> GetPropertiesHistory(IEnumerable<int> propsIds);

    int AddProperty(DbObjects.TblProperties property);

    void UpdateProperty(int idProperty, object value, int quality, DateTime timestamp);

    /// <summary>
    /// This overload finds the property through its object id and property type id instead of the
    /// property's own id.
    /// </summary>
    void UpdateProperty(int objectId, int idTypeProperty, object value, int quality, DateTime timestamp);

    void AddHistoryProperty(DbObjects.TblHistoryChangeProperties historyChangeProperties);

    void AddBlob(int idBlob, byte[] value, DateTime timestamp);

    DbObjects.TblBlobs GetBlob(int idBlob);

    IEnumerable<DbObjects.TblBlobs> GetBlobs(IEnumerable<int> idBlobs);

    /// <summary>
    /// Unlike AddBlob, blob updates take an extra isHist flag.
    /// </summary>
    void UpdateBlob(int idBlob, byte[] value, DateTime timestamp, bool isHist);

    void RemoveProperties(IEnumerable<int> ids);
  }
}
