// Stand-in for the EF6 PostgreSQL provider's migration SQL generator: the operations that this
// library's migrations and EF's migration history produce.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;

namespace Npgsql.EF6
{
    public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            return migrationOperations.Select(o => new MigrationStatement { Sql = Sql(o), SuppressTransaction = (o as SqlOperation)?.SuppressTransaction ?? false }).ToList();
        }

        private static string Sql(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation table:
                    return $"CREATE SCHEMA IF NOT EXISTS {SqlGenerator.Quote(table.Name.Split('.')[0])}; CREATE TABLE {Name(table.Name)} ("
                        + string.Join(", ", table.Columns.Select(c => SqlGenerator.Quote(c.Name) + " " + (c.StoreType ?? SqlGenerator.StoreType(c.TypeUsage)) + (c.IsNullable == false ? " NOT NULL" : "")))
                        + $", PRIMARY KEY ({Columns(table.PrimaryKey.Columns)}))";
                case AddForeignKeyOperation key:
                    return $"ALTER TABLE {Name(key.DependentTable)} ADD CONSTRAINT {SqlGenerator.Quote(key.Name)} FOREIGN KEY ({Columns(key.DependentColumns)}) REFERENCES {Name(key.PrincipalTable)} ({Columns(key.PrincipalColumns)})"
                        + (key.CascadeDelete ? " ON DELETE CASCADE" : "");
                case DropForeignKeyOperation key:
                    return $"ALTER TABLE {Name(key.DependentTable)} DROP CONSTRAINT {SqlGenerator.Quote(key.Name)}";
                case SqlOperation sql:
                    return sql.Sql;
                case HistoryOperation history:
                    // Migration statements are text only, so the history row's values are written as literals.
                    return string.Join("; ", history.CommandTrees.Select(t => new SqlGenerator(null).Generate(t)));
            }
            // Any other operation, such as dropping a table or adding a column, throws in this
            // stub, unlike Npgsql's generator, which writes SQL for them.
            throw new NotSupportedException(operation.GetType().Name);
        }

        private static string Name(string name)
        {
            return string.Join(".", name.Split('.').Select(SqlGenerator.Quote));
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(SqlGenerator.Quote));
        }
    }
}
