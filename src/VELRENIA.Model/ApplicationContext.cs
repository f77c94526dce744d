/*
 * Builds and hands out the application's shared services: a dictionary, address space storage and
 * storage policy, the address space, object and property factories, the OPC sync wrapper, the
 * sandbox connection and the state configurator. Any public service property goes through
 * Container, which registers everything the first time it is read unless a host has already called
 * Register with its own address space and configurator. Registrations are only factories, so each
 * service is built when first requested, and building one can pull in others along with their side
 * effects. Test mode is read inside those factories, so it must be set before the first service is
 * requested. The class also saves, imports and exports the address space XML file.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.DataMiner;
using VELRENIA.Utils;
using CommonServiceLocator;
using Microsoft.Win32;
using NLog;
using Sandbox;
using TalriVex;

using MessageBox = System.Windows.MessageBox;

#endregion

namespace VELRENIA.Model
{
    /// <summary>
    /// Lazily builds the shared service container on first access, or takes externally supplied
    /// address space and configurator through Register.
    /// </summary>
    public static class ApplicationContext
    {
        #region Shares

        private const string SqlScriptFolder = "Scripts";
        /// <summary>
        /// Relative folder used under common application data for the local dictionary base and
        /// under common documents for the address space XML.
        /// </summary>
        private const string VelreniaFolder       = @"VALNEVIA\VELRENIA";
        /// <summary>
        /// Serializes both Register overloads, so only one of them builds the container.
        /// </summary>
        private static readonly object _guard = new object();

        /// <summary>
        /// Read only when a factory runs, not when it is registered, so SetTestMode has no effect
        /// on a service that has already been built.
        /// </summary>
        private static bool             _testMode;
        private static SimpleIoc        _container;
        /// <summary>
        /// Both paths are assigned only by the parameterless Register; the overload taking an
        /// address space and configurator leaves them unset.
        /// </summary>
        public static  string           PluginsSearchPath;
        public static  string           PluginsLogsPath;
        /// <summary>
        /// Set by ImportAddressSpace and checked by SaveAddressSpace, so a pending import is not
        /// overwritten before restart.
        /// </summary>
        private static bool             _isAddressSpaceImported = false;

        #endregion

        /// <summary>
        /// The first registration wins: once a container exists, later calls, including the lazy
        /// self-registration, do nothing.
        /// </summary>
        public static void Register(IAddressSpace addressSpace, IStateConfigurator configurator)
        {
            lock (_guard)
            {
                if (_container != null)
                    return;

                // SimpleIoc.Default is the process-wide default container, so these registrations
                // are shared with anything else that uses it.
                _container = SimpleIoc.Default;
                // Lets code that goes through CommonServiceLocator resolve from the same
                // container.
                ServiceLocator.SetLocatorProvider(() => _container);

                // default addressspace + configurator
                _container.Register<ITalriVex>(() => new TalriVex.TalriVex());
                // Only these four services are registered along this path; the factories, storage,
                // OpcSync and sandbox registrations below are not made.
                _container.Register<IAddressSpace>(() => addressSpace);
                // The dictionary is read from the supplied address space when it is resolved, not
                // at registration.
                _container.Register<IDictionary>(() => addressSpace.Dictionary);
                _container.Register<IStateConfigurator>(() => configurator);
            }
        }

        /// <summary>
        /// The registrations are factories, so their order only matters as far as each factory
        /// resolves others when first requested.
        /// </summary>
        private static void Register()
        {
            lock (_guard)
            {
                if (_container != null)
                    return;

                // _container must be set before the helpers below run, because each helper calls
                // Container; with _container still null, that getter would call Register again
                // and, since the lock is re-entrant on the same thread, recurse without end.
                _container = SimpleIoc.Default;
                ServiceLocator.SetLocatorProvider(() => _container);

                // Plugins are looked up next to the executing assembly; their logs go under the
                // common documents folder.
                PluginsSearchPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Plugins");
                PluginsLogsPath   = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"VALNEVIA", @"VELRENIA", @"Logs", @"Plugins");

                string exePath, dictionaryBase, addressSpaceXmlPath;
                // Yields the dictionary base to use and the path of the address space XML that the
                // storage factory opens.
                GetPath(out exePath, out dictionaryBase, out addressSpaceXmlPath);
                RegisterDictionary(dictionaryBase);
                RegisterAddressSpaceStorage(addressSpaceXmlPath);
                RegisterTalriVex();
                RegisterAddressSpace();
                RegisterAddressSpacePolicy();
                RegisterObjectFactory();
                RegisterPropertyFactory();
                RegisterOpcSync();
                RegisterSandboxConnection();
                RegisterStateConfigurator();
            }
        }

        /// <summary>
        /// Reading this before either Register runs triggers the parameterless Register, so the
        /// first service access decides which set of registrations is used.
        /// </summary>
        private static SimpleIoc Container
        {
            get
            {
                if (_container == null)
                    Register();
                return _container;
            }
        }

        private static OpcSyncWrapper OpcSync
        {
            // The first access builds the wrapper and runs the deactivation and log path side
            // effects set up in RegisterOpcSync.
            get { return Container.GetInstance<OpcSyncWrapper>(); }
        }

        private static void DeactivateChannelsAndDevices(IAddressSpace addressSpace)
        {
            // Only groups directly under the server object and their direct device children are
            // switched inactive.
            IEnumerable<IObjectBase> groups = addressSpace.VELRENIARoot().ServerObject().Children().Where(o => o.Definition.Type == ObjectType.Group);
            foreach (IObjectBase gp in groups)
            {
                gp.Set(PropertyType.ActivityState, false, null, Quality.Device);

                IEnumerable<IObjectBase> dvs = gp.Children().Where(o => o.Definition.Type == ObjectType.Device);
                foreach (IObjectBase dv in dvs)
                    dv.Set(PropertyType.ActivityState, false, null, Quality.Device);
            }
        }

        /// <summary>
        /// A local copy of the dictionary base wins over the network one, except under an attached
        /// debugger, which always uses the network path; the logged path is the one chosen before
        /// that override.
        /// </summary>
        private static void GetPath(out string exePath, out string dictionaryBase)
        {
            // The network candidate joins a fixed share path with the configured base name; the
            // local candidate uses the same name under common application data.
            string       mDictionaryBase     = @"\\fileserver.example\Bases\" + Properties.Settings.Default.DictionaryBaseName;
            string       mLocalDictionaryBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VelreniaFolder, Properties.Settings.Default.DictionaryBaseName);
            exePath        = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dictionaryBase = mDictionaryBase;

            if (File.Exists(mLocalDictionaryBase))
                dictionaryBase = mLocalDictionaryBase;
            NLog.LogManager.GetCurrentClassLogger().Info("Файл справочника: " + dictionaryBase);

            if (Debugger.IsAttached)
                dictionaryBase = mDictionaryBase;
        }

        private static void GetPath(out string exePath, out string dictionaryBase, out string addressSpaceXmlPath)
        {
            GetPath(out exePath, out dictionaryBase);
            // Import and export use the fixed name AddressSpaceNG.xml rather than this setting, so
            // they act on the same file only when the setting holds that name.
            addressSpaceXmlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), VelreniaFolder, Properties.Settings.Default.AddressSpaceStoreXML);
        }

        private static void RegisterAddressSpace()
        {
            // Every dependency is resolved up front, so in test mode the storage and policy are
            // still created, as the stub and a strategy around it, even though the in-memory
            // address space does not use them.
            Container.Register<IAddressSpace>(() =>
            {
                try
                {
                    ITalriVex             logic   = Container.GetInstance<ITalriVex>();
                    IDictionary              dict    = Container.GetInstance<IDictionary>();
                    IAddressSpaceStorage     storage = Container.GetInstance<IAddressSpaceStorage>();
                    IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase> storagePolicy = Container.GetInstance<IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>>();
                    IObjectFactory           objectFactory = Container.GetInstance<IObjectFactory>();
                    IPropertyFactory         propFactory = Container.GetInstance<IPropertyFactory>();
                    AddressSpace addressSpace;

                    // Test mode keeps the address space in memory, with no storage and no storage
                    // policy.
                    if (!_testMode)
                    {
                        addressSpace = new AddressSpace(dict, objectFactory, propFactory, storage, storagePolicy);
                    }
                    else
                    {
                        addressSpace = new AddressSpaceInMemory(dict,objectFactory,propFactory);
                    }
                    // Agents created through this logic are named by VelreniaLogicPolicy below.
                    addressSpace.SetLogic(logic, new VelreniaLogicPolicy());

                    try
                    {
                        // An empty address space is filled with the VELRENIA structure on first use.
                        if (!addressSpace.Roots.Any())
                            addressSpace.PrepareVELRENIA();
                    }
                    catch (AddressSpaceStorage.AssException)
                    {
                        // On a storage failure of this kind, the stored address space is wiped,
                        // recreated and prepared again; if this second attempt fails, the outer
                        // handler logs it and rethrows.
                        storage.Clear();
                        storage.CreateAddressSpace(false);
                        addressSpace.PrepareVELRENIA();
                    }
                    return addressSpace;
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при создании адресного пространства");
                    // A bare throw keeps the original exception and stack for whoever first
                    // resolved the address space.
                    throw;
                }
            });
        }

        /// <summary>
        /// This overload, for the database storage, is not called by Register.
        /// </summary>
        private static void RegisterAddressSpaceStorage(string @base, string scriptPath)
        {
            // The base path is quoted inside the Data Source value and opened with the GDB
            // provider; the script path is passed on unchanged.
            Container.Register<IAddressSpaceStorage>(() => AddressSpaceStorage.StorageFactory.GetStorageInstance(String.Format(@"Data Source=""{0}""", @base),
                scriptPath, AddressSpaceStorage.EProvider.GDB));
        }

        private static void RegisterAddressSpaceStorage(string addressSpaceXmlPath)
        {
            Container.Register<IAddressSpaceStorage>(() =>
            {
                // Decided when storage is first resolved, so test mode must already be set by
                // then.
                if (_testMode)
                    return new AddressSpaceStorageStub();

                return AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(addressSpaceXmlPath);
            });
        }

        private static void RegisterAddressSpacePolicy()
        {
            Container.Register<IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>>(
                () => new InstantStoreStrategy(Container.GetInstance<IAddressSpaceStorage>()));
        }

        private static void RegisterDictionary(string dictionaryBase)
        {
            Container.Register<IDictionary>(() =>
            {
                try
                {
                    var dict = new Dictionary();
                    // In test mode no connection string is set before Load.
                    if (!_testMode)
                        dict.ConnectionString = OPCBase.Utils.CreateConnectionString(dictionaryBase);
                    dict.Load();
                    return dict;
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при загрузке справочника");
                    throw;
                }
            });
        }

        private static void RegisterObjectFactory()
        {
            // Reading Dictionary here resolves the dictionary when the object factory is first
            // built, loading it if needed.
            Container.Register<IObjectFactory>(() => new ObjectFactory(Dictionary));
        }

        private static void RegisterOpcSync()
        {
            // Building the sync wrapper also switches all groups and devices inactive and sets the
            // driver log path, so resolving it has these side effects once.
            Container.Register(() =>
            {
                try
                {
                    var          pluginsSpace = new OPCBase.PluginsAddressSpaceStub();
                    // The plugins space is filled from the dictionary's plugins section, so
                    // resolving OpcSync also loads the dictionary.
                    pluginsSpace.Load(Dictionary.PluginsDictionary);
                    // Reading AddressSpace builds it first if needed, with any preparation or
                    // storage rebuild that involves.
                    DeactivateChannelsAndDevices(AddressSpace);
                    ApplyValneviaDrvLogPath(AddressSpace);
                    return new OpcSyncWrapper(AddressSpace, pluginsSpace, ObjectConsts.AgentValnevia9000);
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Сбой при генерации пространства плагинов");
                    throw;
                }
            });
        }

        private static void ApplyValneviaDrvLogPath(IAddressSpace addressSpace)
        {
            // The agent is looked up by its fixed definition ID; without one, the log path is left
            // alone.
            IObjectBase agent = addressSpace.VELRENIARoot().ServerObject().Children().FirstOrDefault(o => o.Definition.ID == 30100);
            if (agent == null)
                return;

            // The driver trace path is the plugins log folder joined with ValneviaDrv, written
            // with Device quality.
            agent.Set(PropertyType.DriverTrace, Path.Combine(PluginsLogsPath, "ValneviaDrv"), null, Quality.Device);
        }

        private static void RegisterPropertyFactory()
        {
            Container.Register<IPropertyFactory>(() => new AddressSpaceExtentions.VelreniaPropertyFactory());
        }

        private static void RegisterSandboxConnection()
        {
            Container.Register(() =>
            {
                // The sandbox is started as soon as it is first resolved.
                var connection = new SandboxConnectionEx(OpcSync.AddressSpace, OpcSync.PluginsAddressSpace, PluginsSearchPath, PluginsLogsPath);
                connection.Run();
                return connection;
            });
        }

        private static void RegisterStateConfigurator()
        {
            // The first State access under the parameterless Register builds the address space and
            // starts the sandbox, since both are resolved here.
            Container.Register<IStateConfigurator>(() => new StateConfigurator(AddressSpace, SandboxConnection));
        }

        private static void RegisterTalriVex()
        {
            Container.Register<ITalriVex>(() => new TalriVex.TalriVex());
        }

        public static void SetTestMode()
        {
            _testMode = true;
        }

        public static ITalriVex TalriVex
        {
            get { return Container.GetInstance<ITalriVex>(); }
        }

        public static IAddressSpace AddressSpace
        {
            get { return Container.GetInstance<IAddressSpace>(); }
        }

        public static IDictionary Dictionary
        {
            get { return Container.GetInstance<IDictionary>(); }
        }

        public static IStateConfigurator State
        {
            get { return Container.GetInstance<IStateConfigurator>(); }
        }

        public static IAddressSpaceStorage Storage
        {
            get { return Container.GetInstance<IAddressSpaceStorage>(); }
        }

        public static SandboxConnectionEx SandboxConnection
        {
            get { return Container.GetInstance<SandboxConnectionEx>(); }
        }

        /// <summary>
        /// After an import, closing storage is skipped so the imported file is not overwritten by
        /// the running address space.
        /// </summary>
        public static void SaveAddressSpace()
        {
            if (_isAddressSpaceImported)
                return;

            // Reading Storage resolves it, so this call can build the storage if nothing has
            // requested it yet.
            if (Storage != null)
                Storage.Close();
        }

        /// <summary>
        /// The chosen file overwrites the stored address space XML; it takes effect only after a
        /// restart.
        /// </summary>
        public static void ImportAddressSpace()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            openFileDialog.DefaultExt = "*.xml";
            // ShowDialog returns a nullable bool; only an explicit false returns here, while a
            // null result goes on to the copy.
            if (openFileDialog.ShowDialog() == false)
                return;

            var copyTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), VelreniaFolder , "AddressSpaceNG.xml");
            // The flag is set only after the copy succeeds, so if the copy throws,
            // SaveAddressSpace still closes storage.
            File.Copy(openFileDialog.FileName, copyTo, true);
            _isAddressSpaceImported = true;
            MessageBox.Show("Изменения вступят в силу после перезагрузки конфигуратора");
        }

        public static void ExportAddressSpace()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "XML Files (*.xml)|*.xml";
            saveFileDialog.DefaultExt = "*.xml";
            if (saveFileDialog.ShowDialog() == false)
                return;

            // Always exports the fixed-name file under common documents, whatever the configured
            // XML name is.
            var copyFrom = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), VelreniaFolder, "AddressSpaceNG.xml");
            // The overwrite flag mirrors the dialog's OverwritePrompt setting.
            File.Copy(copyFrom, saveFileDialog.FileName, saveFileDialog.OverwritePrompt);
        }
    }

    /// <summary>
    /// Gives every agent object the fixed name "A"; other objects keep the default naming.
    /// </summary>
    internal class VelreniaLogicPolicy : DefaultCommonPolicy
    {
        public override string NameObject(IObjectDefinition def, int number)
        {
            // For agents the number is ignored, so every agent gets the same name.
            if (!def.IsAgent())
                return base.NameObject(def, number);
            return "A";
        }
    }
}
