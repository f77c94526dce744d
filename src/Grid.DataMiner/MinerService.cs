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
            // The space reads what the storage holds when it is made.
            var space = new AddressSpace(dictionary, new VELRENIA.Model.ObjectFactory(dictionary), new PropertyFactory(), storage, new InstantStoreStrategy(storage));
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
    }
}
