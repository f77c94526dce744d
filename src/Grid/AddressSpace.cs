using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// The address space: the objects made from one dictionary, their links in both directions,
    /// and the events of both generations. With a logic set (SetLogic), every insert is numbered
    /// and named by it, and the logic reacts to the events. Changes go to the storage through the
    /// storage strategy. Callers lock it through ISynchronizable.
    /// </summary>
    /// <remarks>
    /// Links get a Source: Проводник for the application's calls (IAddressSpace); the logic's own
    /// calls (IAddressSpaceCommon) get the Source of the link it is reacting to, else Base.
    /// TalriVex reacts to Проводник and Load links only, so the temporary link it makes to a new
    /// physical device does not make a second agent, while the agent it pairs with the device
    /// gets the device's folder and children.
    /// </remarks>
    public class AddressSpace : IAddressSpace, IAddressSpaceInternals, IAddressSpaceCommon, IAddressSpaceEventsOld, IAddressSpace2, ISynchronizable
    {
        private readonly SlimSync _sync = new SlimSync();
        private readonly IObjectFactory _objectFactory;
        private readonly IPropertyFactory _propertyFactory;
        private readonly IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> _storageStrategy;
        private readonly Dictionary<int, Object> _objects = new Dictionary<int, Object>();
        private readonly List<Object> _roots = new List<Object>();
        private readonly HashSet<Object> _removing = new HashSet<Object>();
        private ITalriVex _logic;
        private Source _reactingTo = Source.Base;

        public AddressSpace(IDictionary dictionary, IObjectFactory objectFactory, IPropertyFactory propertyFactory,
            IAddressSpaceStorage storage, IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> storageStrategy)
        {
            Dictionary = dictionary;
            _objectFactory = objectFactory;
            _propertyFactory = propertyFactory;
            Storage = storage;
            _storageStrategy = storageStrategy;
            Load();
        }

        /// <summary>
        /// Makes the stored objects, reached from the stored roots through the links still
        /// installed, with their stored property values. Nothing goes back to the storage, and no
        /// event but LoadingBegin and LoadingCompleted is raised.
        /// </summary>
        private void Load()
        {
            EventArgs.Empty.Raise(this, ref LoadingBegin);
            var loaded = new Dictionary<int, Object>();
            List<int> level = LoadObjects(Storage.RootObjects(), loaded);
            foreach (int id in level)
                _roots.Add(loaded[id]);
            while (level.Count > 0)
            {
                List<LinkObjectFullInfo> links = Storage.GetLinks(level, null).Where(l => l.TimeUninstall == null).ToList();
                List<int> next = links.Select(l => l.ObjectId).Distinct().Where(id => !loaded.ContainsKey(id)).ToList();
                level = next.Count > 0 ? LoadObjects(Storage.GetObjects(next), loaded) : new List<int>();
                foreach (LinkObjectFullInfo info in links.Where(l => loaded.ContainsKey(l.FromId) && loaded.ContainsKey(l.ObjectId)))
                {
                    Object from = loaded[info.FromId], to = loaded[info.ObjectId];
                    Link link = Link.Attach(from, to, info.Relation, ForOpc(from.Definition, to.Definition));
                    link.Id = info.LinkId;
                    if (info.Relation == Relation.Contains)
                        to.SetInsertLink(link);
                }
            }
            foreach (Object obj in loaded.Values)
            {
                obj.SetAddressSpaceInternals(this);
                _objects[obj.Id] = obj;
            }
            EventArgs.Empty.Raise(this, ref LoadingCompleted);
        }

        private List<int> LoadObjects(IEnumerable<ObjectInfo> infos, Dictionary<int, Object> loaded)
        {
            var ids = new List<int>();
            foreach (ObjectInfo info in infos.Where(i => !i.IsDeleted))
            {
                IObjectDefinition definition = Dictionary.GetObjectByID(info.DefinitionId);
                if (definition == null)
                    continue;
                Object obj = Make(definition, Source.Load);
                obj.Id = info.Id;
                obj.Name = info.Name;
                obj.SetInsertLink(null);
                loaded[info.Id] = obj;
                ids.Add(info.Id);
            }
            foreach (ObjectProperty stored in ids.Count > 0 ? Storage.GetProperties(ids) : new List<ObjectProperty>())
                loaded[stored.OwnerId].Properties.FirstOrDefault(p => p.Definition.ID == stored.DefinitionId)?.Set(stored.Value, stored.Timestamp, stored.Quality);
            return ids;
        }

        public IDictionary Dictionary { get; }
        public IAddressSpaceStorage Storage { get; }

        /// <summary>
        /// Hands the space to the rule engine (which subscribes to its events); from now on each
        /// insert is numbered and named by it.
        /// </summary>
        public void SetLogic(ITalriVex logic, ITLCommonPolicy policy)
        {
            _logic = logic;
            logic.Init(this, policy);
        }

        #region events
        public event EventHandler<ObjectBaseCreatedEventArg> ObjectCreated;
        public event EventHandler<ObjectBaseRemovedEventArg> ObjectRemoved;
        public event EventHandler<LinkBaseCreatedEventArg> LinkCreated;
        public event EventHandler<LinkBaseRemovedEventArg> LinkRemoved;
        public event EventHandler<PropertyBaseChangedEventArg> PropertyChanged;

        private EventHandler<ObjectArg> _objectRemovedOld;
        private EventHandler<LinkCreatedArg> _linkCreatedOld;
        public event EventHandler<ObjectArg> BeforeObjectDelete;
        public event EventHandler<PropertyCreatedArg> PropertyCreated;
        public event EventHandler<PropertyCreatedArg> PropertyRemoved;
        public event EventHandler ChangesBegin;
        public event EventHandler ChangesCompleted;
        public event EventHandler LoadingBegin;
        public event EventHandler LoadingCompleted;

        event EventHandler<ObjectArg> IAddressSpaceEventsOld.ObjectRemoved
        {
            add { _objectRemovedOld += value; }
            remove { _objectRemovedOld -= value; }
        }

        event EventHandler<LinkCreatedArg> IAddressSpaceEventsOld.LinkCreated
        {
            add { _linkCreatedOld += value; }
            remove { _linkCreatedOld -= value; }
        }
        #endregion

        #region reading
        public IEnumerable<IObjectBase> Roots
        {
            get { return _roots.ToArray(); }
        }

        IObject IAddressSpace2.Root
        {
            get { return _roots.FirstOrDefault(); }
        }

        public IEnumerable<IObjectBase> LoadedObjects
        {
            get { return _objects.Values.ToArray(); }
        }

        public IObjectBase ObjectById(int id)
        {
            Object obj;
            return _objects.TryGetValue(id, out obj) ? obj : null;
        }

        IObject IAddressSpace2.ObjectById(int id)
        {
            return ObjectById(id) as IObject;
        }

        public IObjectBase Root(ObjectConsts typeId, bool create = false)
        {
            IObjectBase root = _roots.FirstOrDefault(r => r.Definition.ID == (int)typeId);
            return root ?? (create ? AddObject(null, (int)typeId) : null);
        }
        #endregion

        #region objects
        public IObjectBase AddObject(IObjectBase parent, IObjectDefinition definition)
        {
            return Insert((Object)parent, definition, 0, TLTypeInsert.OnlyCreate, Source.Проводник);
        }

        public IObjectBase AddObject(IObjectBase parent, int definitionId)
        {
            return AddObject(parent, Dictionary.GetObjectByID(definitionId));
        }

        public IObject AddObject(IObject parent, IObjectDefinition definition, int number, bool fromLogic = true, TLTypeInsert typeInsert = TLTypeInsert.PushBack)
        {
            return Insert((Object)parent, definition, number, typeInsert, Source.Base);
        }

        /// <summary>
        /// An object of source's type under parent, with source's values of the properties that may
        /// be set and copied (its own number stays).
        /// </summary>
        public IObjectBase AddObjectClone(IObjectBase parent, IObjectBase source)
        {
            IObjectBase clone = AddObject(parent, source.Definition);
            if (clone == null)
                return null;
            foreach (IPropertyBase property in source.Properties.Where(p => p.Definition.AllowSetAndCopyPropertyValue()))
                clone[property.Definition.Type]?.Set(property.Value, property.Timestamp, property.Quality);
            return clone;
        }

        /// <summary>
        /// Numbers and names the object (through the logic, if set), makes it with its default
        /// properties (the number goes to its Number property), links it under parent, reports
        /// it, then makes the children its type requires. Null when the logic forbids it.
        /// </summary>
        private Object Insert(Object parent, IObjectDefinition definition, int number, TLTypeInsert typeInsert, Source source)
        {
            string name = definition.Name;
            if (_logic != null)
            {
                string error;
                Relation relation;
                number = _logic.InsertNewNode(parent, ref definition, number, typeInsert, out name, out error, out relation);
                if (number < -1)
                    return null;
            }
            else if (number <= 0)
            {
                number = parent == null ? 1 : ((IObject)parent).Children.Count(c => c.Definition.ID == definition.ID) + 1;
            }

            Object obj = Make(definition, source);
            obj.Name = name;
            obj[PropertyType.Number]?.Set(number, DateTime.Now, Quality.Good);
            obj.SetAddressSpaceInternals(this);

            Link link = null;
            if (parent == null)
                _roots.Add(obj);
            else
                link = Link.Attach(parent, obj, Relation.Contains, ForOpc(parent.Definition, definition));
            obj.SetInsertLink(link);
            _storageStrategy.ObjectAdded(obj);
            _objects[obj.Id] = obj;
            new ObjectBaseCreatedEventArg(obj).Raise(this, ref ObjectCreated);
            foreach (IPropertyBase property in obj.Properties)
                OnPropertyAdded(obj, property);
            if (link != null)
                RaiseLinkCreated(link, source);

            foreach (IObjectRelation required in definition.Relations.Where(r => r.RequiredCount > 0))
                for (int i = 1; i <= required.RequiredCount; i++)
                    Insert(obj, required.Object, i, TLTypeInsert.PushBack, source);
            return obj;
        }

        /// <summary>An object of the type, made by the object factory, with its type's properties.</summary>
        private Object Make(IObjectDefinition definition, Source source)
        {
            var obj = (Object)_objectFactory.CreateInstance(this, definition, source);
            foreach (IPropertyDefinition propertyDefinition in definition.Properties)
                obj.AddProperty(_propertyFactory.CreateInstance(propertyDefinition, source));
            return obj;
        }

        /// <summary>Whether a link from an object of one type to one of the other goes to OPC, as their rule says.</summary>
        private bool ForOpc(IObjectDefinition from, IObjectDefinition to)
        {
            return Dictionary.RelationBetweenObjects(from, to)?.ForOPC ?? true;
        }

        public void RemoveObject(IObjectBase obj)
        {
            Remove((Object)obj);
        }

        void IAddressSpaceCommon.RemoveObject(IObject obj)
        {
            Remove((Object)obj);
        }

        /// <summary>
        /// BeforeObjectDelete, then the objects inserted under it, then ObjectRemoved while the
        /// object still has its links (TalriVex finds a device's agents through them), then its
        /// links and properties. An object already being removed is left to that removal.
        /// </summary>
        private void Remove(Object obj)
        {
            if (obj == null || ObjectById(obj.Id) != obj || !_removing.Add(obj))
                return;
            try
            {
                new ObjectArg(obj).Raise(this, ref BeforeObjectDelete);
                obj.RaiseBeforeDelete();
                foreach (Object child in ((IObject)obj).Children.Cast<Object>().Where(c => c.ParentObject == obj).ToArray())
                    Remove(child);

                _objects.Remove(obj.Id);
                _roots.Remove(obj);
                _storageStrategy.ObjectRemoved(obj);
                new ObjectBaseRemovedEventArg(obj).Raise(this, ref ObjectRemoved);
                new ObjectArg(obj).Raise(this, ref _objectRemovedOld);

                foreach (ILink link in ((IObject)obj).Links.Concat(((IObject)obj).IncomingLinks).ToArray())
                    RemoveLink(link);
                foreach (IProperty property in ((IObject)obj).Properties)
                    new PropertyCreatedArg(property, obj.Source).Raise(this, ref PropertyRemoved);
            }
            finally
            {
                _removing.Remove(obj);
            }
        }

        internal void OnIdChanged(Object obj, int oldId)
        {
            if (ObjectById(oldId) == obj && _objects.Remove(oldId))
                _objects[obj.Id] = obj;
        }
        #endregion

        #region links
        public void AddLink(IObjectBase from, IObjectBase to, Relation relation)
        {
            MakeLink((Object)from, (Object)to, relation, true, Source.Проводник);
        }

        public void AddLink(IObject from, IObject to, Relation relation, bool forOpc = true)
        {
            MakeLink((Object)from, (Object)to, relation, forOpc, _reactingTo);
        }

        internal Link MakeLink(Object from, Object to, Relation relation, bool forOpc, Source source)
        {
            Link link = Link.Attach(from, to, relation, forOpc);
            _storageStrategy.LinkAdded(link);
            RaiseLinkCreated(link, source);
            return link;
        }

        private void RaiseLinkCreated(Link link, Source source)
        {
            new LinkBaseCreatedEventArg(link).Raise(this, ref LinkCreated);
            Source outer = _reactingTo;
            _reactingTo = source;
            try
            {
                new LinkCreatedArg(link, source).Raise(this, ref _linkCreatedOld);
            }
            finally
            {
                _reactingTo = outer;
            }
        }

        /// <summary>Takes the link off both ends; a link already removed is left alone.</summary>
        public void RemoveLink(ILink link)
        {
            var removed = (Link)link;
            if (removed.IsDeleted())
                return;
            removed.Detach();
            _storageStrategy.LinkRemoved(removed);
            new LinkBaseRemovedEventArg(removed).Raise(this, ref LinkRemoved);
        }
        #endregion

        #region properties
        /// <summary>A property of the definition that belongs to no object yet.</summary>
        public IProperty NewProperty(IPropertyDefinition definition, object value, object tag = null)
        {
            IPropertyBase property = _propertyFactory.CreateInstance(definition, Source.Base);
            (property as Property)?.SetOnlyValue(value);
            return property as IProperty;
        }

        internal void OnPropertyAdded(Object owner, IPropertyBase property)
        {
            var old = property as IProperty;
            if (old != null)
                new PropertyCreatedArg(old, owner.Source).Raise(this, ref PropertyCreated);
        }

        /// <summary>
        /// Reports a change with the sender that set the value, so that a subscriber that sets
        /// values itself knows its own changes.
        /// </summary>
        internal void OnPropertyChanged(object sender, PropertyBaseChangedEventArg e)
        {
            _storageStrategy.PropertyChanged(e.Property);
            e.Raise(sender, ref PropertyChanged);
        }
        #endregion

        #region batches
        /// <summary>Each Begin raises ChangesBegin and each End ChangesCompleted; the logic counts them.</summary>
        public void BeginInsertObjects()
        {
            EventArgs.Empty.Raise(this, ref ChangesBegin);
        }

        public void EndInsertObjects()
        {
            EventArgs.Empty.Raise(this, ref ChangesCompleted);
        }
        #endregion

        #region ISynchronizable
        public void BeginRead() { _sync.BeginRead(); }
        public void EndRead() { _sync.EndRead(); }
        public void BeginUpgradeableRead() { _sync.BeginUpgradeableRead(); }
        public void EndUpgradeableRead() { _sync.EndUpgradeableRead(); }
        public void BeginWrite() { _sync.BeginWrite(); }
        public void EndWrite() { _sync.EndWrite(); }
        #endregion
    }
}
