/*
 * Builds a stub address space of objects shared between channels and mirrors them into the plugins
 * address spaces, recording in SharedObjects, for each stub object, its copies and the space id of
 * each. The stub is filled in the constructor from qualifying links under the sharings root and
 * the communication root. Its property-change callback runs SetPropertyValue, which writes the new
 * value into every linked copy. AddSharedObject and CopySharedObjectsTo create further copies and
 * links, while the two Remove methods drop links for one object or for one whole space.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Grid;
using NLog;
using OPCBase;
using IObject = OPCBase.IObject;

namespace Sandbox.Multisandbox
{
    class SharedObjectsContext : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Stub space holding the shared objects themselves; its callback fans property values out
        /// to the copies.
        /// </summary>
        private PluginsAddressSpaceContext _sharedAddressSpaceContext;

        /// <summary>
        /// Locks SharedObjects in the link-changing and property-copying methods.
        /// </summary>
        private readonly object _guard;
        private readonly ObjectConsts _communicationRootTypeId;
        private readonly Grid.IAddressSpace _addressSpace;
        private readonly Grid.IDictionary _dictionary;
        /// <summary>
        /// Held by reference, so spaces the caller later adds to or removes from this list are seen
        /// by AddSharedObject.
        /// </summary>
        private readonly List<PluginsAddressSpaceContext> _pluginsAddressSpaces;
        private readonly Logger _logger;

        #endregion
        
        #region Public methods
        
        public SharedObjectsContext(Grid.IAddressSpace addressSpace, ObjectConsts communicationRootTypeId, List<PluginsAddressSpaceContext> pluginsAddressSpaces) 
        {
            _guard = new object();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            // Made before the stub because the stub's callback reads SharedObjects.
            SharedObjects = new Dictionary<IObject, List<SharedObjectItem>>();
            _communicationRootTypeId = communicationRootTypeId;
            _addressSpace = addressSpace;
            _dictionary = addressSpace.Dictionary;
            _sharedAddressSpaceContext = CreateAddressSpaceStubForSharedObjects();
            _pluginsAddressSpaces = pluginsAddressSpaces;
        }

        /// <summary>
        /// Drops the links without touching the copies in the plugins spaces, then disposes the
        /// stub.
        /// </summary>
        public void Dispose()
        {
            SharedObjects.Clear();
            _sharedAddressSpaceContext.Dispose();
        }

        public void AddSharedObject(IObjectBase addedObject)
        {
            // Adds to the stub, then copies under each existing copy of the parent when the parent
            // is shared, else under the root of every plugins space; e.g. a parent with copies in
            // spaces 1 and 3 gives the child two copies and two links.
            _sharedAddressSpaceContext.AddObject(addedObject);
            var opcObject = addedObject.OpcObject;
            List<SharedObjectItem> parents;
            if (SharedObjects.TryGetValue(opcObject.Parent, out parents))
            {
                foreach (var parent in parents)
                {
                    // FirstOrDefault returns null when the parent's address space has already gone
                    // from the list; such a parent is skipped.
                    var parentAddressSpace = _pluginsAddressSpaces.FirstOrDefault(pa => pa.PluginsAddressSpaceId == parent.AddressSpaceId);
                    if (parentAddressSpace == null)
                        continue;
                    var copyObjectResult = parentAddressSpace.AddCopyObject(parent.SharedObject, opcObject);
                    AddLinkToSharedObject(opcObject, copyObjectResult, parent.AddressSpaceId);   
                }
            }
            else
            {
                foreach (var pluginsAddressSpace in _pluginsAddressSpaces)
                {
                    var copyObjectResult = pluginsAddressSpace.AddCopyObject(pluginsAddressSpace.PluginsAddressSpace.Root, opcObject);
                    AddLinkToSharedObject(opcObject, copyObjectResult, pluginsAddressSpace.PluginsAddressSpaceId);
                }
            }
        }

        public void CopySharedObjectsTo(PluginsAddressSpaceContext context)
        {
            // Copies the stub root's descendants, not the root itself, under the given space's
            // root, linking each copy.
            CopyRecurcive(context, _sharedAddressSpaceContext.PluginsAddressSpace.Root, context.PluginsAddressSpace.Root);
        }

        public void RemoveAllLinksToSharedObject(IObject @object)
        {
            lock (_guard)
            {
                List<SharedObjectItem> sharedObjectsList;
                if (SharedObjects.TryGetValue(@object, out sharedObjectsList))
                {
                    // An object without links only produces an error log.
                    sharedObjectsList.Clear();
                    SharedObjects.Remove(@object);
                    _logger.Trace(string.Format("Удалены ссылки 'общий объект'={0}", @object.FullName));
                }
                else
                {
                    _logger.Error(string.Format("Ошибка при удалении ссылок на 'общий объект'={0}. Объект не найден", @object.FullName));
                }
            }
        }

        public void RemoveAddressSpaceObjects(int id)
        {
            // Two passes because keys can't be removed from a Dictionary while it is enumerated,
            // though the value lists can change in place. E.g. an object with copies in spaces 2
            // and 5 keeps one after removing 5 and loses its key after removing 2.
            lock (_guard)
            {
                var forRemove = new List<IObject>();
                foreach (var obj in SharedObjects)
                {
                    obj.Value.RemoveAll(o =>
                                        {
                                            if (o.AddressSpaceId == id)
                                            {
                                                _logger.Trace(string.Format("Удалена ссылка 'общий объект'={0} -> 'OPC-объект'={1}, AddressSpaceId={2}", obj.Key.FullName, o.SharedObject.FullName, id));
                                            }
                                            return o.AddressSpaceId == id;
                                        });
                    if (!obj.Value.Any())
                        forRemove.Add(obj.Key);
                }
                foreach (var @object in forRemove)
                {
                    SharedObjects.Remove(@object);
                }
            }
        }

        #endregion
    
        /// <summary>
        /// Maps each stub object to its copies, one SharedObjectItem per copy.
        /// </summary>
        public Dictionary<IObject, List<SharedObjectItem>> SharedObjects { get; private set; }
        
        #region Private methods
        
        /// <summary>
        /// The first link for an object creates its list; later links append, with no check for a
        /// repeat of the same space.
        /// </summary>
        private void AddLinkToSharedObject(IObject @object, IObject opcObject, int addressSpaceId)
        {
            lock (_guard)
            {
                List<SharedObjectItem> sharedObjectsList;
                if (SharedObjects.TryGetValue(@object, out sharedObjectsList))
                {
                    sharedObjectsList.Add(new SharedObjectItem(opcObject, addressSpaceId));
                }
                else
                {
                    var list = new List<SharedObjectItem>();
                    list.Add(new SharedObjectItem(opcObject, addressSpaceId));
                    SharedObjects.Add(@object, list);
                }
                _logger.Trace(string.Format("Добавлена ссылка 'общий объект'={0} -> 'OPC-объект'={1}, AddressSpaceId={2}", @object.FullName, opcObject.FullName, addressSpaceId));
            }
        }

        /// <summary>
        /// Matches the property's OPCPropertyID against each copy's property definition ids; copies
        /// without that property, and objects with no links, are skipped.
        /// </summary>
        private void SetPropertyValue(IObject obj, IPropertyBase property)
        {
            lock (_guard)
            {
                List<SharedObjectItem> sharedObjectsList;
                if (SharedObjects.TryGetValue(obj, out sharedObjectsList))
                {
                    foreach (var sharedObject in sharedObjectsList)
                    {
                        var prop = sharedObject.SharedObject.Properties.FirstOrDefault(p => p.Definition.ID == property.Definition.OPCPropertyID);
                        if (prop != null)
                            prop.Value = property.GetValueAsObject();
                    }
                }
            }
        }

        private PluginsAddressSpaceContext CreateAddressSpaceStubForSharedObjects()
        {
            _logger.Log(LogLevel.Info, "Генерация адресного пространства для общих объектов");

            var logTimer = Stopwatch.StartNew();
            logTimer.Start();

            // In the callback Owner is the stub object and Tag is cast to IPropertyBase to read
            // the new value.
            var addressSpaceContext = new PluginsAddressSpaceContext(_dictionary, (s, ea) => { SetPropertyValue(ea.Property.Owner, (IPropertyBase)ea.Property.Tag); });
            // Assigned here as well as in the constructor, so the field already points to this
            // context while objects are loaded below.
            _sharedAddressSpaceContext = addressSpaceContext;
            var sharingObjectsInfo = _addressSpace.Root(ObjectConsts.CtgSharingsObj, false);

            //у Каналов может не быть объектов на внешке, поэтому не Assert
            if (sharingObjectsInfo != null)
            {
                //обработка связей от каналов
                foreach (var sharedChannelObjectLink in sharingObjectsInfo.Links.Where(l => l.Relation == Relation.Affiliation && ((ILink)l).ForOPC && l.To.CheckTag(TagID.OpcSharedChannelObject)))
                {
                    // Only affiliation links flagged ForOPC whose target has the
                    // OpcSharedChannelObject tag count; each target enters the stub with its
                    // subobjects.
                    var sharedObject = sharedChannelObjectLink.To;
                    _sharedAddressSpaceContext.AddObjectWithSubobjects(sharedObject);
                }
            }

            var sharedDevicesLinksRoot = GetRoot();

            //рут может и не существовать, поэтому Assert исключен
            if (sharedDevicesLinksRoot != null)
            {
                //обработка связей от плагинных устройств
                foreach (var sharingDeviceLink in sharedDevicesLinksRoot.Links.Where(l => l.Relation == Relation.Affiliation && ((ILink)l).ForOPC && l.To.CheckTag(TagID.OpcSharedChannelObject)))
                {
                    // Same filter as for the sharings root, applied to links from the root found
                    // by GetRoot.
                    var sharedObject = sharingDeviceLink.To;
                    _sharedAddressSpaceContext.AddObjectWithSubobjects(sharedObject);
                }
            }

            logTimer.Stop();

            _logger.Log(LogLevel.Info, string.Format("Генерация адресного пространства для общих объектов завершено за {0} мс.", logTimer.ElapsedMilliseconds));
            
            return addressSpaceContext;
        }

        /// <summary>
        /// Depth-first: each child is copied under destParent and linked, then its children go
        /// under the new copy, keeping the tree shape.
        /// </summary>
        private void CopyRecurcive(PluginsAddressSpaceContext destAddressSpace, IObject source, IObject destParent)
        {
            foreach (var sourceChild in source.Children)
            {
                var newObject = destAddressSpace.AddCopyObject(destParent, sourceChild);
                AddLinkToSharedObject(sourceChild, newObject, destAddressSpace.PluginsAddressSpaceId);
                CopyRecurcive(destAddressSpace, sourceChild, newObject);
            }
        }

        /// <summary>
        /// Prefers a root whose definition id is the communication root type, else the target of
        /// the first such link from any root, or null if none.
        /// </summary>
        private IObjectBase GetRoot()
        {
            var found = _addressSpace.Roots.FirstOrDefault(o => o.Definition.ID == (int) _communicationRootTypeId);
            if (found == null)
            {
                foreach (var root in _addressSpace.Roots)
                {
                    var rootLink = root.Links.FirstOrDefault(l => l.To.Definition.ID == (int)_communicationRootTypeId);
                    if (rootLink != null)
                    {
                        found = rootLink.To;
                        break;
                    }
                }
            }

            return found;
        }

        #endregion
    }
}
