/*
 * Builds and maintains a plugin address space that mirrors grid objects. The constructor loads a
 * stub address space from the dictionary's plugins section and hands it to a SimpleSync, which
 * generates the plugin object for each grid object. Each mapped OPC object and property gets its
 * grid counterpart stored in Tag, and the supplied handler is subscribed to each mapped property's
 * Changed event. Dispose detaches those handlers again. ChannelEventArgs carries a channel object
 * together with an address space context.
 */
using System;
using System.Linq;
using Common.Strings;
using Grid;
using NLog;
using OPCBase;
using OPCSync;
using IDictionary = Grid.IDictionary;
using IAddressSpace = OPCBase.IAddressSpace;
using IObject = OPCBase.IObject;
using ObjectType = Grid.ObjectType;

namespace Sandbox.Multisandbox
{
    public class ChannelEventArgs : EventArgs
    {
        /// <summary>
        /// Id and Name are read from channelObj here, so a null channelObj throws immediately
        /// rather than later.
        /// </summary>
        public ChannelEventArgs(IObjectBase channelObj, PluginsAddressSpaceContext addressSpaceContext,
            bool createNewSandboxConnection)
        {
            AddressSpaceContext = addressSpaceContext;
            CreateNewSandboxConnection = createNewSandboxConnection;
            ChannelObj = channelObj;
            ChannelId = channelObj.Id;
            ChannelName = channelObj.Name;
        }

        public PluginsAddressSpaceContext AddressSpaceContext { get; }

        public IObjectBase ChannelObj { get; }

        public int ChannelId { get; }

        public string ChannelName { get; }

        public bool CreateNewSandboxConnection { get; }
    }

    public class PluginsAddressSpaceBuilder : IDisposable
    {
        private readonly SimpleSync _simpleSync;
        private readonly EventHandler<PropertyChangedArg> _pluginsPropertyHandler;

        /// <summary>
        /// The stub is loaded before SimpleSync receives it. The handler is only stored here and is
        /// attached per property in ProcessObject.
        /// </summary>
        public PluginsAddressSpaceBuilder(IDictionary dictionary,
            EventHandler<PropertyChangedArg> pluginsPropertyHandler)
        {
            PluginsAddressSpace = new PluginsAddressSpaceStub();
            PluginsAddressSpace.Load(dictionary.PluginsDictionary);
            _simpleSync = new SimpleSync(dictionary, PluginsAddressSpace);
            _pluginsPropertyHandler = pluginsPropertyHandler;
        }

        /// <summary>
        /// Only properties with a Tag are detached, and ProcessObject sets Tag in the same step as
        /// it subscribes. Clearing Tag means a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (var prop in PluginsAddressSpace.Properties.Where(p => p.Tag != null))
            {
                prop.Changed -= _pluginsPropertyHandler;
                prop.Tag = null;
            }
        }

        /// <summary>
        /// With forceCreate true, an object that already has an OpcObject is not regenerated. Its
        /// owning children are still visited, so already-created subtrees are walked but left
        /// unchanged.
        /// </summary>
        public void AddObjectWithSubobjects(IObjectBase channel)
        {
            ProcessObject(channel, true);
            ProcessObjectLinks(channel);
        }

        /// <summary>
        /// forceCreate is false, so the sync runs even if the object already has an OpcObject.
        /// </summary>
        public void AddObject(IObjectBase @object)
        {
            ProcessObject(@object, false);
        }

        /// <summary>
        /// Returns null when source has no Tag, meaning ProcessObject never mapped it. Each
        /// property's value and quality type are copied, stamped with the current local time.
        /// </summary>
        public IObject AddCopyObject(IObject destParent, IObject source)
        {
            IObject result = null;
            if (source.Tag != null)
                result = PluginsAddressSpace.AddObject(destParent, source.Definition, source.Name, source.Number,
                    source.Properties.Select(p => new ObjectPropertyArg
                    {
                        Property = p,
                        PropertyDefinition = p.Definition,
                        Quality = p.Quality.Type,
                        Timestamp = DateTime.Now,
                        Value = p.Value
                    }));
            return result;
        }

        public IAddressSpace PluginsAddressSpace { get; private set; }

        private void ProcessObjectLinks(IObjectBase originalObject)
        {
            // Only owning links marked ForOPC are followed, depth-first. Each child is processed
            // before its own children.
            foreach (var child in originalObject.Links.Where(l => l.Relation == Relation.Owning && ((ILink)l).ForOPC).Select(l => l.To))
            {
                ProcessObject(child, true);
                ProcessObjectLinks(child);
            }
        }

        private void ProcessObject(IObjectBase @object, bool forceCreate)
        {
            if (forceCreate && @object.OpcObject != null)
                return;

            // Skipped objects are logged, not treated as errors.
            if (!CanCreateInOpc(@object))
            {
                NLog.LogManager.GetCurrentClassLogger().Info(string.Format("Пропускаем создание объекта '{0}', Id = {1}",
                    @object.FullName(), @object.Id));
                return;
            }

            string fullName;
            string error;
            // A failed sync aborts with an InvalidOperationException that carries the sync's error
            // text.
            if (!_simpleSync.AddObject(@object, out fullName, out error))
                throw new InvalidOperationException(String.Format(
                    "Произошла ошибка при генерации объекта плагина для объекта '{0}': {1}", @object.FullName(), error));

            if (@object.OpcObject != null)
            {
                // Tag points back to the grid object; AddCopyObject relies on a non-null Tag.
                @object.OpcObject.Tag = @object;
                if (!string.IsNullOrEmpty(@object.Name)) @object.OpcObject.Name = @object.Name;
            }

            foreach (var property in @object.Properties.Where(p => p.OpcProperty != null))
            {
                property.OpcProperty.Tag = property;
                property.OpcProperty.Changed += _pluginsPropertyHandler;
            }
        }

        /// <summary>
        /// Example: a non-channel, non-Big object whose only incoming link comes from an object
        /// whose OpcObject is found in the address space gives true. The same object with no
        /// incoming links gives false.
        /// </summary>
        private bool CanCreateInOpc(IObjectBase @object)
        {
            if (@object.Definition.Type == ObjectType.Channel || @object.Is(ObjectConsts.Big))
                return true;
            foreach (var link in @object.IncomingLinks)
            {
                if (link.From.Definition.Type == ObjectType.Invisible ||
                    link.From.Definition.Type == ObjectType.Channel || ExistInOpcAddressSpace(link.From.OpcObject))
                    return true;
            }
            return false;
        }

        private bool ExistInOpcAddressSpace(IObject @object)
        {
            // An object with no OPC counterpart counts as absent.
            if (@object == null) return false;
            return PluginsAddressSpace.ObjectByID(@object.ID) != null;
        }
    }
}
