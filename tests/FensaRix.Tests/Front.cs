using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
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

    /// <summary>Starts the plugin and leaves it up, FrontHost waiting for input, until the result is disposed (quit).</summary>
    public IDisposable Up() => new Session(Host);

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

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private sealed class Session : TextReader
    {
        private readonly ManualResetEventSlim _waiting = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _quit = new ManualResetEventSlim();
        private readonly Task _run;

        public Session(Host host)
        {
            _run = Task.Run(() => host.Run(this, TextWriter.Null));
            _waiting.Wait();
        }

        public override string ReadLine()
        {
            _waiting.Set();
            _quit.Wait();
            return "quit";
        }

        protected override void Dispose(bool disposing)
        {
            _quit.Set();
            _run.Wait();
        }
    }
}
