using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddressSpaceStorage;
using Grid.DataMiner.Plugins;
using Grid.DataMiner.Plugins.AutoTimeSetterPlugin;
using NLog;

namespace Grid.DataMiner
{
    /// <summary>
    /// The data miner's start: the dictionary and the address space (with TalriVex) read from the
    /// PostgreSQL storage that the connection string names, the meterings and events stored in the
    /// same database, and the Miner with both plugins, started; Stop ends it. Each state change of
    /// the miner is logged.
    /// </summary>
    public sealed class MinerService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private MinerService(AddressSpace addressSpace, Miner miner)
        {
            AddressSpace = addressSpace;
            Miner = miner;
        }

        public AddressSpace AddressSpace { get; }
        public Miner Miner { get; }

        public static MinerService Start(string connectionString)
        {
            var dictionary = new Dictionary();
            dictionary.Load();
            var storage = StorageFactory.GetStorageInstance(connectionString,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", "PostgreSql"), EProvider.PostgreSql);
            var strategy = new LoadingStoreStrategy(new InstantStoreStrategy(storage));
            var space = new AddressSpace(dictionary, new VELRENIA.Model.ObjectFactory(dictionary), new PropertyFactory(), storage, strategy);
            strategy.Loading = true;
            Load(space, storage);
            strategy.Loading = false;
            space.SetLogic(new TalriVex.TalriVex(), new TalriVex.DefaultCommonPolicy());

            var dal = StorageFactory.GetStorageDal();
            var meterings = new DbMeteringsStorage(dal);
            var miner = new Miner(space, meterings, new DbEventsStorage(dal, space), ObjectConsts.Communication);
            miner.AddPlugin(new HolesKillerPlugin(meterings, space, space, miner));
            miner.AddPlugin(new AutomaticTimeSetterPlugin(meterings, space, space, miner));
            miner.StateChanged += (sender, e) => Logger.Info("Подсистема сбора: {0}", e.State);
            miner.StartAsync().Wait();
            return new MinerService(space, miner);
        }

        public void Stop()
        {
            Miner.StopAsync().Wait();
        }

        /// <summary>
        /// Builds the stored tree through the space: from each stored root (of a type the dictionary
        /// knows) down the containment links, each object taking its stored id, name and property
        /// values (a child the type creates itself stands for the stored one of its type), then the
        /// other links between the objects read.
        /// </summary>
        private static void Load(AddressSpace space, IAddressSpaceStorage storage)
        {
            var loaded = new Dictionary<int, IObjectBase>();
            var links = new List<KeyValuePair<int, LinkObjectInfo>>();
            var pending = new Queue<KeyValuePair<IObjectBase, ObjectInfo>>(storage.RootObjects()
                .Where(r => space.Dictionary.GetObjectByID(r.DefinitionId) != null).Select(r => new KeyValuePair<IObjectBase, ObjectInfo>(null, r)));
            while (pending.Count > 0)
            {
                var parent = pending.Peek().Key;
                var info = pending.Dequeue().Value;
                if (info.IsDeleted)
                    continue;
                var siblings = parent == null ? space.Roots : parent.Children(Relation.Contains);
                var obj = siblings.FirstOrDefault(o => o.Definition.ID == info.DefinitionId && !loaded.ContainsValue(o))
                          ?? space.AddObject(parent, info.DefinitionId);
                ((IObject)obj).Id = info.Id;
                obj.Name = info.Name;
                loaded[info.Id] = obj;
                foreach (var property in storage.GetProperties(info.Id))
                    obj.Properties.FirstOrDefault(p => p.Definition.ID == property.DefinitionId)?.Set(property.Value, property.Timestamp, property.Quality);
                var outgoing = storage.GetLinks(info.Id).Where(l => l.TimeUninstall == null).ToList();
                links.AddRange(outgoing.Where(l => l.Relation != Relation.Contains).Select(l => new KeyValuePair<int, LinkObjectInfo>(info.Id, l)));
                var children = outgoing.Where(l => l.Relation == Relation.Contains).Select(l => l.ObjectId).ToList();
                if (children.Count > 0)
                    foreach (var child in storage.GetObjects(children))
                        pending.Enqueue(new KeyValuePair<IObjectBase, ObjectInfo>(obj, child));
            }
            foreach (var link in links.Where(l => loaded.ContainsKey(l.Value.ObjectId)))
                space.AddLink(loaded[link.Key], loaded[link.Value.ObjectId], link.Value.Relation);
        }

        /// <summary>Stores the space's changes, except while the stored tree is read in.</summary>
        private sealed class LoadingStoreStrategy : IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>
        {
            private readonly InstantStoreStrategy _store;

            public LoadingStoreStrategy(InstantStoreStrategy store)
            {
                _store = store;
            }

            public bool Loading { get; set; }

            public void ObjectAdded(IObjectBase obj) { if (!Loading) _store.ObjectAdded(obj); }
            public void ObjectRemoved(IObjectBase obj) { if (!Loading) _store.ObjectRemoved(obj); }
            public void PropertyChanged(IPropertyBase property) { if (!Loading) _store.PropertyChanged(property); }
            public void LinkAdded(ILinkBase link) { if (!Loading) _store.LinkAdded(link); }
            public void LinkRemoved(ILinkBase link) { if (!Loading) _store.LinkRemoved(link); }
        }
    }
}
