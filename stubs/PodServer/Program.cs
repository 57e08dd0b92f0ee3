// Stand-in for the POD server: command-line entry. Usage: PodServer [PORT] [DATAFILE]
using System;
using System.IO;
using System.Threading;

namespace PodServer
{
    public static class Program
    {
        public static void Main(string[] astrArgs)
        {
            int intPort = astrArgs.Length > 0 ? int.Parse(astrArgs[0]) : 5080;
            string strDataFile = astrArgs.Length > 1 ? Path.GetFullPath(astrArgs[1]) : Path.Combine(AppContext.BaseDirectory, "sample-data.json");

            var srvServer = new Server(intPort, strDataFile);
            srvServer.Start();
            Console.WriteLine($"POD server stand-in listening on http://127.0.0.1:{intPort}/ serving {strDataFile}");

            // Runs until the process is killed; stdin is not watched.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
