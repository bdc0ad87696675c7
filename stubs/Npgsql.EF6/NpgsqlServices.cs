// Stand-in for the EF6 PostgreSQL provider's services, which no registry here serves: a caller's config
// names this type for the invariant name "Npgsql".
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;

namespace Npgsql.EF6
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();
        internal static readonly DbProviderManifest Manifest = new NpgsqlManifest();

        private NpgsqlServices()
        {
            // EF looks the ADO.NET factory up by invariant name, which .NET 10 reads from no config.
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new NpgsqlMigrationSqlGenerator(), "Npgsql"));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(new NpgsqlParameter { ParameterName = parameter.Key });
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Every connection gets the fixed token PostgreSQL here, where Npgsql's provider
            // derives the token from the connection's server version.
            return "PostgreSQL";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return Manifest;
        }
    }

    internal class NpgsqlManifest : DbXmlEnabledProviderManifest
    {
        private const string Xml = @"<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest""><Types>
<Type Name=""int2"" PrimitiveTypeKind=""Byte"" />
<Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
<Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
<Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
<Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
<Type Name=""text"" PrimitiveTypeKind=""String""><FacetDescriptions><MaxLength Minimum=""1"" Maximum=""1073741823"" /><Unicode DefaultValue=""true"" Constant=""true"" /><FixedLength DefaultValue=""false"" Constant=""true"" /></FacetDescriptions></Type>
<Type Name=""bytea"" PrimitiveTypeKind=""Binary""><FacetDescriptions><MaxLength Minimum=""1"" Maximum=""1073741823"" /><FixedLength DefaultValue=""false"" Constant=""true"" /></FacetDescriptions></Type>
</Types></ProviderManifest>";

        public NpgsqlManifest()
            : base(System.Xml.XmlReader.Create(new System.IO.StringReader(Xml)))
        { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            foreach (var type in GetStoreTypes())
                if (type.PrimitiveTypeKind == kind)
                    return TypeUsage.CreateDefaultTypeUsage(type);
            throw new NotSupportedException(kind.ToString());
        }

        protected override System.Xml.XmlReader GetDbInformation(string informationType)
        {
            // Every information type gives null in this stub, while Npgsql's manifest returns the
            // store schema definition and mapping XML for them.
            return null;
        }
    }
}
