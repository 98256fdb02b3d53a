// Stand-in for the iikoFront till program: loads a plugin and plays the till from commands on standard input.
// Usage: mono FrontHost.exe --data <front.json> --dir <work folder> --plugin <FensaRix.dll>
using System;
using System.Collections.Generic;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];

            if (!options.TryGetValue("--data", out var data) || !options.TryGetValue("--dir", out var dir) ||
                !options.TryGetValue("--plugin", out var plugin))
            {
                Console.Error.WriteLine("Usage: FrontHost.exe --data <front.json> --dir <work folder> --plugin <plugin.dll>");
                return 2;
            }

            return new Host(data, System.IO.Path.GetFullPath(dir), plugin).Run(Console.In, Console.Out);
        }
    }
}
