using System;
using System.Globalization;
using System.IO;
using System.Threading;
using SqlServerStandIn;
using TelroLor;
using Xunit;

// PVStatic holds the one application object, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// A fresh database in the SQL Server stand-in, with the schema of 001_TelroLor/sql, and a
    /// PVDBManager connected to it as the program's PVStatic.Aplikace.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly TdsServer Server;
        public readonly PVDBManager Manager;
        public readonly string Folder;

        public StandIn()
        {
            CultureInfo cz = new CultureInfo("cs-CZ");
            Thread.CurrentThread.CurrentCulture = cz;
            CultureInfo.DefaultThreadCurrentCulture = cz;
            Folder = TestDir.New();
            Server = new TdsServer(0, Path.Combine(Folder, "kin.db"), SchemaScript);
            Server.Start();
            Manager = Connect();
            PVStatic.Aplikace = new PVKernel.PVApplication(Manager);
            Setting("Server", ServerName);
        }

        private const System.Reflection.BindingFlags Hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
        private static readonly System.Reflection.FieldInfo ConfigSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", Hidden);
        // Mono's configuration system as it reads the test's App.config; once System.Web is
        // loaded (HttpUtility) Mono puts its web configuration system, which does not, in its place.
        private static readonly object ClientConfigSystem = System.Configuration.ConfigurationManager.AppSettings != null ? ConfigSystem.GetValue(null) : null;

        /// <summary>
        /// Sets one appSettings value of the test's configuration for this run, in the
        /// configuration that Mono's System.Configuration has loaded.
        /// </summary>
        public static void Setting(string key, string value)
        {
            ConfigSystem.SetValue(null, ClientConfigSystem);
            var config = (System.Configuration.Configuration)ClientConfigSystem.GetType().GetProperty("Configuration", Hidden).GetValue(ClientConfigSystem, null);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        public string ServerName { get { return "127.0.0.1," + Server.Port; } }

        public PVDBManager Connect()
        {
            PVDBManager manager = new PVDBManager();
            Assert.True(manager.CreateConnection(ServerName, "KIN", "sa", "heslo"));
            return manager;
        }

        public static string SchemaScript
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "001_TelroLor", "sql", "schema.sql")))
                    dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "001_TelroLor", "sql", "schema.sql");
            }
        }

        public object Scalar(string sql)
        {
            return Manager.ExecuteScalar(sql);
        }

        public void Dispose()
        {
            PVStatic.Aplikace = null;
            Server.Dispose();
            // a later stand-in may get the same port: no pooled connection may lead to this one
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }
    }
}
