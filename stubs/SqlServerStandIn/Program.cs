// Stand-in for SQL Server (not SQL Server): a TDS 7.4 server on 127.0.0.1 that hands every
// statement to SQLite. Usage: SqlServerStandIn PORT DATABASEFILE [SCRIPT...]
using System;
using System.Linq;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("SqlServerStandIn PORT DATABASEFILE [SCRIPT...]");
                return -1;
            }
            using (TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args.Skip(2).ToArray()))
            {
                server.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port + ", database " + args[1]);
                Console.WriteLine("Press Enter to stop.");
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
