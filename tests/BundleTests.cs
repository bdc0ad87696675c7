/*
 * Integration tests for the bundle data layer, run against the PostgreSQL database named by the
 * BundleEntities connection string. xUnit builds a new instance per test, so the constructor
 * rebuilds the dbo schema before each one, and the id assertions rely on that fresh start. Sql
 * seeds and checks rows with raw statements beside the EF contexts, and Release makes and saves a
 * release for tests that need one.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using Obravel.Bundles.DAL.Migrations;
using Obravel.Bundles.DAL.Models;
using Obravel.Bundles.DAL.Service;
using Obravel.Common;
using Xunit;

// The tests share one database, and the services keep static caches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obravel.Bundles.DAL.Tests
{
    public class BundleTests
    {
        /// <summary>
        /// Seeds one platform-1 item for each v from $1 to $2 inclusive, named 'a' followed by v
        /// and in release v; for example 1, 2 gives a1 in release 1 and a2 in release 2.
        /// </summary>
        private const string InsertItems = "INSERT INTO dbo.\"BundleItems\" (\"Platform\", \"Name\", \"Version\", \"ChangedAt\") SELECT 1, 'a' || v, v, 0 FROM generate_series($1, $2) v";
        /// <summary>
        /// Random per run, so the userId query in ReleasesAreFoundByIdUserTimeAndReason tells
        /// Release's releases from the one made with another user.
        /// </summary>
        private static readonly Guid User = Guid.NewGuid();

        public BundleTests()
        {
            // CASCADE removes every table in dbo; schema.sql is read relative to the working
            // directory.
            Sql("DROP SCHEMA IF EXISTS dbo CASCADE;" + File.ReadAllText("schema.sql"));
        }

        /// <summary>
        /// Opens a new connection for each call and gives the first column of the first row, or
        /// null when there is none; the parameters carry no names, so they bind in order to $1, $2
        /// and so on.
        /// </summary>
        private static object Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["BundleEntities"].ConnectionString))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                foreach (var value in values)
                    command.Parameters.Add(new NpgsqlParameter { Value = value });
                return command.ExecuteScalar();
            }
        }

        private static BundleVersion Release(BundleItemContext context, string reason = "r")
        {
            var version = BundleVersionService.Create(context, User, reason);
            context.SaveChanges();
            return version;
        }

        [Fact]
        public void RunMigrationsBringsTheDatabaseUpToDateOnce()
        {
            // Four items in releases 0 to 3 exist before migrating; after both runs the assertions
            // expect three releases, 1 to 3, and three items in them.
            Sql(InsertItems, 0, 3);
            Migrate.RunMigrations();
            Migrate.RunMigrations();
            using (var context = new BundleItemContext())
            {
                Assert.Equal(new[] { 1, 2, 3 }, context.BundleVersions.Select(v => v.Id).AsEnumerable().OrderBy(id => id));
                Assert.Equal(new[] { 1, 2, 3 }, context.BundleItems.Select(i => i.Version).AsEnumerable().OrderBy(v => v));
            }
            // count(*) is bigint in PostgreSQL, so the scalar is a long.
            Assert.Equal(3L, Sql("SELECT count(*) FROM dbo.\"__MigrationHistory\""));
        }

        [Fact]
        public void RunMigrationsAddsNoReleaseForNoItems()
        {
            Migrate.RunMigrations();
            Assert.Equal(0L, Sql("SELECT count(*) FROM dbo.\"BundleVersions\""));
        }

        [Fact]
        public void MigratedForeignKeyRefusesUnknownReleasesAndCascadesDeletes()
        {
            Sql(InsertItems, 1, 2);
            Migrate.RunMigrations();
            // The foreign key now exists, so an item in release 9, which was never created, is
            // refused.
            Assert.Throws<PostgresException>(() => Sql(InsertItems, 9, 9));
            // Deleting release 1 cascades to a1, leaving only a2.
            Sql("DELETE FROM dbo.\"BundleVersions\" WHERE \"Id\" = $1", 1);
            Assert.Equal("a2", Sql("SELECT string_agg(\"Name\", ',') FROM dbo.\"BundleItems\""));
        }

        [Fact]
        public void ContextsOpenEachWayAndLoadNavigationLazily()
        {
            using (var context = new BundleItemContext())
            {
                BundleItemService.Create(context, 1, "a", "c", null, "p", Release(context));
                context.SaveChanges();
            }
            // Opens the context by connection string name and through the factory; each must load
            // the saved item and reach its release only through navigation.
            foreach (var context in new[] { new BundleItemContext("BundleEntities"), BundleItemContext.Create() })
                using (context)
                {
                    var item = context.BundleItems.Single();
                    Assert.Equal("r", item.BundleVersions.Reason);
                    // Same instance, since within one context EF hands back the entity it already
                    // tracks.
                    Assert.Same(item, item.BundleVersions.BundleItems.Single());
                }
        }

        [Fact]
        public void EachThreadKeepsItsOwnContextUntilDisposed()
        {
            var current = BundleServer.BundleItemContextCurrent();
            Assert.Same(current, BundleServer.BundleItemContextCurrent());
            BundleItemContext other = null;
            // Another thread must get its own context, and disposes it so nothing is left on that
            // thread.
            var thread = new Thread(() => { other = BundleServer.BundleItemContextCurrent(); BundleServer.BundleItemContextDispose(); });
            thread.Start();
            thread.Join();
            Assert.NotSame(current, other);
            BundleServer.BundleItemContextDispose();
            // After Dispose the next call on this thread makes a fresh context, which the final
            // Dispose clears for later tests.
            Assert.NotSame(current, BundleServer.BundleItemContextCurrent());
            BundleServer.BundleItemContextDispose();
        }

        [Fact]
        public void CreateStampsTheReleaseAndTheDatabaseGivesItsId()
        {
            var before = CustomDate.Now;
            using (var context = new BundleItemContext())
            {
                var version = Release(context, "first");
                // Id 1 because the schema was rebuilt for this test; Created must fall within the
                // CustomDate.Now seconds taken around the call.
                Assert.Equal(1, version.Id);
                Assert.InRange(version.Created, before, CustomDate.Now);
            }
            Assert.Equal("first", Sql("SELECT \"Reason\" FROM dbo.\"BundleVersions\" WHERE \"Id\" = $1", 1));
        }

        [Fact]
        public void ReleasesAreFoundByIdUserTimeAndReason()
        {
            using (var context = new BundleItemContext())
            {
                var first = Release(context, "a");
                var second = BundleVersionService.Create(context, Guid.NewGuid(), "b");
                // With the first release at T and the second at T+10, filtering by created T below
                // keeps only the second.
                second.Created = first.Created + 10;
                context.SaveChanges();
                Assert.Equal("b", BundleVersionService.Find(context, second.Id).Reason);
                Assert.Null(BundleVersionService.Find(context, 9));
                Assert.Same(first, BundleVersionService.LastOrDefault(context, first.Id));
                Assert.True(BundleVersionService.Any(context, first.Id));
                Assert.False(BundleVersionService.Any(context, 9));
                Assert.Equal(second.Id, BundleVersionService.GetVersion(context));
                Assert.Equal(2, BundleVersionService.Query(context).Count());
                Assert.Equal(first.Id, BundleVersionService.Query(context, userId: User).Single().Id);
                Assert.Equal(second.Id, BundleVersionService.Query(context, created: first.Created).Single().Id);
                Assert.Equal(second.Id, BundleVersionService.Query(context, reason: "b").Single().Id);
            }
        }

        [Fact]
        public void GetVersionKeepsTheNewestReleaseForTheCacheTime()
        {
            // Only the first call sets the cache time.
            BundleServer.Initialize(1);
            BundleServer.Initialize(3600);
            try
            {
                var context = BundleServer.BundleItemContextCurrent();
                var first = Release(context).Id;
                Assert.Equal(first, BundleVersionService.GetVersion());
                var newer = Release(context).Id;
                // The newer release is saved, yet the cached value is still returned within the
                // one-second cache time.
                Assert.Equal(first, BundleVersionService.GetVersion());
                // Sleeping 2.1 seconds outlasts the cache, so the next call sees the newer
                // release.
                Thread.Sleep(2100);
                Assert.Equal(newer, BundleVersionService.GetVersion());
            }
            finally
            {
                // Disposes this thread's context even when an assertion fails, so later tests get
                // a new one.
                BundleServer.BundleItemContextDispose();
            }
        }

        [Fact]
        public void UpdateOrCreateAddsNewAndChangedAssetsOnly()
        {
            using (var context = new BundleItemContext())
            {
                var first = Release(context);
                Assert.NotNull(BundleItemService.UpdateOrCreate(context, 1, "a", "crc1", "m", "p", first));
                context.SaveChanges();
                var second = Release(context);
                // Same platform, name and crc in a later release gives null and adds nothing.
                Assert.Null(BundleItemService.UpdateOrCreate(context, 1, "a", "crc1", "m", "p", second));
                // A changed crc adds a new row in the second release; line's check below shows the
                // first row is kept as it was.
                var changed = BundleItemService.UpdateOrCreate(context, 1, "a", "crc2", "m", "p", second);
                context.SaveChanges();
                Assert.Equal(second.Id, changed.Version);
            }
            Assert.Equal("1:crc1,2:crc2", Sql("SELECT string_agg(\"Version\" || ':' || \"Crc\", ',' ORDER BY \"Version\") FROM dbo.\"BundleItems\""));
        }

        [Fact]
        public void ItemTakesTheIdOfAReleaseSavedWithIt()
        {
            using (var context = new BundleItemContext())
            {
                Release(context);
                // The second release is created unsaved and saved together with the item; the
                // item's Version must come out as the id the database gives it, 2 after the first
                // release's 1.
                var item = BundleItemService.Create(context, 2, "b", "c", null, "p", BundleVersionService.Create(context, User, "with item"));
                context.SaveChanges();
                Assert.Equal(2, item.Version);
            }
            Assert.Equal(2, Sql("SELECT \"Version\" FROM dbo.\"BundleItems\""));
        }

        [Fact]
        public void ItemsAreFoundByPlatformNameAndVersion()
        {
            using (var context = new BundleItemContext())
            {
                var first = Release(context);
                var second = Release(context);
                BundleItemService.Create(context, 1, "a", "c", null, "p", first);
                BundleItemService.Create(context, 1, "a", "d", null, "p", second);
                BundleItemService.Create(context, 2, "a", "c", null, "p", first);
                BundleItemService.Create(context, 1, "b", "c", null, "p", first);
                context.SaveChanges();
                // An empty name filters nothing, so all four items count.
                Assert.Equal(4, BundleItemService.Query(context, name: "").Count());
                // Each filter leaves three of the four: platform 1 drops the platform-2 item, name
                // a drops b, and the first release drops the crc d item.
                Assert.Equal(3, BundleItemService.Query(context, platformName: 1).Count());
                Assert.Equal(3, BundleItemService.Query(context, name: "a").Count());
                Assert.Equal(3, BundleItemService.Query(context, version: first.Id).Count());
                // Of the two platform-1 items named a, the one in the later release, crc d, is
                // found; no platform-2 item is named b, so null.
                Assert.Equal("d", BundleItemService.FindLast(context, 1, "a").Crc);
                Assert.Null(BundleItemService.FindLast(context, 2, "b"));
                Assert.Equal(second.Id, BundleItemService.LastVersion(context));
            }
        }

        [Fact]
        public void EmptyTablesGiveNoItemAndReleaseZero()
        {
            using (var context = new BundleItemContext())
            {
                // With empty tables FindLast gives null and both version lookups give 0 rather
                // than throwing.
                Assert.Null(BundleItemService.FindLast(context, 1, "a"));
                Assert.Equal(0, BundleItemService.LastVersion(context));
                Assert.Equal(0, BundleVersionService.GetVersion(context));
            }
        }
    }
}
