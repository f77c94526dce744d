/*
 * Reads and writes threshold-action configuration as XML. For each monitored value it stores a
 * definition plus a high and a low action set, and each set holds an up and a down action item.
 * ActionsDictionary keeps the entries in a list and loads or saves the whole list under a
 * MonitoredValues root. Writing nests elements through the XmlSerializers extension methods, and
 * reading walks the same nesting with a forward-only XmlReader. Each Read expects the reader on
 * its element's start tag and leaves it on the node after that element, so the caller's next step
 * lands on a sibling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common.Strings.Properties;

namespace VELRENIA.Model.DLMS
{
    /// <summary>
    /// Element and attribute names shared by the writers and readers, plus extension methods for
    /// ValueDefinition, ActionItem and ActionSet.
    /// </summary>
    public static class XmlSerializers
    {
        public const string ValueDefinitionElement = "ValueDefinition";
        public const string ClassIdAttr = "CID";
        public const string LogicalNameAttr = "LN";
        public const string AttrAttr = "Att";
        public const string NameAttr = "Name";
        public const string ThresholdsMonitorNumAtt = "ThresholdsMonitorNum";
        public const string LoadControlMonitorNumAtt = "LoadControlMonitorNum";

        public const string ElementHi = "HiThreshold";
        public const string ElementLo = "LoThreshold";
        public const string ElementUp = "Up";
        public const string ElementDown = "Down";

        public const string ActionItemElement = "ActionItem";
        public const string ScriptTableAttr = "ScriptTable";
        public const string ScriptSelectorAttr = "ScriptSelector";


        /// <summary>
        /// With closed set to false, the element stays open so the caller can nest children and
        /// must end it itself; MonitoredValueThresholdActions.Save relies on this.
        /// </summary>
        public static void Write(this ValueDefinition valueDefinition, XmlWriter writer, bool closed = true)
        {
            writer.WriteStartElement(ValueDefinitionElement);
            writer.WriteAttributeString(ClassIdAttr, valueDefinition.ClassId.ToString());
            writer.WriteAttributeString(LogicalNameAttr, valueDefinition.LogicalName.AsString);
            writer.WriteAttributeString(AttrAttr, valueDefinition.AttributeIndex.ToString());
            writer.WriteAttributeString(ThresholdsMonitorNumAtt, valueDefinition.ThresholdsMonitorNum.ToString());
            writer.WriteAttributeString(LoadControlMonitorNumAtt, valueDefinition.LoadControlMonitorNum.ToString());
            if (closed)
                writer.WriteEndElement();
        }

        public static void Write(this ActionItem actionItem, XmlWriter writer, bool closed = true)
        {
            writer.WriteStartElement(ActionItemElement);
            writer.WriteAttributeString(ScriptTableAttr, actionItem.ScriptLogicalName.AsString);
            writer.WriteAttributeString(ScriptSelectorAttr, actionItem.ScriptSelector.ToString());
            if (closed) writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the ActionItem start tag. Convert.ToUInt16 maps a missing
        /// attribute to 0 and throws FormatException or OverflowException for text outside
        /// 0..65535. The final Read steps past the element, which Write emits with no content.
        /// </summary>
        public static void Read(this ActionItem actionItem, XmlReader reader)
        {
            if (reader.Name != ActionItemElement)
                throw new FormatException("ActionItem.Read");
            actionItem.SetScriptLogicalName(reader.GetAttribute(ScriptTableAttr));
            actionItem.ScriptSelector = Convert.ToUInt16(reader.GetAttribute(ScriptSelectorAttr));
            reader.Read();
        }

        /// <summary>
        /// Produces an element named setName holding Up and Down, each wrapping one ActionItem; the
        /// Read side accepts Up and Down in either order.
        /// </summary>
        public static void Write(this ActionSet actionSet, XmlWriter writer, string setName)
        {
            writer.WriteStartElement(setName);
            writer.WriteStartElement(ElementUp);
            actionSet.ActionUp.Write(writer);
            writer.WriteEndElement();
            writer.WriteStartElement(ElementDown);
            actionSet.ActionDown.Write(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the set's start tag. The first Read moves to its first child, the
        /// two item reads consume exactly two children, and the last Read steps from the set's end
        /// tag to whatever follows. Two Up children leave the second one in ActionUp and Down
        /// unread.
        /// </summary>
        public static void Read(this ActionSet actionSet, XmlReader reader)
        {
            if(reader.NodeType != XmlNodeType.Element)
                throw new FormatException("actionSet.Read");

            reader.Read();
            ReadActionSetItem(actionSet, reader);
            ReadActionSetItem(actionSet, reader);
            reader.Read();
        }

        /// <summary>
        /// Each branch reads into the wrapper and lets ActionItem.Read consume the item, which
        /// leaves the reader on the wrapper's end tag. It then reads past that end tag. Any other
        /// name throws FormatException.
        /// </summary>
        private static void ReadActionSetItem(ActionSet actionSet, XmlReader reader)
        {
            if (reader.Name == ElementUp)
            {
                reader.Read();
                actionSet.ActionUp.Read(reader);
                reader.Read();
            }
            else if (reader.Name == ElementDown)
            {
                reader.Read();
                actionSet.ActionDown.Read(reader);
                reader.Read();
            }
            else
                throw new FormatException("ReadActionSetItem");
           
        }


    }

    /// <summary>
    /// One monitored value with its high and low action sets. The three members are created with
    /// the object and filled in place by Load or by the copying constructor.
    /// </summary>
    public class MonitoredValueThresholdActions
    {
        private ValueDefinition _valueDefinition = new ValueDefinition();
        private ActionSet _hiActions = new ActionSet();
        private ActionSet _loActions = new ActionSet();

        /// <summary>
        /// Returns without moving the reader when it is not on a ValueDefinition element. Otherwise
        /// it reads the attributes, steps into the first child and reads the two threshold sets. It
        /// finishes by stepping past the ValueDefinition end tag onto the next sibling, which the
        /// loop in ActionsDictionary.Load tests.
        /// </summary>
        internal void Load(XmlReader reader)
        {
            if (reader.Name != XmlSerializers.ValueDefinitionElement)
                return;
            ValueDefinition.Name = reader.GetAttribute(XmlSerializers.NameAttr);
            ValueDefinition.ClassId = Convert.ToUInt16(reader.GetAttribute(XmlSerializers.ClassIdAttr));
            ValueDefinition.SetLogicalName(reader.GetAttribute(XmlSerializers.LogicalNameAttr));
            // AttributeIndex is parsed as a signed byte, so values outside -128..127 throw
            // OverflowException; as with the other Convert calls, a missing attribute yields 0.
            ValueDefinition.AttributeIndex = Convert.ToSByte(reader.GetAttribute(XmlSerializers.AttrAttr));
            ValueDefinition.ThresholdsMonitorNum = Convert.ToByte(reader.GetAttribute(XmlSerializers.ThresholdsMonitorNumAtt));
            ValueDefinition.LoadControlMonitorNum = Convert.ToByte(reader.GetAttribute(XmlSerializers.LoadControlMonitorNumAtt));

            reader.Read();
            ReadThresholdItem(reader);
            ReadThresholdItem(reader);
            reader.Read();
        }

        /// <summary>
        /// A child named neither HiThreshold nor LoThreshold is left unread, and the reader does
        /// not advance.
        /// </summary>
        private void ReadThresholdItem(XmlReader reader)
        {
            if (reader.Name == XmlSerializers.ElementHi)
                _hiActions.Read(reader);
            else if (reader.Name == XmlSerializers.ElementLo)
                _loActions.Read(reader);
        }

        /// <summary>
        /// Writes the definition with its element left open, nests the HiThreshold and LoThreshold
        /// sets inside it, then closes it; Load accepts the two sets in either order.
        /// </summary>
        internal void Save(XmlWriter writer)
        {
            ValueDefinition.Write(writer, closed:false);
            _hiActions.Write(writer, XmlSerializers.ElementHi);
            _loActions.Write(writer, XmlSerializers.ElementLo);
            writer.WriteEndElement();
        }

        public ValueDefinition ValueDefinition { get { return _valueDefinition; } }
        public ActionSet HiActions { get { return _hiActions; } }
        public ActionSet LoActions { get { return _loActions; } }

        public MonitoredValueThresholdActions(){}

        /// <summary>
        /// Copies into the instance's own members; the argument objects themselves are never
        /// stored.
        /// </summary>
        public MonitoredValueThresholdActions(ValueDefinition valueDefinition, ActionSet hiActions, ActionSet loActions)
        {
            ValueDefinition.CopyFrom(valueDefinition);
            HiActions.CopyFrom(hiActions);
            LoActions.CopyFrom(loActions);
        }
    }

    /// <summary>
    /// List of monitored-value entries, persisted as one XML file; Add keeps at most one entry per
    /// matching ValueDefinition.
    /// </summary>
    public class ActionsDictionary
    {
        private const string ElementName = "MonitoredValues";
        private List<MonitoredValueThresholdActions> _actions = new List<MonitoredValueThresholdActions>();

        /// <summary>
        /// A definition with no match gets a fresh entry appended. A matching one keeps its entry
        /// and definition object and has both action sets overwritten through CopyFrom.
        /// </summary>
        public void Add(ValueDefinition valueDefinition, ActionSet hiActions, ActionSet loActions)
        {
            var actions = FindActions(valueDefinition);
            if (actions == null)
            {
                actions = new MonitoredValueThresholdActions(valueDefinition, hiActions, loActions);
                _actions.Add(actions);
            }
            else
            {
                actions.HiActions.CopyFrom(hiActions);
                actions.LoActions.CopyFrom(loActions);
            }
        }

        /// <summary>
        /// Linear search with ValueDefinition.Equals; returns the first match, or null when none
        /// matches.
        /// </summary>
        public MonitoredValueThresholdActions FindActions(ValueDefinition valueDefinition)
        {
            return _actions.FirstOrDefault(a => a.ValueDefinition.Equals(valueDefinition));
        }

        public IEnumerable<MonitoredValueThresholdActions> Actions { get { return _actions; } }


        public void Load(string fileName)
        {
            // Clearing first means a file that fails to parse leaves only the entries read before
            // the error.
            _actions.Clear();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            // Ignoring whitespace matters because every reader.Read in the Read methods must land
            // on an element or end tag, not on a text node.
            settings.IgnoreWhitespace = true;
            var reader = XmlReader.Create(fileName, settings);
            // ReadToFollowing finds the root, and ReadToDescendant finds its first
            // ValueDefinition. Without such a child, the reader sits on a node of another name and
            // the loop body never runs.
            reader.ReadToFollowing(ElementName);
            reader.ReadToDescendant(XmlSerializers.ValueDefinitionElement);
            // Each Load leaves the reader on the next sibling or on the root's end tag, and the
            // root's name ends the loop.
            while (reader.Name == XmlSerializers.ValueDefinitionElement)
            {
                var item = new MonitoredValueThresholdActions();
                item.Load(reader);
                _actions.Add(item);
            }
            reader.Close();
        }

        /// <summary>
        /// XmlWriter.Create replaces any existing file; entries are written in list order, each as
        /// a ValueDefinition element.
        /// </summary>
        public void Save(string fileName)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            var writer = XmlWriter.Create(fileName, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement(ElementName);
            foreach (var item in _actions)
            {
               item.Save(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }
    }
}
