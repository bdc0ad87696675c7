/*
 * Entity Framework context exposing bundle items and their versions. The static constructor turns
 * off database initialization, so the schema is used as it stands. The parameterless constructor
 * and Create open the connection named "BundleEntities" with lazy loading on.
 */
using System.Configuration;
using System.Data.Entity;
using Obravel.Bundles.DAL.Models;

namespace Obravel.Bundles.DAL
{
    public class BundleItemContext : DbContext
    {
        static BundleItemContext()
        {
            // Passing null disables initialization for every instance of this context type.
            Database.SetInitializer<BundleItemContext>(null);
        }

        public BundleItemContext()
            : this("BundleEntities")
        { }

        public BundleItemContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
            Configuration.LazyLoadingEnabled = true;
        }

        public DbSet<BundleItem> BundleItems { get; set; }
        public DbSet<BundleVersion> BundleVersions { get; set; }


        public static BundleItemContext Create()
        {
            return new BundleItemContext();
        }

        public class Initializer : IDatabaseInitializer<BundleItemContext>
        {
            public void InitializeDatabase(BundleItemContext context)
            {
            }
        }

    }
}
