using System;

namespace AddressSpaceStorage.DAL
{
  public static class DbObjects
  {
    #region Metering

    [MyTable(TableName = "METERINGS", IdentColumn = "")]
    public class TblMeterings
    {
      [MyColumn(Name = "IDOBJECT", IsPKey = true)]
      public int Idobject { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT", IsPKey = true)]
      public int IdtypeObject { get; set; }

      [MyColumn(Name = "TIME_BEGIN")]
      public DateTime TimeBegin { get; set; }

      [MyColumn(Name = "TIME_END", IsPKey = true)]
      public DateTime TimeEnd { get; set; }

      [MyColumn(Name = "IDOBJECT_AGGREGATE", IsPKey = true)]
      public int IdobjectAggregate { get; set; }

      [MyColumn(Name = "IDOBJECT_AVERAGE", IsPKey = true)]
      public int IdobjectAverage { get; set; }

      [MyColumn(Name = "STATUS")]
      public int? Status { get; set; }

      [MyColumn(Name = "VALUE_METERING")]
      public double ValueMetering { get; set; }

      [MyColumn(Name = "TIME_INSERT")]
      public DateTime TimeInsert { get; set; }
    }

    public class TblMeteringHole
    {
      public int ObjectId { get; set; }
      public int TypeId { get; set; }
      public int ValueInterpretation { get; set; }
      public int IntervalType { get; set; }
      public DateTime HoleBegin { get; set; }
      public DateTime HoleEnd { get; set; }
    }

    #endregion

    #region Events

    [MyTable(TableName = "PROTOCOL", IdentColumn = "")]
    public class TblEvents
    {
      [MyColumn(Name = "P.IDOBJECT")]
      public int IdObject { get; set; }

      [MyColumn(Name = "VALUE_FORMULA")]
      public double ValueFormula { get; set; }

      [MyColumn(Name = "PREV_VALUE_FORMULA")]
      public double? PrevValueFormula { get; set; }

      [MyColumn(Name = "TIME_EVENT")]
      public DateTime TimeEvent { get; set; }

      [MyColumn(Name = "TIME_RECEIPT")]
      public DateTime TimeReceipt { get; set; }

      [MyColumn(Name = "IDOBJECT_CODE_EVENT")]
      public int IdCodeEvent { get; set; }

      [MyColumn(Name = "SEVERITY")]
      public int Severity { get; set; }

      [MyColumn(Name = "ACK")]
      public int Ack { get; set; }

      [MyColumn(Name = "ACK_TIME")]
      public DateTime? AckTime { get; set; }

      [MyColumn(Name = "ACK_FAMILY_NAME")]
      public string AckFamily { get; set; }

      [MyColumn(Name = "COMMENT")]
      public string Comment { get; set; }

      [MyColumn(Name = "TIME_INSERT")]
      public DateTime? TimeInsert { get; set; }
    }

    [MyTable(TableName = "PROTOCOL", IdentColumn = "")]
    public struct TblEvents2
    {
      public int RowNumber { get; set; }

      [MyColumn(Name = "IDOBJECT")]
      public int IdObject { get; set; }

      [MyColumn(Name = "VALUE_FORMULA")]
      public double Value_Formula { get; set; }

      [MyColumn(Name = "PREV_VALUE_FORMULA")]
      public double? Prev_Value_Formula { get; set; }

      [MyColumn(Name = "TIME_EVENT")]
      public DateTime Time_Event { get; set; }

      [MyColumn(Name = "TIME_RECEIPT")]
      public DateTime Time_Receipt { get; set; }

      [MyColumn(Name = "IDOBJECT_CODE_EVENT")]
      public int IdObject_Code_Event { get; set; }

      [MyColumn(Name = "SEVERITY")]
      public int Severity { get; set; }

      [MyColumn(Name = "ACK")]
      public int Ack { get; set; }

      [MyColumn(Name = "ACK_TIME")]
      public DateTime? Ack_Time { get; set; }

      [MyColumn(Name = "ACK_FAMILY_NAME")]
      public string Ack_Family_Name { get; set; }

      [MyColumn(Name = "COMMENT")]
      public string Comment { get; set; }

      [MyColumn(Name = "TIME_INSERT")]
      public DateTime? Time_Insert { get; set; }
    }

