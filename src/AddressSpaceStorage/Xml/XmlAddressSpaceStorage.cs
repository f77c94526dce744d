/*
 * Keeps an address space in memory lists and mirrors them to one XML file. The constructor calls
 * Open, which empties the lists and reloads them when the file exists. Each changing method takes
 * the _sync lock, edits the lists and then calls Save, which rewrites the whole file from them.
 * One counter, _lastId, numbers objects, links and properties alike and is saved on the root
 * element, so ids keep rising after a reload. Readers build lists under the lock, so a caller gets
 * a snapshot, not the live records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Grid;

namespace AddressSpaceStorage.Xml
{
    /// <summary>
    /// Creates the storage that keeps an address space in an XML file.
    /// </summary>
    public static class StorageFactory
    {
        public static IAddressSpaceStorage GetStorageInstance(string xmlPath)
        {
            // Each call makes a new instance that reads the file at once; two instances over one
            // path share no lists or lock, and each Save writes only its own lists.
            return new XmlAddressSpaceStorage(xmlPath);
        }
    }

    /// <summary>
    /// An address-space storage kept in one XML file: objects, links with their install periods,
    /// and properties with their earlier values. The file is read when the storage is made and
    /// on Open, and written after every change, so a saved space loads again. Ids are given here,
    /// from 1 up. As in the database storage, a removed object stays, marked deleted, with its
    /// links closed, and its children without another open incoming link go with it.
    /// </summary>
    public class XmlAddressSpaceStorage : IAddressSpaceStorage
    {
        /// <summary>
        /// Kept as given; Save turns it into a full path only to find the directory to create.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Guards every field below; Save takes it again while its callers hold it, which works
        /// because C# lock is reentrant on the same thread.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<StoredObject> _objects = new List<StoredObject>();
        private readonly List<StoredLink> _links = new List<StoredLink>();
        private readonly List<StoredProperty> _properties = new List<StoredProperty>();
        /// <summary>
        /// The last id handed out by any kind of record: after a new object (1), its link (2) and
        /// one property (3), the next object gets 4.
        /// </summary>
        private int _lastId;

        public XmlAddressSpaceStorage(string path)
        {
            _path = path;
            // A missing file gives an empty space and is not created here; it first appears on the
            // next Save.
            Open();
        }

        /// <summary>
        /// Only stored; no method of this class reads it.
        /// </summary>
        public string CreateAddressSpaceScript { get; set; }

        public void Open()
        {
            lock (_sync)
            {
                _objects.Clear();
                _links.Clear();
                _properties.Clear();
                _lastId = 0;
                // The lists are already cleared, so reopening after the file was deleted empties
                // the space in memory too.
                if (!File.Exists(_path))
                    return;
                XElement root;
                // Read as a file: XDocument.Load(string) takes the path as a URI, and a backslash in it
                // as a separator.
                using (var stream = File.OpenRead(_path))
                    root = XDocument.Load(stream).Root;
                // The explicit XAttribute conversions throw when a required attribute is absent;
                // the nullable casts for deleted and uninstalled turn an absent attribute into
                // null.
                _lastId = (int)root.Attribute("lastId");
                _objects.AddRange(root.Elements("Object").Select(e => new StoredObject
                {
                    Id = (int)e.Attribute("id"),
                    DefinitionId = (int)e.Attribute("definition"),
                    Name = (string)e.Attribute("name"),
                    IsRoot = (bool)e.Attribute("root"),
                    TimeDeleted = (DateTime?)e.Attribute("deleted")
                }));
                // Relation is parsed by name, matching the enum text that Save writes into the
                // attribute.
                _links.AddRange(root.Elements("Link").Select(e => new StoredLink
                {
                    Id = (int)e.Attribute("id"),
                    FromId = (int)e.Attribute("from"),
                    ToId = (int)e.Attribute("to"),
                    Relation = (Relation)Enum.Parse(typeof(Relation), (string)e.Attribute("relation")),
                    Coef = (double)e.Attribute("coef"),
                    TimeInstall = (DateTime)e.Attribute("installed"),
                    TimeUninstall = (DateTime?)e.Attribute("uninstalled")
                }));
                // Current comes from the Property element's own attributes and History from its
                // Value children, oldest first, in the order Save wrote them.
                _properties.AddRange(root.Elements("Property").Select(e => new StoredProperty
                {
                    Id = (int)e.Attribute("id"),
                    OwnerId = (int)e.Attribute("owner"),
                    DefinitionId = (int)e.Attribute("definition"),
                    Current = ReadValue(e),
                    History = e.Elements("Value").Select(ReadValue).ToList()
                }));
            }
        }

        public void Close()
        {
            // Writes the lists without clearing them; the instance still works afterwards.
            Save();
        }

        public void CreateAddressSpace(bool fast = false)
        {
            // fast is ignored; creating a space means emptying this one and writing the empty
            // file.
            Clear();
        }

        public void Clear()
        {
            lock (_sync)
            {
                _objects.Clear();
                _links.Clear();
                _properties.Clear();
                _lastId = 0;
                // The file then holds lastId 0, so ids restart at 1 even after a reload.
                Save();
            }
        }

        public IEnumerable<ObjectInfo> RootObjects()
        {
            lock (_sync)
                return _objects.Where(o => o.IsRoot && o.TimeDeleted == null).Select(o => o.Info()).ToList();
        }

        public IEnumerable<ObjectInfo> GetObjects(IEnumerable<int> ids)
        {
            // Deleted objects are included, marked through Info; ids is enumerated once per stored
            // object, so a lazy sequence runs again each time.
            lock (_sync)
                return _objects.Where(o => ids.Contains(o.Id)).Select(o => o.Info()).ToList();
        }

        /// <summary>Live objects of the types; one whose incoming links are all closed is left out.</summary>
        public IEnumerable<ObjectInfo> GetObjectsByTypes(IEnumerable<int> ids)
        {
            // A root has no incoming link at all and passes the second filter; for example an
            // object linked from 3 (closed) and from 4 (open) stays in.
            lock (_sync)
                return _objects.Where(o => o.TimeDeleted == null && ids.Contains(o.DefinitionId))
                    .Where(o => !_links.Any(l => l.ToId == o.Id) || _links.Any(l => l.ToId == o.Id && l.TimeUninstall == null))
                    .Select(o => o.Info()).ToList();
        }

        public IEnumerable<LinkObjectInfo> GetLinks(int fromObjectId)
        {
            // With relations null, links of every relation are taken.
            return GetLinks(new[] { fromObjectId }, null).Cast<LinkObjectInfo>().ToList();
        }

        public IEnumerable<LinkObjectInfo> GetLinksTo(int toObjectId)
        {
            return GetLinksTo(new[] { toObjectId }, null).Cast<LinkObjectInfo>().ToList();
        }

        /// <summary>Every install period of the links from the objects; ObjectId is the link's end.</summary>
        public IEnumerable<LinkObjectFullInfo> GetLinks(IEnumerable<int> fromObjectIds, IEnumerable<Relation> relations)
        {
            // Info gets the link's start as FromId and its end as ObjectId.
            lock (_sync)
                return _links.Where(l => fromObjectIds.Contains(l.FromId) && (relations == null || relations.Contains(l.Relation)))
                    .Select(l => l.Info(l.FromId, l.ToId)).ToList();
        }

        /// <summary>
        /// Every install period of the links to the objects. As in the database storage, FromId is
        /// the object asked about and ObjectId the link's start.
        /// </summary>
        public IEnumerable<LinkObjectFullInfo> GetLinksTo(IEnumerable<int> toObjectIds, IEnumerable<Relation> relations)
        {
            // The arguments are swapped here, so the result reads from the asked object's side.
            lock (_sync)
                return _links.Where(l => toObjectIds.Contains(l.ToId) && (relations == null || relations.Contains(l.Relation)))
                    .Select(l => l.Info(l.ToId, l.FromId)).ToList();
        }

        public void AddObjects(IEnumerable<AddObjectArgs> objects)
        {
            lock (_sync)
            {
                foreach (var args in objects)
                {
                    // The id is written back into args so the caller learns it; the link and the
                    // properties below use it as well.
                    args.OutId = ++_lastId;
                    _objects.Add(new StoredObject { Id = args.OutId, DefinitionId = args.DefinitionId, Name = args.Name, IsRoot = args.IsRootObject });
                    if (!args.IsRootObject)
                    {
                        // Without LinkArgs a non-root object gets a Contains link from ParentId,
                        // installed at local now; ParentId is not looked up.
                        var link = args.LinkArgs ?? new LinkObjectArgs { Relation = Relation.Contains, TimeInstall = DateTime.Now };
                        args.OutLinkId = AddLink(args.ParentId, args.OutId, link.Relation, link.Coef, link.TimeInstall);
                    }
                    // A null Properties list adds none.
                    foreach (var property in args.Properties ?? new PropertyArgs[0])
                        AddProperty(args.OutId, property);
                }
                // One Save for the whole batch; if an item throws, the earlier ones stay in memory
                // and reach the file with the next change.
                Save();
            }
        }

        public void AddProperties(IEnumerable<AddPropertyArgs> properties)
        {
            lock (_sync)
            {
                foreach (var property in properties)
                    AddProperty(property.ParentId, property);
                Save();
            }
        }

        public void LinkObjects(IEnumerable<LinkObjectAddArgs> links)
        {
            lock (_sync)
            {
                foreach (var args in links)
                    args.OutId = AddLink(args.FromId, args.ToId, args.Relation, args.Coef, args.TimeInstall);
                Save();
            }
        }

        public void UninstallLinks(IEnumerable<LinkObjectRemoveArgs> links)
        {
            lock (_sync)
            {
                // Only a link that is still open gets the time; one already closed keeps its first
                // uninstall time, and an unknown id changes nothing.
                foreach (var args in links)
                    foreach (var link in _links.Where(l => l.Id == args.LinkId && l.TimeUninstall == null))
                        link.TimeUninstall = args.TimeUninstall;
                Save();
            }
        }

        public void RemoveLinksForever(IEnumerable<int> linksIds)
        {
            lock (_sync)
            {
                // The records are dropped with their install periods; unknown ids are ignored.
                _links.RemoveAll(l => linksIds.Contains(l.Id));
                Save();
            }
        }

        public void RemoveObjectsForever(IEnumerable<int> ids)
        {
            lock (_sync)
            {
                // Taken once so the three removals below see the same ids even when the sequence
                // is lazy; children are not removed with their parents.
                var removed = ids.ToList();
                _objects.RemoveAll(o => removed.Contains(o.Id));
                _links.RemoveAll(l => removed.Contains(l.FromId) || removed.Contains(l.ToId));
                _properties.RemoveAll(p => removed.Contains(p.OwnerId));
                Save();
            }
        }

        public void RemoveObjects(IEnumerable<RemoveObjectArgs> args)
        {
            lock (_sync)
            {
                foreach (var removeArgs in args)
                    RemoveObject(removeArgs.Id, removeArgs.TimeUninstall);
                Save();
            }
        }

        public void UpdateObjects(IEnumerable<UpdateObjectArgs> objects)
        {
            lock (_sync)
            {
                foreach (var args in objects)
                    foreach (var o in _objects.Where(o => o.Id == args.Id))
                        o.Name = args.NewName;
                Save();
            }
        }

        /// <summary>The value replaces the current one, which goes to the history; an absent property is added.</summary>
        public void UpdateProperties(IEnumerable<UpdatePropertyArgs> properties)
        {
            lock (_sync)
            {
                foreach (var args in properties)
                {
                    var value = new StoredValue { Value = args.Value, Timestamp = args.Timestamp, Quality = args.Quality };
                    var property = _properties.FirstOrDefault(p => p.OwnerId == args.ObjectId && p.DefinitionId == args.PropertyTypeId);
                    if (property == null)
                    {
                        // The new property takes an id from the shared counter, but nothing hands
                        // that id back to the caller.
                        _properties.Add(new StoredProperty { Id = ++_lastId, OwnerId = args.ObjectId, DefinitionId = args.PropertyTypeId, Current = value });
                        continue;
                    }
                    // History only grows; each update appends the value it replaces, so the list
                    // stays oldest first.
                    property.History.Add(property.Current);
                    property.Current = value;
                }
                Save();
            }
        }

        public void RemoveProperties(IEnumerable<int> ids)
        {
            lock (_sync)
            {
                // The property goes with its whole history.
                _properties.RemoveAll(p => ids.Contains(p.Id));
                Save();
            }
        }

        public IEnumerable<PropertyHistory> GetObjectPropertiesHistory(int objectId)
        {
            // Only earlier values are returned, not the current one, grouped by property and
            // oldest first within each.
            lock (_sync)
                return _properties.Where(p => p.OwnerId == objectId)
                    .SelectMany(p => p.History.Select(h => new PropertyHistory { Id = p.Id, Value = h.Value, Timestamp = h.Timestamp, Quality = h.Quality }))
                    .ToList();
        }

        public IEnumerable<PropertyBase> GetProperties(int objectId)
        {
            return GetProperties(new[] { objectId }).Cast<PropertyBase>().ToList();
        }

        public IEnumerable<ObjectProperty> GetProperties(IEnumerable<int> objectsIds)
        {
            lock (_sync)
                return _properties.Where(p => objectsIds.Contains(p.OwnerId)).Select(p => p.Info()).ToList();
        }

        /// <summary>The current values of the properties (the database storage reads no history here either).</summary>
        public IEnumerable<PropertyBase> GetPropertiesValues(IEnumerable<int> propsIds, bool getHistory)
        {
            // getHistory is ignored.
            lock (_sync)
                return _properties.Where(p => propsIds.Contains(p.Id)).Select(p => p.Info()).Cast<PropertyBase>().ToList();
        }

        private int AddLink(int fromId, int toId, Relation relation, double coef, DateTime timeInstall)
        {
            // TimeUninstall stays null, which every query here treats as an open link.
            var link = new StoredLink { Id = ++_lastId, FromId = fromId, ToId = toId, Relation = relation, Coef = coef, TimeInstall = timeInstall };
            _links.Add(link);
            return link.Id;
        }

        private void AddProperty(int ownerId, PropertyArgs args)
        {
            // Written back so AddObjects and AddProperties callers learn the id.
            args.OutId = ++_lastId;
            _properties.Add(new StoredProperty
            {
                Id = args.OutId,
                OwnerId = ownerId,
                DefinitionId = args.PropertyDefinitionId,
                Current = new StoredValue { Value = args.Value, Timestamp = args.Timestamp, Quality = args.Quality }
            });
        }

        private void RemoveObject(int id, DateTime time)
        {
            // Both directions are collected before any is closed, since the child test below looks
            // at open links.
            var open = _links.Where(l => l.TimeUninstall == null && (l.FromId == id || l.ToId == id)).ToList();
            // Children are the ends of this object's open outgoing links, each taken once.
            var children = open.Where(l => l.FromId == id).Select(l => l.ToId).Distinct().ToList();
            foreach (var link in open)
                link.TimeUninstall = time;
            // An object already deleted keeps its first deletion time.
            foreach (var o in _objects.Where(o => o.Id == id && o.TimeDeleted == null))
                o.TimeDeleted = time;
            // A child goes only if it is live and no open incoming link remains: with A to B and C
            // to B, removing A leaves B in place. Deleted objects are skipped, so a cycle of links
            // ends the recursion.
            foreach (var child in children)
                if (_objects.Any(o => o.Id == child && o.TimeDeleted == null) && !_links.Any(l => l.ToId == child && l.TimeUninstall == null))
                    RemoveObject(child, time);
        }

        private void Save()
        {
            lock (_sync)
            {
                // CreateDirectory does nothing when the directory exists.
                var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
                Directory.CreateDirectory(directory);
                // The whole document is rebuilt each time; a null child of an XElement is skipped,
                // so a live object or open link simply has no deleted or uninstalled attribute.
                new XDocument(new XElement("AddressSpace", new XAttribute("lastId", _lastId),
                    _objects.Select(o => new XElement("Object", new XAttribute("id", o.Id), new XAttribute("definition", o.DefinitionId),
                        new XAttribute("name", o.Name ?? string.Empty), new XAttribute("root", o.IsRoot),
                        o.TimeDeleted == null ? null : new XAttribute("deleted", o.TimeDeleted.Value))),
                    _links.Select(l => new XElement("Link", new XAttribute("id", l.Id), new XAttribute("from", l.FromId), new XAttribute("to", l.ToId),
                        new XAttribute("relation", l.Relation), new XAttribute("coef", l.Coef), new XAttribute("installed", l.TimeInstall),
                        l.TimeUninstall == null ? null : new XAttribute("uninstalled", l.TimeUninstall.Value))),
                    _properties.Select(p => WriteValue(new XElement("Property", new XAttribute("id", p.Id), new XAttribute("owner", p.OwnerId),
                        new XAttribute("definition", p.DefinitionId), p.History.Select(h => WriteValue(new XElement("Value"), h))), p.Current))))
                    .Save(_path);
            }
        }

        /// <summary>A value is kept with its .NET type: a byte array in base64, others as invariant text.</summary>
        private static XElement WriteValue(XElement element, StoredValue value)
        {
            // Quality is stored as its int; timestamp and quality are written even when the value
            // is null.
            element.Add(new XAttribute("timestamp", value.Timestamp), new XAttribute("quality", (int)value.Quality));
            // With no type attribute ReadValue gives back a null value.
            if (value.Value == null)
                return element;
            var bytes = value.Value as byte[];
            element.Add(new XAttribute("type", value.Value.GetType().FullName),
                new XAttribute("value", bytes != null ? Convert.ToBase64String(bytes) : ToText(value.Value)));
            return element;
        }

        private static StoredValue ReadValue(XElement element)
        {
            var typeName = (string)element.Attribute("type");
            var text = (string)element.Attribute("value");
            object value = null;
            if (typeName != null)
            {
                // throwOnError makes an unresolvable type name fail the whole Open rather than
                // lose the value.
                var type = Type.GetType(typeName, true);
                // The branch mirrors WriteValue: byte[] from base64, DateTime through the
                // XAttribute conversion of the round-trip text, enums by name, Guid parsed, and
                // any other type through ChangeType; a double 1.5 saved as "1.5" reads back as
                // 1.5.
                value = type == typeof(byte[]) ? Convert.FromBase64String(text)
                    : type == typeof(DateTime) ? (object)(DateTime)element.Attribute("value")
                    : type.IsEnum ? Enum.Parse(type, text)
                    : type == typeof(Guid) ? (object)Guid.Parse(text)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return new StoredValue { Value = value, Timestamp = (DateTime)element.Attribute("timestamp"), Quality = (Quality)(int)element.Attribute("quality") };
        }

        private static string ToText(object value)
        {
            // Round-trip form keeps the Kind, so a UTC time ends in Z and comes back as UTC, not
            // converted to local.
            return value is DateTime
                ? System.Xml.XmlConvert.ToString((DateTime)value, System.Xml.XmlDateTimeSerializationMode.RoundtripKind)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// TimeDeleted null means the object is live.
        /// </summary>
        private class StoredObject
        {
            public int Id;
            public int DefinitionId;
            public string Name;
            public bool IsRoot;
            public DateTime? TimeDeleted;

            public ObjectInfo Info()
            {
                return new ObjectInfo { Id = Id, DefinitionId = DefinitionId, Name = Name, IsDeleted = TimeDeleted != null, TimeDeleted = TimeDeleted };
            }
        }

        private class StoredLink
        {
            public int Id;
            public int FromId;
            public int ToId;
            public Relation Relation;
            public double Coef;
            public DateTime TimeInstall;
            public DateTime? TimeUninstall;

            /// <summary>
            /// The caller picks which end is FromId and which ObjectId, which lets GetLinks and
            /// GetLinksTo share this.
            /// </summary>
            public LinkObjectFullInfo Info(int fromId, int objectId)
            {
                return new LinkObjectFullInfo
                {
                    LinkId = Id, FromId = fromId, ObjectId = objectId, Relation = Relation, Coef = Coef,
                    TimeInstall = TimeInstall, TimeUninstall = TimeUninstall
                };
            }
        }

        private class StoredValue
        {
            public object Value;
            public DateTime Timestamp;
            public Quality Quality;
        }

        /// <summary>
        /// Current is set by every path that makes one, and Info reads it without a null check.
        /// </summary>
        private class StoredProperty
        {
            public int Id;
            public int OwnerId;
            public int DefinitionId;
            public StoredValue Current;
            public List<StoredValue> History = new List<StoredValue>();

            public ObjectProperty Info()
            {
                return new ObjectProperty
                {
                    Id = Id, OwnerId = OwnerId, DefinitionId = DefinitionId, Value = Current.Value,
                    Timestamp = Current.Timestamp, Quality = Current.Quality
                };
            }
        }
    }
}
