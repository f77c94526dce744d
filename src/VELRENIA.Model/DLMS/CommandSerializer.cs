/*
 * Converts DLMS/COSEM commands to and from XML byte arrays. Each writer starts a document with
 * CreateDocument, fills one command element with Item children, and serializes it with
 * FinishDocument. Read parses a reply and copies each item's value, timestamp and quality into the
 * property whose code matches; it returns readable error texts. ReadTables turns table-style
 * replies into Table objects made from column definitions and rows. Codes travel as strings of the
 * form CID=..;LN=..;Att=.., which DisassembleOBISCode splits and CombineCode rebuilds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Grid;
using VELRENIA.Model.DLMS.Schedule;
using VELRENIA.Utils;
using TalriVex;

namespace VELRENIA.Model.DLMS
{
  /// <summary>
  /// Every member is static and no member holds mutable state, so the methods can be called in any
  /// order and share only the constants below.
  /// </summary>
  public static class CommandSerializer
  {
    /// <summary>
    /// Error code whose item errors Read and ReadTables may leave out of the returned error list;
    /// each of those methods decides when.
    /// </summary>
    private const string ObjectNotExist = "4";
    /// <summary>
    /// Checked with Contains against the raw ErrCode attribute text, so only an exact string match
    /// is filtered.
    /// </summary>
    private static readonly IEnumerable<string> FilterErrorCodes = new[] { ObjectNotExist };

    /// <summary>
    /// Attribute and node names shared by the writers and the readers. A reply must use the same
    /// spelling, because an attribute that is missing under these names reads as an empty string.
    /// </summary>
    private const string CommandIdAttr = "ID";
    private const string CommandTypeAttr = "Type";
    private const string ItemCIDAttr = "CID";
    private const string ItemLNAttr = "LN";
    private const string ItemAttAttr = "Att";
    private const string ItemErrCodeAttr = "ErrCode";
    private const string ItemErrMsgAttr = "ErrMsg";
    private const string ItemNameAttr = "Name";
    private const string ItemTimestampAttr = "TimeStamp";
    private const string ItemValueDataTypeAttr = "DataType";
    private const string ItemDoNotGroupAttr = "DoNotGroup";
    private const string ItemCaptureObjectsAttr = "CaptureObjects";
    private const string ItemCloseSessionAttr = "CloseSession";
    private const string FileNameAttr = "FileName";
    private const string IndexAttr = "Index";
    private const string ModuleAttr = "Module";
    private const string ImportFileNameAttr = "ImportFileName";
    private const string SerialNumberAttr = "SerialNumber";
    /// <summary>
    /// DlmsCosemCommand is the single root element; the Column, Row and Cell paths are relative to
    /// an Item node.
    /// </summary>
    private const string DlmsCosemCommandNode = "DlmsCosemCommand";
    private const string DlmsCosemItemNode = "Item";
    private const string DlmsCosemColumnNode = "Columns/Column";
    private const string DlmsCosemRowNode = "Rows/Row";
    private const string DlmsCosemCellNode = "Cell";
    // Xpath section
    private const string DlmsCosemSetCommandNode = "/DlmsCosemCommand/" + "SET";
    private const string DlmsCosemGetCommandNode = "/DlmsCosemCommand/" + "GET";
    private const string DlmsCosemSelectiveGetCommandNode = "/DlmsCosemCommand/" + "SELECTIVE_GET";
    private const string DlmsCosemActionCommandNode = "/DlmsCosemCommand/" + "ACTION";
    private const string DlmsCosemImageCommandNode = "/DlmsCosemCommand/" + "IMAGE";
    private const string DlmsCosemCorrectTimeCommandNode = "/DlmsCosemCommand/" + "CORRECT_TIME";


    /// <summary>
    /// The byte value is written as the root Type attribute and the Description text becomes the
    /// command element name, so both must stay in step with the receiving side. SEQUENCE, PAUSE and
    /// PERIODIC_SEQUENCE have no path in GetXpathByCommand.
    /// </summary>
    public enum CommandType : byte
    {
      [Description("SEQUENCE")]
      SEQUENCE = 0,
      [Description("GET")]
      GET = 1,
      [Description("SET")]
      SET = 2,
      [Description("SELECTIVE_GET")]
      SELECTIVE_GET = 3,
      [Description("ACTION")]
      ACTION = 4,
      [Description("IMAGE")]
      IMAGE = 5,
      [Description("CORRECT_TIME")]
      CORRECT_TIME = 6, // Корректировка времени.
      [Description("PAUSE")]
      PAUSE = 7, // Задержка.
      [Description("PERIODIC_SEQUENCE")]
      PERIODIC_SEQUENCE = 8
    }

    // Класс для претворения OBIScode в структуру, с которой работает сериализатор
    public class OBISStruct
    {
      /// <summary>
      /// Holds the parts of a code as the raw strings between the markers. All three stay null when
      /// DisassembleOBISCode gets a null or empty code, and the property writers then skip the null
      /// attributes.
      /// </summary>
      public string aCID;
      public string aLN;
      public string aAtt;
    }

    /// <summary>
    /// Encoding named in the XML declaration of every document that CreateDocument starts.
    /// </summary>
    private const string XmlCodePage = "WINDOWS-1251";

    //Получить строковое представление кода OBIS из его составных частей
    static string CombineCode(string cid, string ln, string att)
    {
      // Produces the same CID=..;LN=..;Att=.. layout that property lookups use; e.g. ("1",
      // "0.0.96.1.0.255", "2") gives CID=1;LN=0.0.96.1.0.255;Att=2. The parts are not checked, so
      // empty attributes give CID=;LN=;Att=.
      return String.Format("CID={0};LN={1};Att={2}", cid, ln, att);
    }

    /// <summary>
    /// Splits a code from the right. It takes the text after Att= and cuts the string there, then
    /// does the same for LN and then CID, using lengths that drop the ';' before the next marker.
    /// For CID=1;LN=0.0.96.1.0.255;Att=2 this gives aAtt "2"; the rest, CID=1;LN=0.0.96.1.0.255;,
    /// gives aLN "0.0.96.1.0.255"; then CID=1; gives aCID "1".
    /// </summary>
    public static OBISStruct DisassembleOBISCode(string obiscode)
    {
      var obis = new OBISStruct();

      // A null or empty code returns an object whose three parts are all null.
      if (String.IsNullOrEmpty(obiscode))
        return obis;

      obis.aAtt = obiscode.Substring(obiscode.IndexOf("Att=", System.StringComparison.Ordinal) + 4, obiscode.Length - obiscode.IndexOf("Att=") - 4);
      obiscode = obiscode.Substring(0, obiscode.IndexOf("Att=", System.StringComparison.Ordinal));
      obis.aLN = obiscode.Substring(obiscode.IndexOf("LN=", System.StringComparison.Ordinal) + 3, obiscode.Length - obiscode.IndexOf("LN=") - 4);
      obiscode = obiscode.Substring(0, obiscode.IndexOf("LN=", System.StringComparison.Ordinal));
      obis.aCID = obiscode.Substring(obiscode.IndexOf("CID=", System.StringComparison.Ordinal) + 4, obiscode.Length - obiscode.IndexOf("CID=", System.StringComparison.Ordinal) - 5);

      return obis;
    }



    /// <summary>
    /// The Index attribute is optional, but when present it must equal the zero-based position the
    /// caller counted; e.g. the third Row must carry Index="2" or no Index at all. A non-numeric
    /// value makes Convert.ToInt32 throw FormatException.
    /// </summary>
    private static void CheckIndex(XPathNavigator node, int index)
    {
      string value = node.GetAttribute(IndexAttr, String.Empty);

      if ((false == String.IsNullOrEmpty(value))
          && (index != Convert.ToInt32(value)))
      {
        throw new FormatException(String.Format(Properties.Resources.UnexpectedIndex, index, Convert.ToInt32(value)));
      }
    }

    /// <summary>
    /// This is an iterator, so the node-name check and the column parsing run only when the result
    /// is enumerated, not at the call. Each Column under Columns yields one ValueDefinition in
    /// document order, and its Index is checked against its position.
    /// </summary>
    private static IEnumerable<ValueDefinition> ExtractColumnDefinitions(XPathNavigator itemNode)
    {
      if (itemNode.Name != DlmsCosemItemNode)
      {
        throw new ArgumentException(String.Format(Properties.Resources.UnexpectedNode, DlmsCosemItemNode, itemNode.Name));
      }

      XPathNodeIterator iter = itemNode.Select(DlmsCosemColumnNode);
      if (iter.Count == 0)
      {
        yield break;
      }

      int index = default(int);
      foreach (XPathNavigator node in iter)
      {
        CheckIndex(node, index);
        yield return ExtractValueDefinition(node);
        ++index;
      }
    }

    /// <summary>
    /// Reads CID and Att as numbers and LN as text. A missing CID or Att, a non-numeric one, a CID
    /// beyond ushort, or an Att outside -128..127 ends as a FormatException that names all three
    /// raw values.
    /// </summary>
    private static void ExtractObisCode(XPathNavigator item, out ushort cid, out string ln, out sbyte att)
    {
      string obis_cid = item.GetAttribute(ItemCIDAttr, String.Empty);
      ln = item.GetAttribute(ItemLNAttr, String.Empty);
      string obis_att = item.GetAttribute(ItemAttAttr, String.Empty); 
      try
      {
        cid = Convert.ToUInt16(obis_cid);
        att = Convert.ToSByte(obis_att);
      }
      catch (Exception)
      {
        throw new FormatException(String.Format(Properties.Resources.OBISCodeWrongFormat, obis_cid, ln, obis_att));
      }
    }

    /// <summary>
    /// Appends one table row for each Row element that has cells. A Row with no Cell is skipped,
    /// but it still counts toward the Index check of the rows after it.
    /// </summary>
    private static void ExtractRows(XPathNavigator itemNode, Table table)
    {
      if (itemNode.Name != DlmsCosemItemNode)
      {
        throw new ArgumentException(String.Format(Properties.Resources.UnexpectedNode, DlmsCosemItemNode, itemNode.Name));
      }

      XPathNodeIterator iter = itemNode.Select(DlmsCosemRowNode);
      if (0 == iter.Count)
      {
        return;
      }

      int index = default(int);
      foreach (XPathNavigator node in iter)
      {
        CheckIndex(node, index);
        XPathNodeIterator valueIter = node.Select(DlmsCosemCellNode);
        if (0 == valueIter.Count)
        {
          ++index;
          continue;
        }
        // Each non-empty row must supply exactly one cell per column definition, so the cells can
        // be stored by position.
        if (valueIter.Count != table.ColumnDefs.Count)
        {
          throw new FormatException(String.Format(Properties.Resources.UnexpectedColumnCount, table.ColumnDefs.Count, valueIter.Count));
        }

        Table.Row row = table.AddRow();
        int valueIndex = default(int);
        foreach (XPathNavigator valueNode in valueIter)
        {
          // Each cell is stored at its position as its text content, without conversion.
          row[valueIndex] = valueNode.Value;
          ++valueIndex;
        }

        ++index;
      }
    }

    /// <summary>
    /// Builds a ValueDefinition from an element's CID, LN and Att. It serves both for a table's
    /// Item and for each of its columns.
    /// </summary>
    private static ValueDefinition ExtractValueDefinition(XPathNavigator item)
    {
      ushort cid;
      string ln;
      sbyte att;

      ExtractObisCode(item, out cid, out ln, out att);

      return new ValueDefinition(cid, ln, att);
    }

    /// <summary>
    /// Maps a command type to the absolute path of its element. SEQUENCE, PAUSE and
    /// PERIODIC_SEQUENCE fall through and get an empty string.
    /// </summary>
    private static string GetXpathByCommand(CommandType commandType)
    {
      string xpath = String.Empty;
      switch (commandType)
      {
        case CommandType.GET:
          xpath = DlmsCosemGetCommandNode;
          break;
        case CommandType.SET:
          xpath = DlmsCosemSetCommandNode;
          break;
        case CommandType.ACTION:
          xpath = DlmsCosemActionCommandNode;
          break;
        case CommandType.IMAGE:
          xpath = DlmsCosemImageCommandNode;
          break;
        case CommandType.CORRECT_TIME:
          xpath = DlmsCosemCorrectTimeCommandNode;
          break;
        case CommandType.SELECTIVE_GET:
          xpath = DlmsCosemSelectiveGetCommandNode;
          break;
      }
      return xpath;
    }

    /// <summary>
    /// Overload that reads a single command type through the general Read.
    /// </summary>
    public static IEnumerable<string> Read(Byte[] xmlData, CommandType commandType,
                                           IEnumerable<IPropertyBase> properties = null)
    {
      return Read(xmlData, new[] { commandType }, properties);
    }

    /// <summary>
    /// Returns false, adding nothing to errors, when the document lacks exactly one root command
    /// element. Returns false and adds the root ErrMsg when that attribute is non-empty, and true
    /// otherwise. Only ErrMsg decides: an ErrCode alone is not treated as an error.
    /// </summary>
    private static bool CheckCommandAttributes(XPathNavigator xmlNav, ref List<string> errors)
    {
      XPathNodeIterator commandNodes = xmlNav.Select(String.Format(@"/{0}", DlmsCosemCommandNode));
      if (commandNodes.Count != 1) {
        return false;
      }

      commandNodes.MoveNext();
      XPathNavigator node = commandNodes.Current;
  
      string errCode = node.GetAttribute(ItemErrCodeAttr, String.Empty);
      string errMessage = node.GetAttribute(ItemErrMsgAttr, String.Empty);
      if (String.IsNullOrEmpty(errMessage)) {
        return true;
      }

      errors.Add(errMessage);
      return false;
    }

    /// <summary>
    /// Returns the root SerialNumber attribute. It returns an empty string when the root is missing
    /// or repeated, or when it has no such attribute.
    /// </summary>
    private static string GetSerialNumber(XPathNavigator xmlNav)
    {
      XPathNodeIterator commandNodes = xmlNav.Select(String.Format(@"/{0}", DlmsCosemCommandNode));
      if (commandNodes.Count != 1)
        return String.Empty;

      commandNodes.MoveNext();
      return commandNodes.Current.GetAttribute(SerialNumberAttr, String.Empty);
    }

    /// <summary>
    /// DTD content is ignored and no resolver is set, so no external entity or file is fetched
    /// while the reply is parsed.
    /// </summary>
    private static XPathDocument LoadDocument(Byte[] xmlData)
    {
      var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
      return new XPathDocument(XmlReader.Create(new MemoryStream(xmlData), settings));
    }

    /// <summary>
    /// Applies a reply to the given properties and returns error texts, which are empty when
    /// nothing failed. For each requested type it handles the first matching command element. IMAGE
    /// and CORRECT_TIME only report errors; the other types walk their Item children and match each
    /// one to a property by its combined code.
    /// </summary>
    public static IEnumerable<string> Read(Byte[] xmlData, IEnumerable<CommandType> commandTypes, IEnumerable<IPropertyBase> properties = null)
    {
      var errorList = new List<string>();
      var document = LoadDocument(xmlData);
      var nav = document.CreateNavigator();

      string serialNumber = GetSerialNumber(nav);
      // The serial number is stored before the root error check, so it is set even when the reply
      // reports a command-level error.
      if (!String.IsNullOrEmpty(serialNumber) && properties != null)
      {
        IPropertyBase serialNumberProp = properties.PropertyWithDLMSCode("CID=1;LN=0.0.96.1.0.255;Att=2");
        if (serialNumberProp != null)
          serialNumberProp.Set(serialNumber);
      }

      if (CheckCommandAttributes(nav, ref errorList) == false)
        return errorList;

      // A type with no matching element in the reply is skipped, so several types can be requested
      // when only some of them are present.
      foreach (CommandType commandType in commandTypes)
      {
        string xpath = GetXpathByCommand(commandType);
        XPathNodeIterator cmdNodes = nav.Select(xpath);
        if (cmdNodes.Count == 0)
          continue;

        // Only the first element of each type is read; any later elements of the same type are
        // ignored.
        cmdNodes.MoveNext();
        XPathNavigator cmdNode = cmdNodes.Current;

        switch (commandType)
        {
          case CommandType.IMAGE:
            ReadImage(cmdNode, errorList);
            continue;
          case CommandType.CORRECT_TIME:
            ReadCorrectTime(cmdNode, errorList);
            continue;
        }
  
        // Значит мы прочитали только что команду чтения
        XPathNodeIterator sequenceIter = cmdNode.Select(DlmsCosemItemNode);
        while (sequenceIter.MoveNext())
        {
          // Total number of Item elements in this command, used below to decide whether a filtered
          // error code is still reported.
          int count = sequenceIter.Count;
          XPathNavigator item = sequenceIter.Current;

          string obis = CombineCode(item.GetAttribute(ItemCIDAttr, String.Empty),
                                    item.GetAttribute(ItemLNAttr, String.Empty),
                                    item.GetAttribute(ItemAttAttr, String.Empty));
          string errCode = item.GetAttribute(ItemErrCodeAttr, String.Empty);
          string errMessage = item.GetAttribute(ItemErrMsgAttr, String.Empty);
          string itemName = item.GetAttribute(ItemNameAttr, String.Empty);
          // ACTION items are never matched to a property, so an ACTION reply only contributes
          // error texts.
          IPropertyBase property = commandType != CommandType.ACTION ? properties.PropertyWithDLMSCode(obis) : null;
          if (String.IsNullOrEmpty(errMessage)) // Если нет ошибки
          {
            if (property != null)
            {
              //Set Property Timestamp from xml command
              DateTime sentTimestamp;
              // TimeStamp is parsed in invariant culture as UTC. When it is missing or unparsable,
              // the property timestamp stays as it was, and sentTimestamp holds DateTime's default
              // value for the Set calls below.
              if (DateTime.TryParse(item.GetAttribute(ItemTimestampAttr, String.Empty), CultureInfo.InvariantCulture,
                                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                                    out sentTimestamp))
              {
                property.Timestamp = sentTimestamp;
              }

              // Conversion failures from parsing CaptureObjects or from the property setters are
              // caught below and dropped, so one bad item does not stop the remaining items.
              try
              {
                string captureObjects = item.GetAttribute(ItemCaptureObjectsAttr, String.Empty);
                // CaptureObjects=1 marks a table reply. ReadTables parses the whole reply again
                // for the same command type; if that yields no errors, the raw XML bytes go to the
                // property instead of a decoded value. Otherwise the property gets a null value
                // with Bad quality, and the table errors are added.
                if (captureObjects != String.Empty && (Convert.ToInt16(captureObjects) == 1))
                {
                  IEnumerable<string> tableErrors;
                  IEnumerable<Table> tables = ReadTables(xmlData, out tableErrors, commandType);
                  if (tableErrors == null || !tableErrors.Any())
                    property.Set(xmlData, sentTimestamp, Quality.Good);
                  else
                  {
                    property.Set(null, DateTime.Now, Quality.Bad);
                    errorList.AddRange(tableErrors);
                  }
                }
                else
                {
                  // A plain item carries its encoded value as element text; an empty element
                  // leaves the property value untouched.
                  if (!item.IsEmptyElement)
                    property.SetFromEncodedValue(item.Value, sentTimestamp, Quality.Good);
                }
              }
              catch (InvalidCastException)
              {
              }
              catch (OverflowException)
              {
              }
              catch (FormatException)
              {
              }
            }
          }
          else   // есть ошибки
          {
            if (property != null)
            {
              // Only GET marks the property Bad on an item error; for the other types the property
              // keeps its current quality.
              if (commandType == CommandType.GET)
              {
                //ошибка, вконце не записывать свойство
                property.Quality = Quality.Bad;
              }
            }
            // An item error is listed unless its code is in FilterErrorCodes and the command has
            // more than one item. E.g. code 4 on the only item of a command is still reported,
            // while code 4 on one of five items is not.
            if (!FilterErrorCodes.Contains(errCode) || count <= 1)
              errorList.Add(String.Format("Имя = {0}\nOBIS code = {1}\nКод ошибки = {2}\nСообщение = {3}",
                                 itemName,
                                 obis,
                                 errCode,
                                 errMessage));
          }
        }
      }

      return errorList;
    }

    /// <summary>
    /// Adds one error text when the correction element carries ErrMsg. The text quotes the
    /// element's own text, which is the correction value that CorrectTime writes.
    /// </summary>
    private static void ReadCorrectTime(XPathNavigator xmlCommandNode, List<string> errors)
    {
      XPathNavigator item = xmlCommandNode;
      string errCode = item.GetAttribute(ItemErrCodeAttr, String.Empty);
      string errMessage = item.GetAttribute(ItemErrMsgAttr, String.Empty);
      if (!String.IsNullOrEmpty(errMessage))
      {
        errors.Add(String.Format("Ошибка корректировки времени.\nВеличина корректировки = {0}\nКод ошибки = {1}\nСообщение = {2}",
                                 item.Value,
                                 errCode,
                                 errMessage));
      }
    }

    /// <summary>
    /// Adds one error text when the image element carries ErrMsg; the text names the FileName
    /// attribute that the image Write overload sets.
    /// </summary>
    private static void ReadImage(XPathNavigator xmlCommandNode, List<string> errors)
    {
      XPathNavigator item = xmlCommandNode;
      string errCode = item.GetAttribute(ItemErrCodeAttr, String.Empty);
      string errMessage = item.GetAttribute(ItemErrMsgAttr, String.Empty);
      string path = item.GetAttribute(FileNameAttr, String.Empty);
      if (!String.IsNullOrEmpty(errMessage))
      {
        errors.Add(String.Format("Ошибка программирования.\n\nФайл = {0}\nКод ошибки = {1}\nСообщение = {2}",
                                 path,
                                 errCode,
                                 errMessage));
      }
    }

    /// <summary>
    /// Parses a reply into one Table for each Item that has no error message and at least one
    /// column. errorList is assigned on every return path and holds the root error, a
    /// missing-command message, item errors or exception messages. An exception from one Item is
    /// recorded, and the other Items are still read.
    /// </summary>
    public static IEnumerable<Table> ReadTables(Byte[] xmlData, out IEnumerable<string> errorList, CommandType commandType = CommandType.SELECTIVE_GET)
    {
      var document = LoadDocument(xmlData);
      var nav = document.CreateNavigator();
      var tables = new List<Table>();
      var errors = new List<string>();
      if (CheckCommandAttributes(nav, ref errors) == false)
      {
        errorList = errors;
        return tables;
      }

      XPathNodeIterator cmdNodes = nav.Select(GetXpathByCommand(commandType));
      if (cmdNodes.Count == 0)
      {
        errorList = new[] { String.Format(Properties.Resources.CommandNodeNotFound, commandType) };
        return tables;
      }
      else
      {
        cmdNodes.MoveNext();
        XPathNavigator cmdNode = cmdNodes.Current;

        foreach (XPathNavigator item in cmdNode.Select(DlmsCosemItemNode))
        {
          try
          {
            string itemName = item.GetAttribute(ItemNameAttr, String.Empty);
            string errCode = item.GetAttribute(ItemErrCodeAttr, String.Empty);
            string errMessage = item.GetAttribute(ItemErrMsgAttr, String.Empty);
            if (!String.IsNullOrWhiteSpace(errMessage))
            {
              // Here filtered codes are dropped whatever the number of items, unlike in Read.
              if (!FilterErrorCodes.Contains(errCode))
                errors.Add(String.Format("Имя = {0}\nКод ошибки = {1}\nСообщение = {2}",
                                    itemName,
                                    errCode,
                                    errMessage));
            }
            else
            {
              // The Item's own CID, LN and Att define the table, and its Column children define
              // the columns. Rows are added only after the table exists, because ExtractRows
              // checks cell counts against ColumnDefs.
              var table = new Table(ExtractValueDefinition(item), ExtractColumnDefinitions(item)) { Name = itemName};
              ExtractRows(item, table);
              // An Item without Columns produces no table.
              if (table.ColumnDefs.Count != 0)
                tables.Add(table);
            }
          }
          catch (Exception e)
          {
            errors.Add(e.Message);
          }
        }
      }

      errorList = errors;
      return tables;
    }

    /// <summary>
    /// Builds a request with one Item for each property whose DLMS code has a CID other than "0".
    /// Returns null when the property list is null or the type has no Description. For
    /// SELECTIVE_GET the optional Begin and End bounds are written in invariant culture, and every
    /// request carries the UTC creation time.
    /// </summary>
    public static Byte[] Write(int id, IEnumerable<IPropertyBase> ipropp, CommandType commandType, DateTime? begin = null, DateTime? end = null)
    {
      if (ipropp == null || commandType.Description() == null)
      {
        return null;
      }

      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);

      XmlElement cmdinf = output.CreateElement(commandType.Description());

      if (commandType == CommandType.SELECTIVE_GET)
      {
        if (begin != null)
        {
          
          cmdinf.SetAttribute("Begin", begin.Value.ToString(CultureInfo.InvariantCulture));
        }
        if (end != null)
        {
          cmdinf.SetAttribute("End", end.Value.ToString(CultureInfo.InvariantCulture));
        }
      }
      
      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));

      foreach (IPropertyBase ipro in ipropp)
      {
        // SET sends values, so a property without a value is left out entirely; the other types
        // list it anyway.
        if (commandType == CommandType.SET && ipro.Value == null)
          continue;

        var obiscode = ipro.DLMSSpecs();
        if (string.IsNullOrEmpty(obiscode))
          continue;
        
        XmlElement item = output.CreateElement(DlmsCosemItemNode);

        var obis = DisassembleOBISCode(obiscode);

        // Codes whose CID is "0" are not sent.
        if (obis.aCID == "0")
          continue;

        if (obis.aCID != null)
          item.SetAttribute(ItemCIDAttr, obis.aCID);
        if (obis.aLN != null)
          item.SetAttribute(ItemLNAttr, obis.aLN);
        if (obis.aAtt != null)
          item.SetAttribute(ItemAttAttr, obis.aAtt);
        // Definition.Description is used as a format string, with the owner's name as {0}.
        item.SetAttribute(ItemNameAttr, string.Format(ipro.Definition.Description, ipro.Owner.Name));

        // Optional metadata attributes are copied only when the property defines a non-empty
        // value, so absent ones never appear as empty attributes.
        var valueDataType = ipro.DLMSMetaAttribute(ItemValueDataTypeAttr, string.Empty);
        if (!string.IsNullOrEmpty(valueDataType))
          item.SetAttribute(ItemValueDataTypeAttr, valueDataType);

        var doNotGroup = ipro.DLMSMetaAttribute(ItemDoNotGroupAttr, string.Empty);
        if (!string.IsNullOrEmpty(doNotGroup))
          item.SetAttribute(ItemDoNotGroupAttr, doNotGroup);

        var captureObjects = ipro.DLMSMetaAttribute(ItemCaptureObjectsAttr, string.Empty);
        if (!string.IsNullOrEmpty(captureObjects))
          item.SetAttribute(ItemCaptureObjectsAttr, captureObjects);

        var closeSession = ipro.DLMSMetaAttribute(ItemCloseSessionAttr, string.Empty);
        if (!string.IsNullOrEmpty(closeSession))
          item.SetAttribute(ItemCloseSessionAttr, closeSession);
        

        if (ipro.Value != null)
        {
          if (commandType == CommandType.SET)
          {
            var encodedValue = ipro.EncodedValue();
            // Boolean text is sent as digits, matched case-insensitively: "True" becomes 1 and
            // "false" becomes 0. Other encoded values are sent as they are.
            if (string.Compare("true", encodedValue, true) == 0)
              encodedValue = "1";
            else if (string.Compare("false", encodedValue, true) == 0)
              encodedValue = "0";

            item.InnerText = encodedValue; 
          }
        }

        cmdinf.AppendChild(item);
      }

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Builds an image request whose text is the image bytes as space-separated hex pairs; e.g.
    /// {0x0A, 0xFF} becomes "0A FF". The file name and the module's numeric enum value go in as
    /// attributes.
    /// </summary>
    public static Byte[] Write(int id, CommandType commandType, string imageFileName, Byte[] imageData, Module module)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);

      XmlElement cmdinf = output.CreateElement(commandType.Description());
      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
      cmdinf.SetAttribute(FileNameAttr, imageFileName);
      cmdinf.SetAttribute(ModuleAttr, Convert.ToString((int)module));
      cmdinf.InnerText = BitConverter.ToString(imageData).Replace("-", " ");

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Works like the property Write but adds an ImportFileName attribute instead of values or time
    /// bounds. Item names come from Name() rather than the formatted description.
    /// </summary>
    public static Byte[] Write(int id, IEnumerable<IPropertyBase> ipropp, CommandType commandType, string importFileName)
    {
      if (ipropp == null || commandType.Description() == null)
      {
        return null;
      }

      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);

      XmlElement cmdinf = output.CreateElement(commandType.Description());

      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
      cmdinf.SetAttribute(ImportFileNameAttr, importFileName);

      foreach (IPropertyBase ipro in ipropp)
      {
        var obiscode = ipro.DLMSSpecs();
        if (string.IsNullOrEmpty(obiscode))
          continue;

        XmlElement item = output.CreateElement(DlmsCosemItemNode);

        var obis = DisassembleOBISCode(obiscode);

        if (obis.aCID == "0")
          continue;

        if (obis.aCID != null)
          item.SetAttribute(ItemCIDAttr, obis.aCID);
        if (obis.aLN != null)
          item.SetAttribute(ItemLNAttr, obis.aLN);
        if (obis.aAtt != null)
          item.SetAttribute(ItemAttAttr, obis.aAtt);
        item.SetAttribute(ItemNameAttr, ipro.Name());
        
        cmdinf.AppendChild(item);
      }

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Метод задает заголовок команды
    /// </summary>
    /// <param name="id">ID команды</param>
    /// <param name="commandType">Тип команды</param>
    /// <param name="output">Ссылка на XML документ</param>
    /// <param name="root">Ссылка на корневой элемент XML документа</param>
    private static void CreateDocument(int id, CommandType commandType, out XmlDocument output, out XmlElement root)
    {
      // The declaration is appended now and the root only in FinishDocument, so the declaration
      // stays the document's first node.
      output = new XmlDocument();
      XmlDeclaration xmldecl;
      xmldecl = output.CreateXmlDeclaration("1.0", XmlCodePage, null);
      output.AppendChild(xmldecl);
      root = output.CreateElement(DlmsCosemCommandNode);
      root.SetAttribute(CommandIdAttr, id.ToString());
      // Type holds the numeric enum value; e.g. SET gives "2".
      root.SetAttribute(CommandTypeAttr, ((byte)commandType).ToString());
    }

    /// <summary>
    /// Overload that wraps one control in an array.
    /// </summary>
    public static Byte[] Disconnect(int id, CommandType commandType, IObjectBase disconnectControl)
    {
      return Disconnect(id, commandType, new[] { disconnectControl });
    }

    /// <summary>
    /// Each control adds one Item whose CID and LN come from its first property's code, with Att
    /// fixed to 1. Properties.First() throws InvalidOperationException when a control has no
    /// properties.
    /// </summary>
    public static Byte[] Disconnect(int id, CommandType commandType, IEnumerable<IObjectBase> disconnectControls)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      XmlElement cmdinf = output.CreateElement(commandType.Description());

      foreach (var disconnectControl in disconnectControls)
      {
        var obis = DisassembleOBISCode(disconnectControl.Properties.First().DLMSSpecs());
        XmlElement item = output.CreateElement(DlmsCosemItemNode);
        item.SetAttribute(ItemCIDAttr, obis.aCID);
        item.SetAttribute(ItemLNAttr, obis.aLN);
        item.SetAttribute(ItemAttAttr, "1");
        item.SetAttribute(ItemNameAttr, disconnectControl.Name);
        cmdinf.AppendChild(item);
      }

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Overload that wraps one control in an array.
    /// </summary>
    public static Byte[] Reconnect(int id, CommandType commandType, IObjectBase disconnectControl)
    {
      return Reconnect(id, commandType, new[] { disconnectControl });
    }

    /// <summary>
    /// Same as Disconnect, except that Att is fixed to 2.
    /// </summary>
    public static Byte[] Reconnect(int id, CommandType commandType, IEnumerable<IObjectBase> disconnectControls)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      XmlElement cmdinf = output.CreateElement(commandType.Description());

      foreach (var disconnectControl in disconnectControls)
      {
        var obis = DisassembleOBISCode(disconnectControl.Properties.First().DLMSSpecs());
        XmlElement item = output.CreateElement(DlmsCosemItemNode);
        item.SetAttribute(ItemCIDAttr, obis.aCID);
        item.SetAttribute(ItemLNAttr, obis.aLN);
        item.SetAttribute(ItemAttAttr, "2");
        item.SetAttribute(ItemNameAttr, disconnectControl.Name);
        cmdinf.AppendChild(item);
      }

      return FinishDocument(root, cmdinf, output);
    }
    /// <summary>
    /// Метод корректирует время
    /// </summary>
    /// <param name="id"></param>
    /// <param name="commandType"></param>
    /// <param name="correctionValue">величина в секундах на которую необходимо скорректировать время</param>
    public static Byte[] CorrectTime(int id, CommandType commandType, int correctionValue = 0)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      // The correction value is the command's text.
      XmlElement cmdinf = output.CreateElement(commandType.Description());
      // Written in invariant culture, so a negative value keeps a plain leading minus; e.g. -30
      // stays "-30".
      cmdinf.InnerText = correctionValue.ToString(CultureInfo.InvariantCulture);
      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Adds one Item per property, with CID and LN from its code, Att fixed to 1, and the name set
    /// to the unformatted Definition.Description.
    /// </summary>
    public static Byte[] ClearProfile(int id, CommandType commandType, IEnumerable<IPropertyBase> properties)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      XmlElement cmdinf = output.CreateElement(commandType.Description());

      foreach (var property in properties)
      {
        var obis = DisassembleOBISCode(property.DLMSSpecs());
        XmlElement item = output.CreateElement(DlmsCosemItemNode);
        item.SetAttribute(ItemCIDAttr, obis.aCID);
        item.SetAttribute(ItemLNAttr, obis.aLN);
        item.SetAttribute(ItemAttAttr, "1");
        item.SetAttribute(ItemNameAttr, property.Definition.Description);
        cmdinf.AppendChild(item);
      }

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Produces a single Item from the CID and LN of the object's first DLMS property, fetched with
    /// the flag true, and a fixed Att of 1.
    /// </summary>
    public static byte[] ActivatePassiveTariff(int id, CommandType commandType, IObjectBase activityCalendarObject)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      XmlElement cmdinf = output.CreateElement(commandType.Description());

      var ln = DisassembleOBISCode(activityCalendarObject.DLMSProperties(true).FirstOrDefault().DLMSSpecs());
      XmlElement item = output.CreateElement(DlmsCosemItemNode);

      item.SetAttribute(ItemCIDAttr, ln.aCID);
      item.SetAttribute(ItemLNAttr, ln.aLN);
      item.SetAttribute(ItemAttAttr, "1");
      item.SetAttribute(ItemNameAttr, activityCalendarObject.Name);
      cmdinf.AppendChild(item);

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Fixed SET request that writes the value 1 to one hard-coded code. The CID and Att come from
    /// the code string, not from a parameter.
    /// </summary>
    public static byte[] ResetEnergyIndication(int id)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, CommandType.SET, out output, out root);
      XmlElement cmdinf = output.CreateElement(CommandType.SET.Description());

      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
      OBISStruct obiscode = DisassembleOBISCode("CID=1;LN=1.0.128.50.1.255;Att=2");
      XmlElement item = output.CreateElement(DlmsCosemItemNode);
      item.SetAttribute(ItemCIDAttr, obiscode.aCID);
      item.SetAttribute(ItemLNAttr, obiscode.aLN);
      item.SetAttribute(ItemAttAttr, obiscode.aAtt);
      item.SetAttribute(ItemNameAttr, "Сброс показаний энергии");
      item.InnerText = "1";
      cmdinf.AppendChild(item);
      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Same shape as ResetEnergyIndication, but with a different LN and CloseSession=1 on the item.
    /// </summary>
    public static byte[] RestartDevice(int id)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, CommandType.SET, out output, out root);
      XmlElement cmdinf = output.CreateElement(CommandType.SET.Description());

      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
      OBISStruct obiscode = DisassembleOBISCode("CID=1;LN=1.0.128.50.0.255;Att=2");
      XmlElement item = output.CreateElement(DlmsCosemItemNode);
      item.SetAttribute(ItemCIDAttr, obiscode.aCID);
      item.SetAttribute(ItemLNAttr, obiscode.aLN);
      item.SetAttribute(ItemAttAttr, obiscode.aAtt);
      item.SetAttribute(ItemCloseSessionAttr, "1");
      item.SetAttribute(ItemNameAttr, "Перезапуск устройства");
      item.InnerText = "1";
      cmdinf.AppendChild(item);
      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Writes the entries in ascending Number order as insert items using the code with Att=2; each
    /// item holds the entry's typed serialization as hex text. In yearly mode, numbers missing
    /// between entries and after the last entry up to 210 are cleared by delete items using Att=3.
    /// E.g. entries 1, 2 and 5 give inserts 1, 2 and 5, a delete of 3..4 after insert 5, and a
    /// final delete of 6..210.
    /// </summary>
    public static byte[] WriteSchedule(int id, CommandType commandType, IEnumerable<ScheduleTableEntry> scheduleTableEntries, bool yearlyMode = false)
    {
      XmlDocument output;
      XmlElement root;
      CreateDocument(id, commandType, out output, out root);
      var sortedEntries = scheduleTableEntries.OrderBy(s => s.Number);

      XmlElement cmdinf = output.CreateElement(commandType.Description());
      cmdinf.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));

      var deleteMethod = DisassembleOBISCode("CID=10;LN=0.0.13.0.128.255;Att=3");

      // Deletes the range first..last in chunks. Each pass deletes from valueMin up to
      // first+210*(i+1), capped at last, and then moves valueMin past that point. E.g. (6, 210)
      // runs once, since Ceiling(204/210) is 1, and deletes 6..210.
      Action<ushort, ushort, OBISStruct, XmlElement> deleteAll = (first, last, ln, xmlElemnt) =>
      {
        var valueMin = first;
        for (uint i = 0; i < Math.Ceiling((last - first) / 210.0); i++)
        {
          ushort valueMax = Convert.ToUInt16(Math.Min(first + (210 * (i + 1)), last));
          XmlElement deleteMethodElement = CreateCommandElement(output, deleteMethod, String.Format("Удаление записей от {0} до {1}", valueMin, valueMax), 2);
          var data = (new VELRENIA.Model.DLMS.Schedule.DeleteMethodStruct()
          {
            FirstIndex = valueMin,
            LastIndex = valueMax
          }).SerializeWithType();
          deleteMethodElement.InnerText = data.ByteArrayToHexString();
          cmdinf.AppendChild(deleteMethodElement);
          valueMin = Convert.ToUInt16(valueMax + 1);
        }
      };

      // prevEntryNumber starts at 0, so in yearly mode a first entry above 1 also clears the
      // numbers below it; e.g. a first entry of 3 deletes 1..2.
      ushort prevEntryNumber = 0;
      var insertIntoMethod = DisassembleOBISCode("CID=10;LN=0.0.13.0.128.255;Att=2");
      foreach (var entry in sortedEntries)
      {
        XmlElement insertIntoMethodElement = CreateCommandElement(output, insertIntoMethod, String.Format("Вставка записи №{0}", entry.Number), 2);
        byte[] data = entry.SerializeWithType();
        insertIntoMethodElement.InnerText = data.ByteArrayToHexString();
        cmdinf.AppendChild(insertIntoMethodElement);

        if (yearlyMode)
        {
          if (entry.Number - prevEntryNumber > 1)
            deleteAll((ushort)(prevEntryNumber + 1), (ushort)(entry.Number - 1), deleteMethod, cmdinf);
        }

        prevEntryNumber = entry.Number;
      }

      if (yearlyMode)
      {
        // When the last entry is 210 or more, nothing is deleted after it.
        if (210 - prevEntryNumber > 0)
          deleteAll((ushort)(prevEntryNumber + 1), 210, deleteMethod, cmdinf);
      }

      root.AppendChild(cmdinf);

      return FinishDocument(root, cmdinf, output);
    }

    /// <summary>
    /// Builds a bare Item for the given code. The Name and DataType attributes are added only when
    /// supplied, with DataType written as decimal text.
    /// </summary>
    private static XmlElement CreateCommandElement(XmlDocument output, OBISStruct obis, string name = null, int? dataType = null)
    {
      XmlElement item = output.CreateElement(DlmsCosemItemNode);
      item.SetAttribute(ItemCIDAttr, obis.aCID);
      item.SetAttribute(ItemLNAttr, obis.aLN);
      item.SetAttribute(ItemAttAttr, obis.aAtt);
      if(name != null)
        item.SetAttribute(ItemNameAttr, name);
      if(dataType.HasValue)
        item.SetAttribute(ItemValueDataTypeAttr, Convert.ToString(dataType));
      return item;
    }
    
    /// <summary>
    /// Attaches the command element to the root and the root to the document, then returns the
    /// saved bytes, declaration included. Every writer ends here after calling CreateDocument.
    /// </summary>
    private static Byte[] FinishDocument(XmlElement root, XmlElement cmdinf, XmlDocument output)
    {
      root.AppendChild(cmdinf);
      output.AppendChild(root);
      var stream = new MemoryStream();
      output.Save(stream);

      return stream.ToArray();
    }
  }
}
