using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using FensaRixServer;
using FrontHost;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FensaRix.Tests;

/// <summary>
/// The plugin on the iikoFront stand-in, joined as FrontHost joins them, with the loyalty server stand-in
/// on a free loopback port. The sample data of both stand-ins; the plugin's config may be changed first.
/// </summary>
public sealed class Front : IDisposable
{
    private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

    public Front(Action<JObject> configure = null)
    {
        Folder = Path.Combine(Path.GetTempPath(), "fensarix-" + Guid.NewGuid().ToString("N"));
        Server = new LoyaltyServer(FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        Server.Start();

        var config = JObject.Parse(File.ReadAllText(Path.Combine(Data, "FensaRixConfig.json")));
        config["FensaRixApiAddress"] = Server.Url;
        configure?.Invoke(config);
        Directory.CreateDirectory(ConfigsFolder);
        File.WriteAllText(ConfigFile, config.ToString());

        Host = new Host(Path.Combine(Data, "front.json"), Folder, typeof(FensaRixPlugin).Assembly);
    }

    public string Folder { get; }

    public string ConfigsFolder => Path.Combine(Folder, "PluginConfigs", "FensaRix");

    public string ConfigFile => Path.Combine(ConfigsFolder, "FensaRixConfig.json");

    public string DataFolder => Path.Combine(Folder, "PluginData", "FensaRix");

    public LoyaltyServer Server { get; }

    public Host Host { get; }

    public string Log => File.ReadAllText(Path.Combine(Folder, "Logs", "plugin-FensaRix.log"));

    /// <summary>Starts the plugin, runs the commands as typed into FrontHost, quits; returns what FrontHost printed.</summary>
    public string Run(params string[] lines)
    {
        var output = new StringWriter();
        Host.Run(new StringReader(string.Join("\n", lines) + "\nquit\n"), output);
        return output.ToString();
    }

    /// <summary>As <see cref="Run(string[])"/>; an <see cref="Action"/> among the lines runs in-process at its turn, while the plugin is up.</summary>
    public string Run(params object[] steps)
    {
        var output = new StringWriter();
        Host.Run(new StepReader(steps.Concat(new object[] { "quit" })), output);
        return output.ToString();
    }

    public void Dispose()
    {
        Server.Dispose();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }

    private sealed class StepReader(IEnumerable<object> steps) : TextReader
    {
        private readonly IEnumerator<object> _steps = steps.GetEnumerator();

        public override string ReadLine()
        {
            while (_steps.MoveNext())
            {
                if (_steps.Current is not Action action)
                    return (string)_steps.Current;
                action();
            }

            return null;
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
