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
        }
    }
}
