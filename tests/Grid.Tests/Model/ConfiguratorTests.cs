/*
 * Checks the configurator against ApplicationContext's own address space, which every test shares
 * through one class fixture. The fixture copies the dictionary shipped beside the model assembly
 * into the common application-data folder, deletes the saved space file, then adds one channel and
 * three agents. Each test reaches devices through their agents and drives selection, aggregation,
 * access levels, report rows, storage, templates, monitors, device codes and cloning. Dispose
 * clears the selection and unregisters from the default messenger, so neither carries into the
 * next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using VELRENIA.Model;
using VELRENIA.Model.AddressSpaceExtentions;
using VELRENIA.Model.Config;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.Messages;
using VELRENIA.Utils;
using Xunit;

namespace Grid.Tests.Model
{
    /// <summary>
    /// ApplicationContext's own graph on the shipped data (the dictionary where an installed
    /// configurator keeps it, the XML space file it names): an RS-232 channel under the server
    /// with three МИР С-04 meters.
    /// </summary>
    public class ConfiguratorFixture
    {
        /// <summary>
        /// This is where the XML storage keeps the space; tests copy it in order to load it again.
        /// </summary>
        public static readonly string SpacePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"VALNEVIA\VELRENIA", "AddressSpaceNG.xml");

        public ConfiguratorFixture()
        {
            string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"VALNEVIA\VELRENIA", "Dictionary.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            // Overwrites any earlier copy, so the dictionary used is the one beside the assembly.
            File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Dictionary).Assembly.CodeBase).LocalPath), "Dictionary.xml"), local, true);
            // File.Delete does not throw when the file is absent, so a first run passes this step.
            File.Delete(SpacePath);

            Space = ApplicationContext.AddressSpace;
            State = ApplicationContext.State;
            Channel = Space.AddObject(Space.VELRENIARoot().ServerObject(), 500019);
            // Creates three agents of the same definition, which the tests index 0 to 2.
            Agents = Enumerable.Range(0, 3).Select(i => Space.AddObject(Channel, 500006)).ToArray();
        }

        public IAddressSpace Space { get; }
        public IStateConfigurator State { get; }
        public IObjectBase Channel { get; }
        public IObjectBase[] Agents { get; }
    }

    /// <summary>
    /// xUnit creates one fixture for the whole class, so objects and values changed by one test are
    /// seen by those after it; each test sets the values it relies on.
    /// </summary>
    public class ConfiguratorTests : IClassFixture<ConfiguratorFixture>, IDisposable
    {
        private readonly ConfiguratorFixture _f;
        private readonly List<StateConfiguratorMessage> _messages = new List<StateConfiguratorMessage>();

        public ConfiguratorTests(ConfiguratorFixture fixture)
        {
            _f = fixture;
            // Every configurator message from the default messenger is kept for the selection
            // test.
            Messenger.Default.Register<StateConfiguratorMessage>(this, _messages.Add);
        }

        public void Dispose()
        {
            // Clears the selection held by the shared State so that it does not carry into the
            // next test.
            _f.State.CleanSelection();
            Messenger.Default.Unregister(this);
        }

        private IObjectBase Device(int i) => _f.Agents[i].DeviceForAgent();

        private IPropertyBase TimeZone(int i) => Device(i).PropertyWithDLMSCode("CID=8;LN=0.0.1.0.0.255;Att=3", true);

        [Fact]
        public void TheGraphMirrorsChannelAndMetersIntoThePluginsSpace()
        {
            // The storage type shows the space is kept as XML, and the plug-ins mirror puts each
            // agent's OPC object under the channel's OPC object.
            Assert.IsType<AddressSpaceStorage.Xml.XmlAddressSpaceStorage>(ApplicationContext.Storage);
            Assert.NotNull(_f.Channel.OpcObject);
            Assert.All(_f.Agents, a => Assert.Same(_f.Channel.OpcObject, a.OpcObject.Parent));
            Assert.Same(ApplicationContext.SandboxConnection, ((StateConfigurator)_f.State).SandboxConnection);
        }

        [Fact]
        public void SelectingAMeterSelectsItsConfigurationAndDefaultSettingsThenAnotherLevel3Object()
        {
            IObjectBase config = Device(0).FindChild(TagID.VELRENIACommunicationConfig);
            IObjectBase settings = config.FindChild(TagID.VELRENIAConfigDeviceSettings);
            IObjectBase authorization = config.FindChild(TagID.VELRENIAConfigAuthorization);

            _f.State.SetSelection(Device(0));
            Assert.Equal(new[] { Device(0) }, _f.State.SelectedLevel1Objects);
            // Selecting a device announces from the inside out: first the default settings object,
            // then its configuration, then the agent rather than the device.
            Assert.Equal(new object[] { settings, config, _f.Agents[0] }, _messages.Select(m => m.Object));
            Assert.Equal("Level3ObjectChanged Level2ObjectChanged Level1ObjectChanged", string.Join(" ", _messages.Select(m => m.MessageType)));

            _messages.Clear();
            ((ISelectableObject)authorization).Selected = true;
            // Selecting through the object alone moves the level-3 choice and deselects the
            // previous one, with a single message.
            Assert.Same(authorization, _f.State.SelectedLevel3Object);
            Assert.Equal(TagID.VELRENIAConfigAuthorization, _f.State.SelectedLevel3Tag);
            Assert.False(((ISelectableObject)settings).Selected);
            Assert.Equal(StateConfiguratorMessageType.Level3ObjectChanged, _messages.Single().MessageType);

            // The choice comes back for another meter of the type.
            _f.State.SetSelection(Device(1));
            Assert.Equal(Device(1).FindChild(TagID.VELRENIAConfigAuthorization, 2), _f.State.SelectedLevel3Object);
        }

        [Fact]
        public void TheMostCommonValueWinsAndAnEditGoesToTheMetersReadWell()
        {
            TimeZone(0).Set(-180, DateTime.Now, Quality.Good);
            TimeZone(1).Set(-180, DateTime.Now, Quality.Good);
            TimeZone(2).Set(60, DateTime.Now, Quality.Bad);
            _f.State.SetSelection(_f.Agents.Select(a => a.DeviceForAgent()));

            AggregatedProperty zone = _f.State.Aggregator.PropertyWithDLMSCode("CID=8;LN=0.0.1.0.0.255;Att=3");
            Assert.Equal(3, zone.Sources.Count());
            // Two of the three sources hold -180, so that is the value; the one Bad source makes
            // the aggregate Bad.
            Assert.Equal(-180, zone.Value);
            Assert.Equal(Quality.Bad, zone.Quality);
            Assert.False(_f.State.Aggregator.HaveDirtyProperty());

            zone.Value = 120;
            Assert.True(_f.State.Aggregator.HaveDirtyProperty());
            // Setting the aggregate does not touch the sources yet, so device 0 still holds -180.
            Assert.Equal(-180, TimeZone(0).Value);
            IDictionary<IObjectBase, List<IPropertyBase>> dirty = _f.State.Aggregator.DirtyObjects();
            // Only the two devices read with good quality are listed, yet after this call all
            // three sources, the bad one included, hold 120.
            Assert.Equal(new[] { Device(0), Device(1) }, dirty.Keys);
            Assert.Contains(TimeZone(0), dirty[Device(0)]);
            Assert.All(new[] { 0, 1, 2 }, i => Assert.Equal(120, TimeZone(i).Value));

            // Edited, it ignores its sources until undone.
            TimeZone(0).Set(60, DateTime.Now, Quality.Good);
            TimeZone(1).Set(60, DateTime.Now, Quality.Good);
            Assert.Equal(120, zone.Value);
            _f.State.Aggregator.UndoChanges();
            // After undo, the value is recomputed from sources that now hold 60, 60 and 120, so 60
            // wins.
            Assert.Equal(60, zone.Value);
            Assert.False(_f.State.Aggregator.HaveDirtyProperty());
        }

        [Fact]
        public void TheAccessLevelGatesTheLevelMarkedProperties()
        {
            IObjectBase agent = _f.Agents[2];
            IObjectBase authorization = Device(2).FindChild(TagID.VELRENIAConfigAuthorization, 2);
            IPropertyBase user = authorization[PropertyType.PropertyType_UserLevelAccess], admin = authorization[PropertyType.PropertyType_AdminLevelAccess];
            // A fresh agent is a guest, and a guest does not pass the user-level check.
            Assert.Equal(DeviceAccessLevel.Guest, agent.AccessLevel());
            Assert.False(user.CheckCurrentUser(agent));

            agent.SetAccessLevel(DeviceAccessLevel.User);
            Assert.Equal(DeviceAccessLevel.User, agent.AccessLevel());
            Assert.True(user.CheckCurrentUser(agent));
            // User level passes the user property but not the admin one; Expert then passes both,
            // as well as the unmarked time zone.
            Assert.False(admin.CheckCurrentUser(agent));

            agent.SetAccessLevel(DeviceAccessLevel.Expert);
            Assert.True(admin.CheckCurrentUser(agent));
            Assert.True(TimeZone(2).CheckCurrentUser(agent));
        }

        [Fact]
        public void ReportRowsNameThePropertyAndExpandTheTimeZone()
        {
            TimeZone(0).Set(-180, DateTime.Now, Quality.Good);
            IPropertyBase password = Device(0).PropertyWithDLMSCode("CID=1;LN=0.0.128.100.1.255;Att=2", true);
            password.Set("111111", DateTime.Now, Quality.Good);

            // Each property becomes a report item, and Preprocess then renames and formats the
            // items for the device.
            ItemEx[] rows = ReportItemsPreprocessor.Preprocess(new[] { TimeZone(0), password }.Select(ReportItemsPreprocessor.PropertyToItem), Device(0)).ToArray();
            // The time zone keeps its plain name, while the password's name is prefixed with its
            // owner's name.
            Assert.Equal(new[] { "Часовой пояс", password.Owner.Name + ". Пароль пользователя" }, rows.Select(r => r.Name));
            // -180 is shown as UTC +03:00: 180 minutes is three hours, with the sign reversed.
            Assert.Equal(new object[] { "UTC +03:00", "111111" }, rows.Select(r => r.Value));
            // Each row keeps a link back to its source property.
            Assert.Same(TimeZone(0), rows[0].Property);
        }

        [Fact]
        public void TheSavedSpaceLoadsAgainAndKeepsStoringChanges()
        {
            _f.Agents[1].Set(PropertyType.SerialNumber, "500006000042", DateTime.Now, Quality.Good);
            _f.Agents[1].SetAccessLevel(DeviceAccessLevel.Admin);
            string copy = Path.GetTempFileName();
            // Copied so that the stores made by this test go to a separate file.
            File.Copy(ConfiguratorFixture.SpacePath, copy, true);

            AddressSpace Load()
            {
                var storage = AddressSpaceStorage.Xml.StorageFactory.GetStorageInstance(copy);
                // InstantStoreStrategy over the copy's storage writes each change below at once,
                // and the second load relies on that.
                return new AddressSpace(_f.Space.Dictionary, new ObjectFactory(_f.Space.Dictionary), new VelreniaPropertyFactory(), storage, new InstantStoreStrategy(storage));
            }

            AddressSpace loaded = Load();
            IObjectBase agent = loaded.ObjectById(_f.Agents[1].Id);
            Assert.Equal(_f.Agents[1].Name, agent.Name);
            Assert.Same(loaded.ObjectById(_f.Channel.Id), agent.Parent());
            // The serial number, access level, device link and all six configuration children
            // survive the save and load.
            Assert.Equal("500006000042", agent[PropertyType.SerialNumber].Value);
            Assert.Equal(DeviceAccessLevel.Admin, agent.AccessLevel());
            Assert.Equal(Device(1).Id, agent.DeviceForAgent().Id);
            Assert.Equal(6, agent.DeviceForAgent().FindChild(TagID.VELRENIACommunicationConfig).Children().Count());
            Assert.Equal(_f.Space.VELRENIARoot().Id, loaded.VELRENIARoot().Id);

            // Changes made to the loaded space, a new channel and a new serial number, must reach
            // the file without any explicit save.
            IObjectBase channel = loaded.AddObject(loaded.VELRENIARoot().ServerObject(), 500017);
            agent[PropertyType.SerialNumber].Value = "500006000043";
            AddressSpace again = Load();
            // Both changes are read back from a second, independent load of the same file.
            Assert.Equal(500017, again.ObjectById(channel.Id).Definition.ID);
            Assert.Equal("500006000043", again.ObjectById(agent.Id)[PropertyType.SerialNumber].Value);
            File.Delete(copy);
        }

        [Fact]
        public void ATemplateListsTheWritableSettingsOfItsScriptObjectThatTheUserMayEdit()
        {
            // The template channel is created first, then a template object under it, whose script
            // child holds the listed properties.
            IObjectBase template = _f.Space.AddObject(_f.Space.AddObject(_f.Space.VELRENIARoot().ServerObject(), Consts.TemplatesChannelID), 601014);
            IObjectBase script = template.FindChild((TagID)VELRENIATags.ScriptDevice);
            Assert.True(template.IsTemplate());
            Assert.False(Device(0).IsTemplate());

            // The read-only version is never listed; the user password needs a user's access level.
            Assert.Equal(new[] { script[PropertyType.TimeZone], script[PropertyType.PropertyType_UserLevelAccess] }, template.TemplateProperties(null));
            // Agent 0's access level is never raised in these tests, so the user password drops
            // out and only the time zone is listed; with null, both are listed.
            Assert.Equal(new[] { script[PropertyType.TimeZone] }, template.TemplateProperties(_f.Agents[0]));
        }

        [Fact]
        public void AMonitorSlotIsChosenForAValueAndItsThresholdAndActionsAreWrittenBack()
        {
            // A monitor container added under device 0's configuration comes with its slot
            // children.
            IObjectBase monitors = _f.Space.AddObject(Device(0).FindChild(TagID.VELRENIACommunicationConfig), 500120);
            IObjectBase[] slots = monitors.Children().ToArray();
            for (int i = 0; i < slots.Length; i++)
                slots[i].Set(PropertyType.MonitorNumber, slots.Length - i);
            var energy = new ValueDefinition("CID=3;LN=1.0.1.8.0.255;Att=2");
            var actions = new[] { new ActionSet("0.0.10.0.106.255", 1, "0.0.10.0.106.255", 2) };
            var helpers = new RegisterMonitorHelpers(monitors, v => actions);

            // All slots are free: the lowest monitor number wins, unless black-listed.
            Assert.Same(slots[2], helpers.FindRegisterMonitorObject(energy, new IObjectBase[0]));
            Assert.Same(slots[1], helpers.FindRegisterMonitorObject(energy, new[] { slots[2] }));

            // With these arguments the increment is 0.1, so a threshold of 230.04 reads back as
            // 230.0, rounded to the increment.
            var wrapper = new RegisterMonitorWrapper((IObject)slots[1], energy, GuruxDLMS2.DLMS_DATA_TYPE.UINT16, -1, actions);
            Assert.False(wrapper.Enabled);
            wrapper.SetThreshold(0, 230.04);
            wrapper.Enabled = true;
            wrapper.Apply();
            Assert.Equal(0.1, wrapper.Increment, 10);
            Assert.Equal(230.0, wrapper.Threshold(0), 6);
            Assert.True(new RegisterMonitor(slots[1]).Enabled);
            // A slot already configured for this value is returned even when it is black-listed.
            Assert.Same(slots[1], helpers.FindRegisterMonitorObject(energy, new[] { slots[1] }));

            // Disabled through the properties: the wrapper follows, and the slot is kept for the value.
            var stored = new RegisterMonitorEx(slots[1][PropertyType.MonitoredValue], slots[1][PropertyType.Thresholds], slots[1][PropertyType.Actions]);
            Assert.Equal(230.0, stored.GetThreshold(0, wrapper.Increment), 6);
            stored.ResetActions();
            // Emptying the actions and saving is what disables the monitor here.
            stored.SaveToProperties();
            Assert.False(wrapper.Enabled);
            Assert.Same(slots[1], helpers.FindConfiguredDisabledRegisterMonitorObject(energy, new IObjectBase[0]));
            // The disabled slot still keeps its value, so both searches return it ahead of any
            // free slot.
            Assert.Same(slots[1], helpers.FindRegisterMonitorObject(energy, new IObjectBase[0]));
        }

        [Fact]
        public void TheSerialNumberBringsTheInterfacesAndRelayScriptsInStepWithTheDeviceCode()
        {
            string codes = Path.GetTempFileName();
            File.WriteAllText(codes, "<ArrayOfDeviceCodeInfo><DeviceCodeInfo><HasPLC>true</HasPLC><RelayCount>1</RelayCount><HopeCode>123456</HopeCode></DeviceCodeInfo></ArrayOfDeviceCodeInfo>");
            // The file can be deleted right after Init, since the setting of the serial number
            // below still works without it.
            HopeToDevice.Init(codes);
            File.Delete(codes);
            IObjectBase config = Device(0).FindChild(TagID.VELRENIACommunicationConfig);
            IObjectBase interfaces = config.FindChild(TagID.VELRENIAConfigInterfaces);
            Assert.Empty(interfaces.Children());

            // The serial begins with the listed HopeCode, so setting it adds the PLC interface and
            // a factory script.
            _f.Agents[0].Set(PropertyType.SerialNumber, "123456000001");
            Assert.True(interfaces.Children().Single().CheckTag(TagIDs.Config.InterfacePLC));
            Assert.NotNull(config.FindChild(TagIDs.Config.FactoryScript).FindChild(TagIDs.Dict.ScriptArch1));

            // The codes the configurator ships say a МИР С-04 has neither.
            HopeToDevice.Init(Path.Combine(Path.GetDirectoryName(new Uri(typeof(HopeToDevice).Assembly.CodeBase).LocalPath),
                VELRENIA.Model.Properties.Settings.Default.DictionariesFolder, "HopeToDevice.xml"));
            // After re-initialising from the codes file in the model assembly's dictionaries
            // folder, this serial removes both the interface and the factory script; the global
            // codes are restored for later tests too.
            _f.Agents[0].Set(PropertyType.SerialNumber, "500006000001");
            Assert.Empty(interfaces.Children());
            Assert.Null(config.FindChild(TagIDs.Config.FactoryScript));
        }

        [Fact]
        public void AChannelIsClonedWithItsMetersAndTheirSettings()
        {
            TimeZone(1).Set(240, DateTime.Now, Quality.Good);
            IObjectBase clone = _f.Space.AddChannelClone(_f.Space.VELRENIARoot().ServerObject(), _f.Channel, true);

            // Only agent children are counted, since the clone may hold other children.
            IObjectBase[] agents = clone.Children().Where(c => c.IsAgent()).ToArray();
            Assert.Equal(500019, clone.Definition.ID);
            Assert.NotEqual(_f.Channel.GetNumber(), clone.GetNumber());
            Assert.Equal(3, agents.Length);
            // The clone's devices are new objects, yet device 1's time zone of 240 is copied into
            // its clone.
            Assert.DoesNotContain(agents[1].DeviceForAgent(), _f.Agents.Select(a => a.DeviceForAgent()));
            Assert.Equal(240, agents[1].DeviceForAgent().PropertyWithDLMSCode("CID=8;LN=0.0.1.0.0.255;Att=3", true).Value);
        }
    }
}
