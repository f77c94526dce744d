/*
 * Builds an in-memory address space from the shipped dictionary and checks three behaviours. A
 * property Set updates value, timestamp and quality and raises the property, value and space
 * events. A link shows on both objects and raises both event generations until its owner is
 * removed. Removing an object removes what was inserted under it, while a linked root survives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thread.Utils;
using Xunit;

namespace Grid.Tests.AddressSpaces
{
    public class AddressSpaceTests
    {
        /// <summary>
        /// Every object gets a fresh id and handle from ObjectIdGenerator, plus its own
        /// SlimSyncFactory.
        /// </summary>
        internal class ObjectFactory : IObjectFactory
        {
            public IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source)
            {
                return new Object(new SlimSyncFactory(), ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition, source);
            }
        }

        private static AddressSpace NewSpace()
        {
            // The dictionary is loaded before the space is built on it; the tests then create
            // objects by definition ids such as 500006.
            var dictionary = new Dictionary();
            dictionary.Load();
            return new AddressSpaceInMemory(dictionary, new ObjectFactory(), new PropertyFactory());
        }

        [Fact]
        public void PropertySetKeepsValueTimestampAndQualityAndRaisesTheEventsOfBothGenerations()
        {
            AddressSpace space = NewSpace();
            // A null parent makes the meter a root of the space, as the Roots check in the last
            // test shows.
            IObjectBase meter = space.AddObject(null, 500006);
            IPropertyBase activation = meter[PropertyType.TariffActivationTime];
            var changed = new List<PropertyBaseChangedEventArg>();
            var valueChanged = new List<PropertyValueChangedArg>();
            var spaceChanged = new List<PropertyBaseChangedEventArg>();
            activation.Changed += (s, e) => changed.Add(e);
            ((IProperty)activation).ValueChanged += (s, e) => valueChanged.Add(e);
            space.PropertyChanged += (s, e) => spaceChanged.Add(e);

            var time = new DateTime(2024, 3, 1, 12, 0, 0);
            var value = new DateTime(2024, 4, 1);
            // The first Set changes the value, so each of the three handlers gets exactly one
            // event, as the Single calls below require.
            activation.Set(value, time, Quality.Historical);

            Assert.Equal(value, activation.Get<DateTime>(default(DateTime)));
            Assert.Equal(time, activation.Timestamp);
            Assert.Equal(Quality.Historical, activation.Quality);
            Assert.Same(meter, ((IProperty)activation).Owner);
            Assert.True(changed.Single().ValueChanged);
            Assert.Equal(value, valueChanged.Single().NewValue);
            Assert.Same(activation, spaceChanged.Single().Property);

            // Only the quality changes: Changed tells so, the value's own event stays silent.
            activation.Set(value, time, Quality.Bad);
            Assert.False(changed.Last().ValueChanged);
            Assert.Single(valueChanged);
            // The space-level event still fires for a quality-only change, so its count reaches
            // two.
            Assert.Equal(2, spaceChanged.Count);
        }

        [Fact]
        public void LinkRaisesLinkCreatedAndAppearsOnBothEndsUntilRemoved()
        {
            AddressSpace space = NewSpace();
            IObjectBase agent = space.AddObject(null, 500004);
            IObjectBase meter = space.AddObject(null, 500006);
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
            // Ownership through an OwnedByAgent link fills Owners and Children but leaves Parent
            // null.
            Assert.Null(((IObject)meter).Parent);

            ((IObject)meter).RemoveOwner((IObject)agent);
            // RemoveOwner deletes the link object itself: LinkRemoved reports the same instance,
            // which then reports IsDeleted, and both ends lose it.
            Assert.Same(link, removed.Single());
            Assert.True(((ILink)link).IsDeleted());
            Assert.Empty(agent.Links);
            Assert.Empty(((IObject)meter).Owners);
        }

        [Fact]
        public void RemoveObjectRemovesWhatWasInsertedUnderIt()
        {
            AddressSpace space = NewSpace();
            IObjectBase channel = space.AddObject(null, 500019);
            IObjectBase agent = space.AddObject(channel, 500004);
            IObjectBase meter = space.AddObject(null, 500006);
            space.AddLink(agent, meter, Relation.OwnedByAgent);
            var events = new List<string>();
            ((IAddressSpaceEventsOld)space).BeforeObjectDelete += (s, e) => events.Add("before " + e.Object.Name);
            ((IAddressSpaceEventsOld)space).ObjectRemoved += (s, e) => events.Add("old " + e.Object.Name);
            space.ObjectRemoved += (s, e) => events.Add("removed " + e.Object.Name);

            // The agent was inserted under the channel, so it goes with it; the meter was only
            // linked, so it stays and loses its incoming link.
            space.RemoveObject(channel);

            // Both BeforeObjectDelete events come first, parent then child; removal then runs
            // child before parent, each time raising the new ObjectRemoved before the old one.
            Assert.Equal(new[] { "before Канал RS-232", "before МИР С-04", "removed МИР С-04", "old МИР С-04",
                "removed Канал RS-232", "old Канал RS-232" }, events);
            Assert.Null(space.ObjectById(agent.Id));
            Assert.Same(meter, space.ObjectById(meter.Id));
            Assert.Empty(meter.IncomingLinks);
            Assert.Equal(new[] { meter }, space.Roots);
        }
    }
}
