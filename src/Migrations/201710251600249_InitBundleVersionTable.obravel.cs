/*
 * Fills BundleVersions with one placeholder row per version number found in BundleItems, ahead of
 * a foreign key between the two tables. The maximum Version is read at once over a separate Npgsql
 * connection, while Sql statements are queued and run after Up returns.
 */
namespace Obravel.Bundles.DAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using Npgsql;
    using System.Configuration;
    using Obravel.Common;

    public partial class InitBundleVersionTable : DbMigration
    {
        public override void Up()
        {
            Sql("DELETE FROM dbo.\"BundleItems\" WHERE \"Version\"= 0;");
            object maxVersion = null;
            try
            {
                using (var conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["BundleEntities"].ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new NpgsqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "SELECT MAX(\"Version\") FROM dbo.\"BundleItems\"";

                        maxVersion = cmd.ExecuteScalar();
                    }
                    conn.Close();
                }

            }
            catch
            {
                maxVersion = null;
            }
            // A failed query, an empty table or a null maximum leaves BundleVersions unchanged.
            if (maxVersion == null || maxVersion is DBNull)
            {
                return;
            }
            int max = Convert.ToInt32(maxVersion);
            int date = CustomDate.Now;
            for (int i = 1; i <= max; i++)
            {
                // With max 3, three rows are inserted, each with an empty user id, the same
                // Created value and an empty reason.
                Sql($"Insert into dbo.\"BundleVersions\"(\"UserId\", \"Created\",\"Reason\") values ('{Guid.Empty}', {date},'');");
            }
        }
        
        public override void Down()
        {
            Sql("TRUNCATE TABLE dbo.\"BundleVersions\";");
        }
    }
}
