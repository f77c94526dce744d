/*
 * Holds every object in a dictionary keyed by id and every property in one flat list, and both are
 * guarded by locking _objects. Load must run first, because it sets Root and Dictionary and clears
 * anything added before. Both AddObject overloads create the object under the lock and raise
 * ObjectCreated after the lock is released. Properties raise their own Changed event with whatever
 * sender is passed to Set, so the space is not involved when values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;

namespace OPCBase
{
    /// <summary>
    /// The plug-ins address space kept in memory: a tree of numbered objects under the root of the
    /// loaded dictionary, with their properties. It keeps nothing on disk, so Set's save flag and
    /// AddObject's description are not kept.
    /// </summary>
    public class PluginsAddressSpaceStub : IAddressSpace
    {
        /// <summary>
        /// _objects is also the lock for the property list, the _lastId counter and the children
        /// lists that Create changes.
        /// </summary>
        private readonly Dictionary<int, IObject> _objects = new Dictionary<int, IObject>();
        private readonly List<IProperty> _properties = new List<IProperty>();
        /// <summary>
        /// Load clears the maps but not this counter, so ids keep growing across reloads: the first
        /// root is 1, and after objects 2 and 3 a reload gives the new root id 4.
        /// </summary>
        private int _lastId;

        public IObject Root { get; private set; }

        public IDictionary Dictionary { get; private set; }

        public IEnumerable<IProperty> Properties
        {
            // Returns a copy taken under the lock, so callers can enumerate it while other threads
            // add properties.
            get { lock (_objects) return _properties.ToArray(); }
        }

        public event EventHandler<ObjectCreatedArgs> ObjectCreated;

        /// <summary>
        /// Starts the space anew with the dictionary's root object, with its properties.
        /// </summary>
        public void Load(IDictionary pluginsDictionary)
        {
            lock (_objects)
            {
                _objects.Clear();
                _properties.Clear();
                Dictionary = pluginsDictionary;
                // The root has no owner and the number 0; its name comes from the dictionary's
                // root definition.
                Root = Create(null, pluginsDictionary.Root, pluginsDictionary.Root.Name, 0);
                AddDefaultProperties(Root);
            }
        }

        public IObject ObjectByID(int id)
        {
            lock (_objects)
                return _objects.TryGetValue(id, out var obj) ? obj : null;
        }

        public IObject AddObject(IObject owner, IObjectDefinition definition, string name, int number, IEnumerable<ObjectPropertyArg> properties)
        {
            IObject obj;
            lock (_objects)
            {
                obj = Create(owner, definition, name, number);
                foreach (var arg in properties)
                    Add(obj, new SpaceProperty(obj, arg.PropertyDefinition, arg.Value, arg.Timestamp, (short)arg.Quality));
            }
            // Raising outside the lock keeps other threads from being blocked while handlers run.
            new ObjectCreatedArgs(obj).Raise(this, ref ObjectCreated);
            return obj;
        }

        public IObject AddObject(IObject owner, IObjectDefinition definition, string name, string description, bool withProperties, int number)
        {
            IObject obj;
            lock (_objects)
            {
                obj = Create(owner, definition, name, number);
                if (withProperties)
                    AddDefaultProperties(obj);
            }
            new ObjectCreatedArgs(obj).Raise(this, ref ObjectCreated);
            return obj;
        }

        public IProperty AddProperty(IObject owner, IPropertyDefinition definition, object value)
        {
            lock (_objects)
                return Add(owner, new SpaceProperty(owner, definition, value, DateTime.Now, (short)Grid.Quality.Good));
        }

        /// <summary>
        /// The first number in the definition's MinNum..MaxNum that no sibling of the same kind holds,
        /// or -1. Modules and lines are of one kind by type, other objects by type and UserID.
        /// </summary>
        public int GetFreeObjectNumber(IObject owner, IObjectDefinition definition)
        {
            HashSet<int> used;
            // Only the set of used numbers is built under the lock; the scan runs after the lock
            // is released.
            lock (_objects)
                used = new HashSet<int>(owner.Children.Where(c => SameKind(c.Definition, definition)).Select(c => c.Number));
            // The counter is a long, so with MaxNum equal to int.MaxValue the loop ends instead of
            // wrapping around. Example: with MinNum 1, MaxNum 3 and siblings numbered 1 and 3, the
            // result is 2; with 1, 2 and 3 used, it is -1. If MinNum is above MaxNum, the result
            // is -1 at once.
            for (long number = definition.MinNum; number <= definition.MaxNum; number++)
                if (!used.Contains((int)number))
                    return (int)number;
            return -1;
        }

        private static bool SameKind(IObjectDefinition a, IObjectDefinition b)
        {
            // Example: two Module definitions with UserIDs 5 and 7 share one numbering, while two
            // Regime definitions with those UserIDs are numbered apart.
            return a.Type == b.Type && (a.Type == ObjectType.Module || a.Type == ObjectType.Line || a.UserID == b.UserID);
        }

        private IObject Create(IObject owner, IObjectDefinition definition, string name, int number)
        {
            // The pre-increment makes the first id 1. Callers must hold the lock on _objects.
            var obj = new SpaceObject(++_lastId, owner, definition, name, number);
            _objects.Add(obj.ID, obj);
            // Only the root has a null owner; every other object joins its owner's Children list,
            // and its Parent is that owner.
            owner?.Children.Add(obj);
            return obj;
        }

        private void AddDefaultProperties(IObject obj)
        {
            foreach (var definition in obj.Definition.Properties)
                Add(obj, new SpaceProperty(obj, definition, definition.DefaultValue, DateTime.Now, (short)Grid.Quality.Uncertain));
        }

        private IProperty Add(IObject owner, IProperty property)
        {
            // The property is added both to its owner's list and to the flat list that Properties
            // copies from; callers hold the lock.
            owner.Properties.Add(property);
            _properties.Add(property);
            return property;
        }

        private class SpaceObject : IObject
        {
            public SpaceObject(int id, IObject parent, IObjectDefinition definition, string name, int number)
            {
                ID = id;
                Parent = parent;
                Definition = definition;
                Name = name;
                Number = number;
            }

            public int ID { get; }
            public string Name { get; set; }
            public int Number { get; }
            public IObjectDefinition Definition { get; }
            public IObject Parent { get; }
            public IList<IObject> Children { get; } = new List<IObject>();
            public IList<IProperty> Properties { get; } = new List<IProperty>();
            public object SandboxObject { get; set; }
            public object Tag { get; set; }

            /// <summary>
            /// Names joined by dots from below the root, e.g. "Channel_1.Meter_2".
            /// </summary>
            public string FullName
            {
                get { return Parent == null || Parent.Parent == null ? Name : Parent.FullName + "." + Name; }
            }

            public IProperty PropertyByID(int definitionId)
            {
                // Returns the first property whose definition has this id, or null if there is
                // none.
                return Properties.FirstOrDefault(p => p.Definition.ID == definitionId);
            }
        }

        private class SpaceProperty : IProperty
        {
            private object _value;

            public SpaceProperty(IObject owner, IPropertyDefinition definition, object value, DateTime timestamp, short quality)
            {
                Owner = owner;
                Definition = definition;
                _value = value;
                Timestamp = timestamp;
                Quality = new PropertyQuality((Grid.Quality)quality);
            }

            public IPropertyDefinition Definition { get; }
            public IObject Owner { get; }
            public DateTime Timestamp { get; private set; }
            public PropertyQuality Quality { get; private set; }
            public object Tag { get; set; }

            /// <summary>
            /// Setting the value stamps it now, keeps the quality and raises Changed with the
            /// property as sender.
            /// </summary>
            public object Value
            {
                get { return _value; }
                set { Set(this, value, DateTime.Now, Quality.Value, true); }
            }

            public event EventHandler<PropertyChangedArg> Changed;

            public void Set(object sender, object value, DateTime timestamp, short quality, bool save, bool notify = true)
            {
                // Value, timestamp and quality are replaced before Changed is raised, so a handler
                // that reads the property sees the new state; with notify false the update is
                // silent.
                _value = value;
                Timestamp = timestamp;
                Quality = new PropertyQuality((Grid.Quality)quality);
                if (notify)
                    new PropertyChangedArg(this, value, timestamp, quality).Raise(sender, ref Changed);
            }
        }
    }
}
