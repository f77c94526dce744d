/*
 * Keeps an object's properties and its outgoing and incoming links in lists, and serves both the
 * IObjectBase and IObject views from those lists as array snapshots. Until
 * SetAddressSpaceInternals hands it an AddressSpace, links are attached and detached directly.
 * Once it has one, new properties, property changes, id changes, new links and removed links are
 * routed through that space. Name, Description and Id raise their events only when the value
 * really changes. ParentObject works out the parent from the recorded insert link, falling back to
 * the incoming links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// An object of an address space, seen by both generations (IObjectBase and IObject): its
    /// properties, and the links going out of it and coming into it, which both sides list from
    /// the same Link instances. 009's Object and PLCObject derive from it.
    /// </summary>
    public class Object : IObjectBase, IObject, INotifyPropertyChanged
    {
        private readonly List<IPropertyBase> _properties = new List<IPropertyBase>();
        /// <summary>
        /// Outgoing links. Each IObject view casts from this same list, so both generations see the
        /// same Link instances.
        /// </summary>
        private readonly List<Link> _links = new List<Link>();
        private readonly List<Link> _incomingLinks = new List<Link>();
        private string _name;
        private string _description;
        private int _id;
        private AddressSpace _space;
        /// <summary>
        /// Lets a root inserted with a null link be told apart from an object that was never
        /// inserted; ParentObject depends on this difference.
        /// </summary>
        private bool _inserted;
        private Link _insertLink;

        public Object(ISyncFactory sync, int id, int handle, IObjectDefinition definition, Source source)
        {
            // Uses the factory's own synchronizer, or a new SlimSync when the factory is null or
            // Create returns null.
            Sync = sync?.Create() ?? new SlimSync();
            _id = id;
            Handle = handle;
            Definition = definition;
            Source = source;
            // The name starts as the definition's name, so definition must not be null;
            // Description starts null.
            _name = definition.Name;
        }

        public int Id
        {
            get { return _id; }
            set
            {
                // An equal value returns here, so no event is raised.
                if (_id == value)
                    return;
                int oldId = _id;
                _id = value;
                // The space is told first and is passed the old id, because _id already holds the
                // new one at this point.
                _space?.OnIdChanged(this, oldId);
                new ObjectIDChangedArg().Raise(this, ref IDChanged);
            }
        }

        public int Handle { get; }
        public IObjectDefinition Definition { get; }
        public Source Source { get; }
        public ISynchronizable Sync { get; }
        public OPCBase.IObject OpcObject { get; set; }
        public int? OPCID { get; set; }
        public string OPCTag { get; set; }

        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                _name = value;
                // A change raises NameChanged, then Changed, then PropertyChanged for "Name";
                // Description raises no PropertyChanged.
                new ObjectNameChangedArg().Raise(this, ref NameChanged);
                new ObjectChangedArg().Raise(this, ref Changed);
                ChangeNotify("Name");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value)
                    return;
                _description = value;
                new ObjectDescriptionChangedArg().Raise(this, ref DescriptionChanged);
                new ObjectChangedArg().Raise(this, ref Changed);
            }
        }

        public event EventHandler<BeforeDeleteArg> BeforeDelete;
        public event EventHandler<ObjectNameChangedArg> NameChanged;
        public event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;
        public event EventHandler<ObjectChangedArg> Changed;
        public event EventHandler<ObjectIDChangedArg> IDChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void ChangeNotify(string propertyName)
        {
            new PropertyChangedEventArgs(propertyName).Raise(this, ref PropertyChanged);
        }

        internal void RaiseBeforeDelete()
        {
            new BeforeDeleteArg().Raise(this, ref BeforeDelete);
        }

        public IEnumerable<IPropertyBase> Properties
        {
            // Returns a snapshot: properties added later do not show in an array already handed
            // out.
            get { return _properties.ToArray(); }
        }

        IEnumerable<IProperty> IObject.Properties
        {
            // Properties that do not implement IProperty are skipped in the older view.
            get { return _properties.OfType<IProperty>().ToArray(); }
        }

        public IPropertyBase this[PropertyType type]
        {
            // If several properties share a type, the first one added wins; if none has the type,
            // the result is null.
            get { return _properties.FirstOrDefault(p => p.Definition.Type == type); }
        }

        /// <summary>
        /// Makes the property the object's own; once the object is in a space, the space reports
        /// the property and each change of it.
        /// </summary>
        public virtual IPropertyBase AddProperty(IPropertyBase property)
        {
            // Duplicates are not checked. The Changed subscription below forwards each change only
            // while _space is set, so changes made before the object joins a space reach no space.
            _properties.Add(property);
            (property as Property)?.SetOwner(this);
            property.Changed += Property_Changed;
            _space?.OnPropertyAdded(this, property);
            return property;
        }

        IProperty IObject.AddProperty(IProperty property)
        {
            return AddProperty((IPropertyBase)property) as IProperty;
        }

        private void Property_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            _space?.OnPropertyChanged(sender, e);
        }

        public virtual void SetAddressSpaceInternals(IAddressSpaceInternals addressSpaceInternals)
        {
            // The 'as' cast means any implementation other than AddressSpace leaves _space null,
            // which puts the object back on direct linking.
            _space = addressSpaceInternals as AddressSpace;
        }

        public IEnumerable<ILinkBase> Links
        {
            get { return _links.ToArray(); }
        }

        public IEnumerable<ILinkBase> IncomingLinks
        {
            get { return _incomingLinks.ToArray(); }
        }

        IEnumerable<ILink> IObject.Links
        {
            get { return _links.ToArray(); }
        }

        IEnumerable<ILink> IObject.IncomingLinks
        {
            get { return _incomingLinks.ToArray(); }
        }

        IObject IObject.Parent
        {
            get { return ParentObject; }
        }

        /// <summary>
        /// The object it was inserted under while that link stands; none for a root; else the
        /// first object linking to it.
        /// </summary>
        internal Object ParentObject
        {
            get
            {
                // Three cases. Inserted as a root: no parent. Insert link still standing: its
                // From. Insert link deleted, or never inserted: the From of the first incoming
                // link, or null when there is none.
                if (_inserted && _insertLink == null)
                    return null;
                if (_insertLink != null && !_insertLink.IsDeleted())
                    return _insertLink.From;
                return _incomingLinks.FirstOrDefault()?.From;
            }
        }

        /// <summary>Records where the space inserted the object: the link from its parent, or null for a root.</summary>
        internal void SetInsertLink(Link link)
        {
            _inserted = true;
            _insertLink = link;
        }

        IEnumerable<IObject> IObject.Owners
        {
            get { return _incomingLinks.Select(l => l.From).ToArray(); }
        }

        IEnumerable<IObject> IObject.Children
        {
            get { return _links.Select(l => l.To).ToArray(); }
        }

        internal void AddLink(Link link)
        {
            _links.Add(link);
        }

        internal void RemoveLink(Link link)
        {
            _links.Remove(link);
        }

        public virtual ILinkBase AddIncomingLink(ILinkBase link)
        {
            // The link must be a Link; any other ILinkBase throws InvalidCastException.
            _incomingLinks.Add((Link)link);
            return link;
        }

        public virtual void RemoveIncomingLink(ILinkBase link)
        {
            _incomingLinks.Remove((Link)link);
        }

        /// <summary>Links this object to child, through the space once the object is in one.</summary>
        public ILink AddChild(IObject child, Relation relation)
        {
            // child must be a Grid.Object, because the cast throws otherwise. The space makes the
            // link with Source.Base; with no space, Link.Attach is called directly.
            if (_space != null)
                return _space.MakeLink(this, (Object)child, relation, true, Source.Base);
            return Link.Attach(this, (Object)child, relation, true);
        }

        public void AddChildren(IEnumerable<IObject> children)
        {
            foreach (IObject child in children)
                AddChild(child, Relation.Contains);
        }

        public void AddOwner(IObject owner)
        {
            // The link runs from owner to this object with Relation.Contains, the same as
            // owner.AddChild(this).
            owner.AddChild(this, Relation.Contains);
        }

        /// <summary>Drops the links from this object to child.</summary>
        public void RemoveChild(IObject child)
        {
            // A snapshot of matching links is taken first, so the loop does not depend on _links
            // while links are removed.
            foreach (Link link in _links.Where(l => l.To == child).ToArray())
                Unlink(link);
        }

        /// <summary>Drops the links from owner to this object.</summary>
        public void RemoveOwner(IObject owner)
        {
            // Every link from owner is dropped, whatever its relation.
            foreach (Link link in _incomingLinks.Where(l => l.From == owner).ToArray())
                Unlink(link);
        }

        private void Unlink(Link link)
        {
            if (_space != null)
                _space.RemoveLink(link);
            else
                link.Detach();
        }

        public IProperty PropertyByType(PropertyType type)
        {
            return this[type] as IProperty;
        }

        public object GetPropertyValue(PropertyType type, object defaultValue)
        {
            IPropertyBase property = this[type];
            // A property that exists but holds null gives null, not defaultValue.
            return property == null ? defaultValue : property.Value;
        }

        public T GetPropertyValue<T>(PropertyType type, T defaultValue)
        {
            return this.Get(type, defaultValue);
        }

        public SetValueResult SetPropertyValue(PropertyType type, object value)
        {
            IPropertyBase property = this[type];
            // A missing property is not created. Otherwise the value is assigned and Success is
            // returned, whatever the property does with that value.
            if (property == null)
                return SetValueResult.NotExists;
            property.Value = value;
            return SetValueResult.Success;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
