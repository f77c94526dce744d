/*
 * Integration tests of the address-space storage on the PostgreSQL database that the
 * PostgresDatabase fixture creates. They cover the root objects made by CreateAddressSpace, adding
 * children with properties, property history, soft and permanent removal, updating a link's
 * coefficient, blob values and creating and dropping databases. All tests of the class share one
 * fixture database, so each test adds its own named objects and finds them through the ids
 * AddObjects writes back into the args (OutId, OutLinkId).
 */
using System;
using System.Linq;
using AddressSpaceStorage;
using AddressSpaceStorage.BLL;
using Xunit;

namespace Grid.Tests.Storage
{
    /// <summary>
    /// Shares the collection with the metering and event tests, so none of them run alongside
    /// these.
    /// </summary>
    [Collection("PostgreSQL")]
    public class AddressSpaceStorageTests : IClassFixture<PostgresDatabase>
    {
        /// <summary>
        /// The 123 ms part makes the equality checks show that stored times keep milliseconds.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 15, 10, 30, 0, 123);
        private readonly PostgresDatabase _db;

        public AddressSpaceStorageTests(PostgresDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// Adds one object of definition 50 under the parent, linked with Contains, coefficient 1
        /// and installed at T0. The args are returned so the caller can read the ids that
        /// AddObjects filled in.
        /// </summary>
        private AddObjectArgs AddChild(int parentId, string name, params PropertyArgs[] properties)
        {
            var args = new AddObjectArgs
            {
                Name = name, DefinitionId = 50, ParentId = parentId, Properties = properties,
                LinkArgs = new LinkObjectArgs { Relation = Relation.Contains, Coef = 1, TimeInstall = T0 }
            };
            _db.Storage.AddObjects(new[] { args });
            return args;
        }

        /// <summary>
        /// Looked up on each use as the root whose definition is 1.
        /// </summary>
        private int Root => _db.Storage.RootObjects().First(r => r.DefinitionId == 1).Id;

        [Fact]
        public void CreateAddressSpaceMakesTheRootsOfTheFilledTypes()
        {
            // CreateAddressSpace in the fixture made exactly these roots, and the test expects
            // root 6 to be named "Root 6".
            Assert.Equal(new[] { 1, 2, 3, 6, 7 }, _db.Storage.RootObjects().Select(r => r.DefinitionId).OrderBy(i => i));
            Assert.Equal("Root 6", _db.Storage.RootObjects().Single(r => r.DefinitionId == 6).Name);
        }

        [Fact]
        public void ObjectsLinksAndPropertiesAreReadBackWithTheirHistory()
        {
            // Property 100 keeps history, per the fixture's dictionary rows, so the update below
            // must move "first" into history.
            var child = AddChild(Root, "Meter 1", new PropertyArgs { PropertyDefinitionId = 100, Value = "first", Timestamp = T0, Quality = Quality.Good });
            _db.Storage.UpdateProperties(new[] { new UpdatePropertyArgs { ObjectId = child.OutId, PropertyTypeId = 100, Value = "second", Timestamp = T0.AddHours(1), Quality = Quality.Good } });

            var link = _db.Storage.GetLinks(Root).Single(l => l.ObjectId == child.OutId);
            Assert.Equal(child.OutLinkId, link.LinkId);
            Assert.Equal(T0, link.TimeInstall);
            Assert.Equal("Meter 1", _db.Storage.GetObjects(new[] { child.OutId }).Single().Name);
            // Only the current value, "second", is in the properties; the history holds only the
            // earlier value with its timestamp.
            var property = _db.Storage.GetProperties(child.OutId).Single();
            Assert.Equal("second", property.Value);
            var history = _db.Storage.GetObjectPropertiesHistory(child.OutId).Single();
            Assert.Equal(new object[] { "first", T0 }, new[] { history.Value, history.Timestamp });
        }

        [Fact]
        public void ObjectRemovedSoftlyIsMarkedAndOneRemovedForeverIsGoneWithItsLinksAndProperties()
        {
            var soft = AddChild(Root, "Soft");
            var hard = AddChild(Root, "Hard", new PropertyArgs { PropertyDefinitionId = 100, Value = "v", Timestamp = T0 });
            var grandChild = AddChild(hard.OutId, "Under hard");

            // Soft removal keeps the object, marked deleted at the given uninstall time. Permanent
            // removal of "Hard" must also remove the grandchild under it.
            _db.Storage.RemoveObjects(new[] { new RemoveObjectArgs { Id = soft.OutId, TimeUninstall = T0.AddDays(1) } });
            _db.Storage.RemoveObjectsForever(new[] { hard.OutId });

            var removed = _db.Storage.GetObjects(new[] { soft.OutId }).Single();
            Assert.True(removed.IsDeleted);
            Assert.Equal(T0.AddDays(1), removed.TimeDeleted);
            // Neither id is returned any more, so permanent removal also reached the object below
            // "Hard".
            Assert.Empty(_db.Storage.GetObjects(new[] { hard.OutId, grandChild.OutId }));
            Assert.DoesNotContain(_db.Storage.GetLinks(Root), l => l.ObjectId == hard.OutId);
            Assert.Empty(_db.Storage.GetProperties(hard.OutId));
        }

        [Fact]
        public void LinkHistoryIsUpdatedAndBlobsKeepTheirLatestValue()
        {
            // Property 101 is the blob type. UpdateLinksHistory is reached through the concrete
            // DbAddressSpaceStorage and changes the coefficient of the link installed at T0 to
            // 2.5.
            var child = AddChild(Root, "With blob", new PropertyArgs { PropertyDefinitionId = 101, Value = new byte[] { 1, 2 }, Timestamp = T0 });
            ((DbAddressSpaceStorage)_db.Storage).UpdateLinksHistory(new[] { new LinkObjectUpdateArgs { LinkId = child.OutLinkId, TimeInstall = T0, NewCoef = 2.5 } });
            _db.Storage.UpdateProperties(new[] { new UpdatePropertyArgs { ObjectId = child.OutId, PropertyTypeId = 101, Value = new byte[] { 3, 4, 5 }, Timestamp = T0.AddHours(1) } });

            Assert.Equal(2.5, _db.Storage.GetLinks(Root).Single(l => l.ObjectId == child.OutId).Coef);
            // Both GetProperties overloads must return the newer blob, not the first one.
            Assert.Equal(new byte[] { 3, 4, 5 }, _db.Storage.GetProperties(new[] { child.OutId }).Single().Value);
            Assert.Equal(new byte[] { 3, 4, 5 }, _db.Storage.GetProperties(child.OutId).Single().Value);
        }

        [Fact]
        public void ConfigCreatesListsAndDropsADatabase()
        {
            // A fresh name keeps runs from clashing; the config works on the server connection,
            // not on the fixture database.
            var name = "grid_test_config_" + Guid.NewGuid().ToString("N");
            var config = StorageFactory.GetAssConfig(PostgresDatabase.ServerConnectionString, EProvider.PostgreSql);
            config.CreateDatabase(name);
            Assert.Contains(name, config.DatabasesList());
            config.DropDatabase(name);
            Assert.False(config.IsDatabaseExist(name));
        }
    }
}
