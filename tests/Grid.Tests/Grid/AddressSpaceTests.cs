using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;
using Xunit;

namespace Grid.Tests.AddressSpaces
{
    public class AddressSpaceTests
    {
        /// <summary>A serial-number property type, as the dictionary gives it.</summary>
        private class SerialNumberDefinition : OPCBase.PropertyDefinition, IPropertyDefinition
        {
            public SerialNumberDefinition()
                : base(987, 987, "Серийный номер", "", PropertyType.SerialNumber, typeof(string), PropertyValueType.String,
                    "", PropertyValueCategory.String, null, null, null, OPCBase.AccessRight.ReadWrite)
            {
            }

            IEnumerable<IProtocolSpecification> IPropertyDefinition.ProtocolSpecifications => new IProtocolSpecification[0];
            string IPropertyDefinition.ProtocolSpecification(string protocol) => "";
            bool IPropertyDefinition.LinkedWithEnum() => false;
            bool IPropertyDefinition.IsNumberic() => false;
            string IPropertyDefinition.RegularExpression() => "";
            int IPropertyDefinition.MinLength() => 0;
            int IPropertyDefinition.MaxLength() => 32;
            bool IPropertyDefinition.CheckTag(TagID tag) => false;
        }

        private class Definition : IObjectDefinition
        {
            public int ID { get; set; }
            public string Name => "Объект " + ID;
            public string PrintName => Name;
            public ObjectType Type => ObjectType.Device;
            public IObjectSubtypeDefinition SubType => null;
            public OPCBase.IObjectDefinition OPCObject => null;
            public OPCBase.IObjectDefinition OPCParentObject => null;
            public int? OPCNumber => null;
            public IEnumerable<IPropertyDefinition> Properties { get; } = new IPropertyDefinition[] { new SerialNumberDefinition() };
            public IEnumerable<IPropertyDefinition> PropertiesStatic => Properties;
            public IEnumerable<ITag> Tags => new ITag[0];
            public IEnumerable<IObjectRelation> Relations => new IObjectRelation[0];
        }

        private class ObjectFactory : IObjectFactory
        {
            public IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source)
            {
                return new Object(new SlimSyncFactory(), ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition, source);
            }
        }

        private static AddressSpace NewSpace()
        {
            return new AddressSpaceInMemory(null, new ObjectFactory(), new PropertyFactory());
        }

        [Fact]
        public void PropertySetKeepsValueTimestampAndQualityAndRaisesTheEventsOfBothGenerations()
        {
            AddressSpace space = NewSpace();
            IObjectBase meter = space.AddObject(null, new Definition { ID = 500006 });
            IPropertyBase serial = meter[PropertyType.SerialNumber];
            var changed = new List<PropertyBaseChangedEventArg>();
            var valueChanged = new List<PropertyValueChangedArg>();
            var spaceChanged = new List<PropertyBaseChangedEventArg>();
            serial.Changed += (s, e) => changed.Add(e);
            ((IProperty)serial).ValueChanged += (s, e) => valueChanged.Add(e);
            space.PropertyChanged += (s, e) => spaceChanged.Add(e);

            var time = new DateTime(2024, 3, 1, 12, 0, 0);
            serial.Set("011234567", time, Quality.Historical);

            Assert.Equal("011234567", serial.Get<string>(null));
            Assert.Equal(time, serial.Timestamp);
            Assert.Equal(Quality.Historical, serial.Quality);
            Assert.Same(meter, ((IProperty)serial).Owner);
            Assert.True(changed.Single().ValueChanged);
            Assert.Equal("011234567", valueChanged.Single().NewValue);
            Assert.Same(serial, spaceChanged.Single().Property);

            // Only the quality changes: Changed tells so, the value's own event stays silent.
            serial.Set("011234567", time, Quality.Bad);
            Assert.False(changed.Last().ValueChanged);
            Assert.Single(valueChanged);
            Assert.Equal(2, spaceChanged.Count);
        }

        [Fact]
        public void LinkRaisesLinkCreatedAndAppearsOnBothEndsUntilRemoved()
        {
            AddressSpace space = NewSpace();
            IObjectBase agent = space.AddObject(null, new Definition { ID = 500004 });
            IObjectBase meter = space.AddObject(null, new Definition { ID = 500006 });
            var created = new List<ILinkBase>();
            var createdOld = new List<LinkCreatedArg>();
            var removed = new List<ILinkBase>();
            space.LinkCreated += (s, e) => created.Add(e.Link);
            ((IAddressSpaceEventsOld)space).LinkCreated += (s, e) => createdOld.Add(e);
            space.LinkRemoved += (s, e) => removed.Add(e.Link);

            space.AddLink(agent, meter, Relation.OwnedByAgent);

            ILinkBase link = created.Single();
            Assert.Same(link, createdOld.Single().Link);
            Assert.Equal(Source.Проводник, createdOld.Single().Source);
            Assert.Same(link, agent.Links.Single());
            Assert.Same(link, meter.IncomingLinks.Single());
            Assert.Same(meter, ((IObject)agent).Children.Single());
            Assert.Same(agent, ((IObject)meter).Owners.Single());
            Assert.Null(((IObject)meter).Parent);

            ((IObject)meter).RemoveOwner((IObject)agent);
            Assert.Same(link, removed.Single());
            Assert.True(((ILink)link).IsDeleted());
            Assert.Empty(agent.Links);
            Assert.Empty(((IObject)meter).Owners);
        }

        [Fact]
        public void RemoveObjectRemovesWhatWasInsertedUnderIt()
        {
            AddressSpace space = NewSpace();
            IObjectBase channel = space.AddObject(null, new Definition { ID = 500019 });
            IObjectBase agent = space.AddObject(channel, new Definition { ID = 500004 });
            IObjectBase meter = space.AddObject(null, new Definition { ID = 500006 });
            space.AddLink(agent, meter, Relation.OwnedByAgent);
            var events = new List<string>();
            ((IAddressSpaceEventsOld)space).BeforeObjectDelete += (s, e) => events.Add("before " + e.Object.Name);
            ((IAddressSpaceEventsOld)space).ObjectRemoved += (s, e) => events.Add("old " + e.Object.Name);
            space.ObjectRemoved += (s, e) => events.Add("removed " + e.Object.Name);

            space.RemoveObject(channel);

            Assert.Equal(new[] { "before Объект 500019", "before Объект 500004", "removed Объект 500004", "old Объект 500004",
                "removed Объект 500019", "old Объект 500019" }, events);
            Assert.Null(space.ObjectById(agent.Id));
            Assert.Same(meter, space.ObjectById(meter.Id));
            Assert.Empty(meter.IncomingLinks);
            Assert.Equal(new[] { meter }, space.Roots);
        }
    }
}
