/*
 * Checks PluginsAddressSpaceStub against a small PluginsDictionary: a Server root, one int
 * property State with id 7, and a Line type allowed numbers 1 to 2. Objects get the lowest free
 * number until the maximum is used, and each add raises ObjectCreated. Property changes raise
 * Changed.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Grid.Tests.Libraries
{
    using OPCBase;

    public class PluginsAddressSpaceStubTests
    {
        private readonly PropertyDefinition _state = new PropertyDefinition(7, 7, "State", "", (PropertyType)0,
            typeof(int), PropertyValueType.I4, 0, default(PropertyValueCategory), null, null, null, AccessRight.ReadWrite);

        private readonly ObjectDefinition _line = new ObjectDefinition { ID = 2, Type = ObjectType.Line, Name = "Line", MinNum = 1, MaxNum = 2 };

        /// <summary>
        /// The Line type's property list gets State before Load, so objects made from it carry that
        /// property.
        /// </summary>
        private PluginsAddressSpaceStub Load()
        {
            var dictionary = new PluginsDictionary { Root = new ObjectDefinition { ID = 1, Type = ObjectType.otSystem, Name = "Server" } };
            dictionary.Properties.Add(_state);
            _line.Properties.Add(_state);
            var space = new PluginsAddressSpaceStub();
            space.Load(dictionary);
            return space;
        }

        [Fact]
        public void NumbersObjectsAndReportsEachAdd()
        {
            var space = Load();
            var created = new List<IObject>();
            space.ObjectCreated += (s, e) => created.Add(e.Object);

            Assert.Equal(1, space.GetFreeObjectNumber(space.Root, _line));
            var first = space.AddObject(space.Root, _line, "Line_1", string.Empty, true, 1);
            Assert.Equal(2, space.GetFreeObjectNumber(space.Root, _line));
            var second = space.AddObject(space.Root, _line, "Line_2", 2, new ObjectPropertyArg[0]);
            // With numbers 1 and 2 taken and MaxNum 2, no free number is left and -1 comes back.
            Assert.Equal(-1, space.GetFreeObjectNumber(space.Root, _line));

            Assert.Equal(new[] { first, second }, created);
            Assert.Same(second, space.ObjectByID(second.ID));
            Assert.Equal(_state, first.PropertyByID(7).Definition);
        }

        [Fact]
        public void SettingAValueRaisesChanged()
        {
            var space = Load();
            var property = space.AddProperty(space.AddObject(space.Root, _line, "Line_1", string.Empty, false, 1), _state, 0);
            var changes = new List<PropertyChangedArg>();
            property.Changed += (s, e) => changes.Add(e);

            property.Value = 5;
            var time = new DateTime(2024, 3, 7);
            property.Set(this, 6, time, (short)Quality.Bad, false);
            property.Set(this, 7, time, (short)Quality.Good, false, false);

            // The assignment and the first Set raise Changed; the last Set, with its extra false
            // argument, stores value 7 and Good quality but adds no event.
            Assert.Equal(new object[] { 5, 6 }, changes.ConvertAll(c => c.NewValue));
            Assert.Equal(time, changes[1].NewTimestamp);
            // The short quality passed to Set comes back unchanged in the event.
            Assert.Equal((short)Quality.Bad, changes[1].NewQuality);
            Assert.Equal(7, property.Value);
            Assert.Equal(Quality.Good, property.Quality.Type);
        }
    }
}
