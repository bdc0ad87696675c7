/*
 * Brings the database up to the latest migration using Configuration; the generic helper builds a
 * migrator, and Update runs only when some migration is still pending.
 */
namespace Obravel.Bundles.DAL.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Linq;

    public class Migrate
    {
        public static void RunMigrations()
        {
            RunMigrations<Configuration>();
        }

        protected static void RunMigrations<T>() where T : DbMigrationsConfiguration, new()
        {
            var migrator = new DbMigrator(new T());

            if (migrator.GetPendingMigrations().Any())
            {
                migrator.Update();
            }
        }
    }
}
