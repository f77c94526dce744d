/*
 * Mirrors objects and properties of the address space into the plugin address space through
 * SimpleSync, and carries values both ways. The constructor hooks PropertyChanged and calls
 * Generate, which walks CONTAINER links flagged ForOPC from the project root and the communication
 * root. It then hooks link creation and removal so objects joining or leaving the mirror later are
 * handled. Each mirrored object and property gets a Tag pointing back at its source. Plugin-side
 * Changed events write values back into the source, and Dispose unhooks every handler and clears
 * those Tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using OPCBase;
using OPCSync;
using PropertyBaseChangedEventArg = Grid.PropertyBaseChangedEventArg;

namespace Grid.DataMiner
{
    public class OpcSyncWrapper : IDisposable
    {
        /// <summary>
        /// Definition ID of the plugin property that is set to false when an object's ForOPC link
        /// is removed.
        /// </summary>
        private const int ActivityOpcTag = 65;
        /// <summary>
        /// Definition ID of the plugin property that is set to 0 when an object's ForOPC link is
        /// removed.
        /// </summary>
        private const int ChannelSchedulingModeOpcTag = 462;

        private readonly SimpleSync _opcSync;
        private readonly int _communicationRoot;
        private readonly Logger _logger;
        
        public IAddressSpace AddressSpace { get; private set; }
        public OPCBase.IAddressSpace PluginsAddressSpace { get; private set; }

        public OpcSyncWrapper(IAddressSpace addressSpace, OPCBase.IAddressSpace pluginsAddressSpace, ObjectConsts communicationRootTypeId)
        {
            _logger = LogManager.GetCurrentClassLogger();
            AddressSpace = addressSpace;
            PluginsAddressSpace = pluginsAddressSpace;

            // Stored as int so Generate can compare it directly with Definition.ID.
            _communicationRoot = (int)communicationRootTypeId;
            _opcSync = new SimpleSync(AddressSpace.Dictionary, PluginsAddressSpace);

            AddressSpace.PropertyChanged += AddressSpace_PropertyChanged;
            Generate();

            AddressSpace.LinkCreated += AddressSpace_LinkCreated;
            AddressSpace.LinkRemoved += AddressSpace_LinkRemoved;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                AddressSpace.LinkCreated -= AddressSpace_LinkCreated;
                AddressSpace.LinkRemoved -= AddressSpace_LinkRemoved;
                AddressSpace.PropertyChanged -= AddressSpace_PropertyChanged;

                // Only properties given a Tag by ProcessObject had the Changed handler attached,
                // so those are the ones unhooked and cleared.
                foreach (OPCBase.IProperty o in PluginsAddressSpace.Properties.Where(p => p.Tag != null))
                {
                    o.Changed -= PluginsAddressSpace_PropertyChanged;
                    o.Tag = null;
                }
            }

            GC.SuppressFinalize(this);
        }

        private void AddressSpace_LinkCreated(object sender, Grid.LinkBaseCreatedEventArg e)
        {
            // Only links flagged ForOPC take part in the mirror; every link is cast to ILink to
            // read that flag.
            if (!((ILink)e.Link).ForOPC)
                return;

            // forceCreate is false, so a target that already has an OpcObject is left untouched.
            ProcessObject(e.Link.To, false);
        }

        private void AddressSpace_LinkRemoved(object sender, Grid.LinkBaseRemovedEventArg e)
        {
            if (!((ILink)e.Link).ForOPC)
                return;

            // Detaches the target from the mirror: Tags and handlers are cleared so later plugin
            // changes no longer reach the source, scheduling mode and activity are reset, then
            // both back-references are dropped.
            IObjectBase to = e.Link.To;
            if (to == null) 
                return;

            OPCBase.IObject o = to.OpcObject;
            if (o == null) 
                return;

            o.Tag = null;
            foreach (OPCBase.IProperty p in o.Properties)
            {
                p.Tag = null;
                p.Changed -= PluginsAddressSpace_PropertyChanged;

                int id = p.Definition.ID;
                if (id == ChannelSchedulingModeOpcTag)
                    p.Value = 0;
            }

            // гасим признак активности модели
            foreach (OPCBase.IProperty p in o.Properties)
            {
                int id = p.Definition.ID;
                if (id == ActivityOpcTag)
                    p.Value = false;
            }

            // With OpcObject null again, a later ForOPC link to this object passes the check in
            // ProcessObject and is mirrored anew.
            to.OpcObject = null;
            foreach (IPropertyBase p in to.Properties)
                p.OpcProperty = null;
        }

        private void AddressSpace_PropertyChanged(object sender, PropertyBaseChangedEventArg e)
        {
            // Values coming from the plugin side are applied with PluginsAddressSpace passed to
            // Set; skipping that sender keeps them from being written straight back.
            if (sender == PluginsAddressSpace)
                return;

            if (e.Property.OpcProperty == null) 
                return;

            // Write failures are journaled and logged rather than rethrown, so one bad property
            // does not break the event for other handlers.
            try
            {
                SimpleSync.SetPropertiesValue(e.Property.Owner, new[] { e.Property });
            }
            catch (Exception ex)
            {
                Valnevia.Journal.JournalWriter.Put("Grid.DataMiner", Valnevia.Journal.Code.DataMinerError,
                    string.Format("{0}.{1}", e.Property.Owner.FullName(), e.Property.Definition.Name), ex.Message);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке записи свойства {0}.{1} в песочницу",
                    e.Property.Owner.FullName(), e.Property.Definition.Name);
            }
        }

        /// <summary>
        /// The project subtree is mirrored first. The communication root is then either a root
        /// whose definition ID matches, or the first link target with that ID found among the
        /// roots. If neither exists, only the project subtree is mirrored.
        /// </summary>
        private void Generate()
        {
            IObjectBase objectBase = AddressSpace.Root(ObjectConsts.PROJECT, false);
            if (objectBase != null) 
                ProcessObjectLinks(objectBase);

            IObjectBase root = AddressSpace.Roots.FirstOrDefault(o => o.Definition.ID == _communicationRoot);
            if (root == null)
            {
                foreach (IObjectBase r in AddressSpace.Roots)
                {
                    ILinkBase link = r.Links.FirstOrDefault(l => l.To.Definition.ID == _communicationRoot);
                    if (link != null)
                    {
                        root = link.To;
                        break;
                    }
                }

                if (root == null)
                    return;
            }

            ProcessObjectLinks(root);
        }

        private object OpcEnumValueToValue(IPropertyDefinition propertyDefinition, int opcEnumValue)
        {
            // Maps the integer used on the plugin side back to the enum entry with that OPCValue;
            // if no entry has OPCValue 7, for example, an input of 7 gives null.
            OPCBase.IEnumValue enumValue = propertyDefinition.ValueEnum.Values.FirstOrDefault(ev => ev.OPCValue == opcEnumValue);
            return enumValue == null
                ? null
                : enumValue.Value;
        }

        private void PluginsAddressSpace_PropertyChanged(object sender, OPCBase.PropertyChangedArg propertyChangedArg)
        {
            // The Tag was set by ProcessObject; once a link removal clears it, changes from this
            // plugin property are ignored.
            var originalProperty = propertyChangedArg.Property.Tag as IPropertyBase;
            if (originalProperty == null)
                return;

            // For enum-linked definitions the plugin value is an integer code and is converted
            // back. Other values pass through as they are.
            object value = originalProperty.Definition.LinkedWithEnum()
                ? OpcEnumValueToValue(originalProperty.Definition, Convert.ToInt32(propertyChangedArg.NewValue))
                : propertyChangedArg.NewValue;

            // Quality is converted by its numeric value between the two enum types.
            originalProperty.Set(PluginsAddressSpace, value, propertyChangedArg.NewTimestamp, (Quality)(int)propertyChangedArg.NewQuality);
        }

        /// <summary>
        /// Depth-first: each target is force-created before its own children are visited, so a
        /// parent's OpcObject already exists when CanCreateInOpc checks a child's incoming links.
        /// </summary>
        private void ProcessObjectLinks(IObjectBase originalObject)
        {
            IEnumerable<ILinkBase> links = originalObject.Links.Where(l => l.Relation == Relation.CONTAINER && ((ILink)l).ForOPC);
            foreach (ILinkBase originalLink in links)
            {
                IObjectBase originalLinkTo = originalLink.To;
                ProcessObject(originalLinkTo, true);

                ProcessObjectLinks(originalLink.To);
            }
        }

        private void ProcessObject(IObjectBase @object, bool forceCreate)
        {
            // Forcing clears existing mirror references so AddObject builds the object afresh.
            // Otherwise, an object already mirrored is skipped.
            if (forceCreate)
            {
                @object.OpcObject = null;
                foreach (IPropertyBase p in @object.Properties)
                    p.OpcProperty = null;
            }
            else
            {
                if (@object.OpcObject != null)
                    return;
            }

            if (!CanCreateInOpc(@object))
            {
                _logger.Info("Пропускаем создание объекта '{0}', Id = {1} в песочнице.", @object.Name, @object.Id);
                return;
            }

            string fullName;
            string errorMessage;
            // A failure throws; during Generate this aborts the constructor.
            if (!_opcSync.AddObject(@object, out fullName, out errorMessage))
                throw new InvalidOperationException(String.Format("Произошла ошибка при генерации объекта плагина для объекта '{0}': {1}", 
                    @object.FullName(), errorMessage));

            // Back-links the plugin object to its source and copies the source name when it is not
            // empty.
            if (@object.OpcObject != null)
            {
                @object.OpcObject.Tag = @object;
                if (!string.IsNullOrEmpty(@object.Name))
                    @object.OpcObject.Name = @object.Name;
            }

            // Only properties that AddObject gave a plugin counterpart are tagged and hooked for
            // plugin-to-source updates.
            foreach (IPropertyBase p in @object.Properties.Where(p => p.OpcProperty != null))
            {
                p.OpcProperty.Tag = p;
                p.OpcProperty.Changed += PluginsAddressSpace_PropertyChanged;
            }
        }

        /// <summary>
        /// An object qualifies if it is already mirrored, or is a group or the project. It also
        /// qualifies if any incoming link comes from an UNKNOWN-typed object, a group, or an
        /// already mirrored object. On the forced path OpcObject was just cleared, so the first
        /// check does not apply there.
        /// </summary>
        private bool CanCreateInOpc(IObjectBase @object)
        {
            if (@object.OpcObject != null)
                return true;

            if (@object.Definition.Type == ObjectType.GROUP || @object.Is(ObjectConsts.PROJECT))
                return true;

            return @object.IncomingLinks.Any(l =>
            {
                IObjectBase inLink = l.From;
                return inLink.Definition.Type == ObjectType.UNKNOWN ||
                       inLink.Definition.Type == ObjectType.GROUP ||
                       inLink.OpcObject != null;
            });
        }
    }
}
