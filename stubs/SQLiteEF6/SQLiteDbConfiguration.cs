// Stand-in for SQL Server, which can't be had here: wires Entity Framework 6 to SQLite
// (System.Data.SQLite 2.0.4 with the System.Data.SQLite.EF6 1.0.115.5 provider). The program's
// App.config names SQLiteDbConfiguration as its codeConfigurationType; the database is made from
// the program's schema.sql, so no context creates or checks it.
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace SQLiteEF6
{
    public class SQLiteDbConfiguration : DbConfiguration
    {
        private const string ProviderName = "System.Data.SQLite";

        public SQLiteDbConfiguration()
        {
            SetProviderFactory(ProviderName, SQLiteFactory.Instance);
            SetProviderServices(ProviderName, SQLiteProviderServicesAdapter.Instance);
            SetDefaultConnectionFactory(new SqlCeConnectionFactory(ProviderName));
        }
    }

    // Runs the provider services of System.Data.SQLite.EF6 1.0.115.5 on System.Data.SQLite 2.0.4:
    // its manifest constructor calls a ParseConnectionString overload that 2.0.4 lacks, and its
    // inserts and updates check last_rows_affected(), a function that only its own native library had.
    public sealed class SQLiteProviderServicesAdapter : DbProviderServices
    {
        public static readonly SQLiteProviderServicesAdapter Instance = new SQLiteProviderServicesAdapter();

        private const BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private static readonly DbProviderServices Provider =
            (DbProviderServices)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return Provider.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            var manifestType = Provider.GetType().Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest", true);
            var manifest = RuntimeHelpers.GetUninitializedObject(manifestType);
            var manifestXml = (XmlReader)manifestType.GetMethod("GetProviderManifest", NonPublic).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(NonPublic, new[] { typeof(XmlReader) }).Invoke(manifest, new object[] { manifestXml });
            var options = SQLiteConnection.ParseConnectionString(null, manifestToken, false, true, false);
            manifestType.GetMethod("SetFromOptions", NonPublic).Invoke(manifest, new object[] { options });
            return (DbProviderManifest)manifest;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var definition = Provider.CreateCommandDefinition(providerManifest, commandTree);
            if (!(commandTree is DbInsertCommandTree) && !(commandTree is DbUpdateCommandTree)) return definition;
            var command = definition.CreateCommand();
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            return CreateCommandDefinition(command);
        }
    }
}
