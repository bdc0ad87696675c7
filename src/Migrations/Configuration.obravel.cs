/*
 * Migration settings for BundleItemContext: schema changes come only from explicit migration
 * classes, and seeding adds no data.
 */
using System.Data.Entity.Migrations;

namespace Obravel.Bundles.DAL.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<BundleItemContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(BundleItemContext context)
        {
        }
    }
}
