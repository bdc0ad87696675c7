/*
 * Links each BundleItems Version to a BundleVersions Id with cascade delete, so deleting a version
 * row also deletes its items; Down drops that key.
 */
namespace Obravel.Bundles.DAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRelationToBundleItems : DbMigration
    {
        public override void Up()
        {
            AddForeignKey("dbo.BundleItems", "Version", "dbo.BundleVersions", "Id", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BundleItems", "Version", "dbo.BundleVersions");
        }
    }
}
