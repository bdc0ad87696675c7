/*
 * Applies and reverts no schema changes; running it only records the migration as applied.
 */
namespace Obravel.Bundles.DAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Revert : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
