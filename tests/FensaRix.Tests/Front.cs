using System;
using System.Collections.Generic;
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

    private readonly Input _input = new Input();

    private readonly StringWriter _output = new StringWriter();

    private Task<string> _running;

    public Front(Action<JObject> configure = null)
    {
        // A fresh temp folder for each instance keeps one test's config, logs and plugin data away
        // from the next.
        Folder = Path.Combine(Path.GetTempPath(), "fensarix-" + Guid.NewGuid().ToString("N"));
        Server = new LoyaltyServer(FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        Server.Start();

        // The sample config gets this server's address before configure runs, so a test can still
        // change or override it.
        var config = JObject.Parse(File.ReadAllText(Path.Combine(Data, "FensaRixConfig.json")));
        config["FensaRixApiAddress"] = Server.Url;
        configure?.Invoke(config);
        Directory.CreateDirectory(ConfigsFolder);
        // The config file is written before the Host is built.
        File.WriteAllText(ConfigFile, config.ToString());

        Host = new Host(Path.Combine(Data, "front.json"), Folder, typeof(FensaRixPlugin).Assembly);
    }

    public string Folder { get; }

    public string ConfigsFolder => Path.Combine(Folder, "PluginConfigs", "FensaRix");

    public string ConfigFile => Path.Combine(ConfigsFolder, "FensaRixConfig.json");

    public string DataFolder => Path.Combine(Folder, "PluginData", "FensaRix");

    public LoyaltyServer Server { get; }

    public Host Host { get; }

    /// <summary>What the running FrontHost has printed so far.</summary>
    public string Output => _output.ToString();

    public string Log => File.ReadAllText(Path.Combine(Folder, "Logs", "plugin-FensaRix.log"));

    /// <summary>Starts the plugin and keeps FrontHost running on another thread until Quit; Type feeds it commands.</summary>
    public void Start()
    {
        _running = Task.Run(() =>
        {
            Host.Run(_input, _output);
            return _output.ToString();
        });
        // Typing no lines only waits for the first prompt, so Start returns once FrontHost is
        // ready for commands. If that takes over a minute, it throws TimeoutException.
        _input.Type(new string[0]);
    }

    /// <summary>Types the commands into the running FrontHost; returns when it asks for the next line.</summary>
    public void Type(params string[] lines) => _input.Type(lines);

    /// <summary>Quits the running FrontHost; returns what it printed.</summary>
    public string Quit()
    {
        // No wait here: after quit FrontHost stops reading, so waiting for another prompt would
        // only time out. Result then blocks until Host.Run returns.
        _input.Type(new[] { "quit" }, false);
        return _running.Result;
    }

    /// <summary>
    /// Starts the plugin, types the commands into FrontHost, quits; returns what FrontHost printed.
    /// An <see cref="Action"/> among the lines runs in-process at its turn, while the plugin is up.
    /// </summary>
    public string Run(params object[] steps)
    {
        Start();
        foreach (var step in steps)
        {
            // The previous Type returned at a prompt, so FrontHost is idle while the action runs
            // on the test thread.
            if (step is Action action)
                action();
            else
                Type((string)step);
        }

        return Quit();
    }

    public void Dispose()
    {
        // _running is null when the test never started FrontHost, and complete when Run or Quit
        // already ended it.
        if (_running?.IsCompleted == false)
            Quit();
        Server.Dispose();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }

    internal static int FreePort()
    {
        // Port 0 lets the system pick a port. The listener is stopped so the server can bind it,
        // and nothing holds the port in between.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // FrontHost's input while it runs: a read waits for a typed line; typing waits until FrontHost asks again.
    private sealed class Input : TextReader
    {
        private readonly Queue<string> _lines = new Queue<string>();
        private bool _asking;

        public override string ReadLine()
        {
            lock (_lines)
            {
                while (_lines.Count == 0)
                {
                    // Marks that FrontHost is waiting; the PulseAll wakes a Type that is waiting
                    // for this.
                    _asking = true;
                    Monitor.PulseAll(_lines);
                    Monitor.Wait(_lines);
                }

                return _lines.Dequeue();
            }
        }

        public void Type(IEnumerable<string> lines, bool wait = true)
        {
            lock (_lines)
            {
                // Cleared before the lines go in, so Type waits for a prompt that comes after they
                // are read, not for an earlier one.
                _asking = false;
                foreach (var line in lines)
                    _lines.Enqueue(line);
                Monitor.PulseAll(_lines);
                while (wait && !_asking)
                    if (!Monitor.Wait(_lines, TimeSpan.FromMinutes(1)))
                        throw new TimeoutException("FrontHost did not ask for the next line");
            }
        }
    }
}
