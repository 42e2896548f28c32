// Stand-in for Microsoft SQL Server, not SQL Server itself: starts the TDS server of this folder
// on 127.0.0.1:PORT over the tables in DATAFOLDER.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/SqlServer -- PORT DATAFOLDER");
                return 2;
            }

            using (TdsServer server = new TdsServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine(String.Format("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port));
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