    public class TblRowsCount
    {
      [MyColumn(Name = "RowsCount")]
      public int RowsCount { get; set; }
    }

    #endregion

    #region Libs

    [MyTable(TableName = "LIB_TYPE_OBJECTS", IdentColumn = "IDTYPE_OBJECT")]
    public class TblLibTypeObjects
    {
      [MyColumn(Name = "IDTYPE_OBJECT")]
      public int IdtypeObject { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT_PARENT")]
      public int IdtypeObjectParent { get; set; }

      [MyColumn(Name = "TYPE_OBJECT_NAME")]
      public string TypeObjectName { get; set; }

      [MyColumn(Name = "DESCRIPTION")]
      public string Description { get; set; }

      [MyColumn(Name = "ICON")]
      public byte[] Icon { get; set; }

      [MyColumn(Name = "ISDELETE_DIRECTLY")]
      public bool IsdeleteDirectly { get; set; }
    }

    [MyTable(TableName = "OBJECTS", IdentColumn = "IDOBJECT")]
    public class TblObjects
      : IIdentityTable
    {
      [MyColumn(Name = "IDOBJECT")]
      public int IdObjects { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT")]
      public int IdTypeObject { get; set; }

      [MyColumn(Name = "OBJECT_NAME")]
      public string ObjectName { get; set; }

      [MyColumn(Name = "TIME_DELETE")]
      public DateTime? TimeDelete { get; set; }

      [MyColumn(Name = "ISDELETE")]
      public bool? IsDelete { get; set; }

      public void SetId(int id) { IdObjects = id; }
    }

    [MyTable(TableName = "LINK_OBJECTS", IdentColumn = "IDLINK_OBJECTS")]
    public class TblLinkObjects
      : IIdentityTable
    {
      [MyColumn(Name = "IDLINK_OBJECTS")]
      public int IdlinkObjects { get; set; }

      [MyColumn(Name = "IDOBJECT_FROM")]
      public int IdobjectFrom { get; set; }

      [MyColumn(Name = "IDOBJECT_TO")]
      public int IdobjectTo { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT_LINK")]
      public int? IdtypeObjectLink { get; set; }

      public void SetId(int id) { IdlinkObjects = id; }
    }

    [MyTable(TableName = "LIB_LINK_OBJECT_OBJECT", IdentColumn = "")]
    public class TblLibLinkObjectObject
    {
      [MyColumn(Name = "IDTYPE_OBJECT_FROM")]
      public int IdTypeObjectFrom { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT_TO")]
      public int IdTypeObjectTo { get; set; }

      [MyColumn(Name = "MAX_COUNT")]
      public int? MaxCount { get; set; }

      [MyColumn(Name = "IS_TYPE_OBJECT_REQUIRED")]
      public bool? IsTypeObjectRequired { get; set; }

      [MyColumn(Name = "COUNT_TYPE_OBJECT_REQUIRED")]
      public int? CountTypeObjectRequired { get; set; }

      [MyColumn(Name = "IDTYPE_OBJECT_LINK")]
      public int? IdTypeObjectLink { get; set; }
    }

    [MyTable(TableName = "LINK_OBJECTS_TIME", IdentColumn = "IDLINK_OBJECTS")]
    public class TblLinkObjectsTime
    {
      [MyColumn(Name = "IDLINK_OBJECTS")]
      public int IdLinkObjects { get; set; }

      [MyColumn(Name = "COEF")]
      public double Coef { get; set; }

      [MyColumn(Name = "TIME_INSTALL")]
      public DateTime TimeInstall { get; set; }

      [MyColumn(Name = "TIME_UNINSTALL")]
      public DateTime? TimeUninstall { get; set; }

      public static readonly TblLinkObjectsTime Default = new TblLinkObjectsTime()
      {
        Coef = 1,
        TimeInstall = DateTime.MinValue,
        TimeUninstall = null
      };
    }

    [MyTable(TableName = "PROPERTIES", IdentColumn = "IDPROPERTY")]
    public class TblProperties
      : IIdentityTable
    {
      [MyColumn(Name = "IDPROPERTY")]
      public int IdProperty { get; set; }

      [MyColumn(Name = "IDTYPE_PROPERTY")]
      public int IdTypeProperty { get; set; }

      [MyColumn(Name = "IDOBJECT_PARENT")]
      public int IdObjectParent { get; set; }

      [MyColumn(Name = "PROPERTY_VALUE")]
      public object PropertyValue { get; set; }

      [MyColumn(Name = "TIME_STAMP")]
      public DateTime TimeStamp { get; set; }

      [MyColumn(Name = "QUALITY")]
      public int Quality { get; set; }

      [MyColumn(Name = "IS_HISTORY")]
      public bool? IsHistory { get; set; }

      public void SetId(int id) { IdProperty = id; }
    }

    [MyTable(TableName = "BLOB_STORAGE", IdentColumn = "IDBLOB")]
    public class TblBlobs
      : IIdentityTable
    {
      [MyColumn(Name = "IDBLOB")]
      public int IdBlob { get; set; }

      [MyColumn(Name = "NUM_RECORD")]
      public int NumRecord { get; set; }

      [MyColumn(Name = "BLOB_VALUE")]
      public byte[] BlobValue { get; set; }

      [MyColumn(Name = "TIME_STAMP")]
      public DateTime TimeStamp { get; set; }

      public void SetId(int id) { throw new NotSupportedException(); }
    }

    [MyTable(TableName = "LIB_TYPE_PROPERTIES", IdentColumn = "IDTYPE_PROPERTY")]
    public class TblLibTypeProperties
    {
      [MyColumn(Name = "IDTYPE_PROPERTY")]
      public int IdTypeProperty { get; set; }

      [MyColumn(Name = "TYPE_PROPERTY_NAME")]
      public string TypePropertyName { get; set; }

      [MyColumn(Name = "DESCRIPTION")]
      public string Description { get; set; }

      [MyColumn(Name = "IS_INVISIBLE")]
      public bool IsInvisible { get; set; }

      [MyColumn(Name = "IS_EDITABLE")]
      public bool IsEditable { get; set; }

      [MyColumn(Name = "AUTHOR_FAMILY_NAME")]
      public string AuthorFamilyName { get; set; }

      [MyColumn(Name = "IS_HISTORY")]
      public bool? IsHistory { get; set; }

      [MyColumn(Name = "IS_BLOB")]
      public bool? IsBlob { get; set; }
    }

    [MyTable(TableName = "LIB_LINK_OBJECT_PROPERTY", IdentColumn = "")]
    public class TblLibLinkObjectProperty
    {
      [MyColumn(Name = "IDTYPE_OBJECT")]
      public int IdTypeObject { get; set; }

      [MyColumn(Name = "IDTYPE_PROPERTY")]
      public int IdTypeProperty { get; set; }

      [MyColumn(Name = "DEFAULT_VALUE")]
      public object DefaultValue { get; set; }

      [MyColumn(Name = "PROPERTY_CONSTRAINTS")]
      public string PropertyConstraints { get; set; }

      [MyColumn(Name = "IDOBJECT_ENUM")]
      public int IdObjectEnum { get; set; }

      [MyColumn(Name = "IDOBJECT_TYPE_PROPERTY")]
      public int IdObjectTypeProperty { get; set; }

      [MyColumn(Name = "IDOBJECT_PROPERTY_CATEGORY")]
      public int IdObjectPropertyCategory { get; set; }
    }

    [MyTable(TableName = "HISTORY_CHANGE_PROPERTIES", IdentColumn = "")]
    public class TblHistoryChangeProperties
    {
      [MyColumn(Name = "IDPROPERTY")]
      public int IdProperty { get; set; }

      [MyColumn(Name = "PROPERTY_VALUE")]
      public object PropertyValue { get; set; }

      [MyColumn(Name = "TIME_STAMP")]
      public DateTime TimeStamp { get; set; }

      [MyColumn(Name = "QUALITY")]
      public int Quality { get; set; }
    }

    [MyTable(TableName = "LIB_LINK_TYPE_OBJECT_TAG", IdentColumn = "")]
    public class TblLibLinkTypeObjectTag
    {
      [MyColumn(Name = "IDTYPE_OBJECT")]
      public int IdTypeObject { get; set; }

      [MyColumn(Name = "IDOBJECT_TAG")]
      public int IdObjectTag { get; set; }
    }

    #endregion
  }
}
