// Stand-in for the FensaRix loyalty server: the program around LoyaltyServer.
// mono FensaRixServer.exe --port P --data data.json  (runs until it is stopped)
using System;
using System.Threading;

namespace FensaRixServer;

internal static class Program
{
    private static void Main(string[] args)
    {
        var port = 5080;
        var dataPath = "data.json";
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
                port = int.Parse(args[i + 1]);
            else if (args[i] == "--data")
                dataPath = args[i + 1];
        }

        using var server = new LoyaltyServer(port, dataPath);
        server.Start();
        Console.WriteLine($"FensaRix server stand-in listening on {server.Url}");

        Thread.Sleep(Timeout.Infinite);
    }
}
