// Stand-in: a small EF6 provider for PostgreSQL that hands its commands on to Npgsql. It covers
// only the command trees that the back end's jobs produce; no EF6 provider for PostgreSQL is served.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using Npgsql;

namespace BackEnd.Stubs
{
    public sealed class PostgreSqlProviderServices : DbProviderServices
    {
        public static readonly PostgreSqlProviderServices Instance = new PostgreSqlProviderServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return PostgreSqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return PostgreSqlProviderManifest.Instance;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new PostgreSqlGenerator(providerManifest, command).Generate(commandTree);
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, PostgreSqlGenerator.DbTypeOf(parameter.Value)));
            }

            return CreateCommandDefinition(command);
        }
    }
}
