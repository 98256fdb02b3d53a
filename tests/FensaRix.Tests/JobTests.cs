using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace FensaRix.Tests;

public class JobTests
{
    [Fact]
    public void Start_registers_tokens_processors_and_buttons_and_quit_disposes()
    {
        using var front = new Front();

        var output = front.Run("wait 1");

        Assert.Contains("payment system 'FensaRix' registered", output);
        Assert.Contains("payment system 'GiftFensaRix' registered", output);
        Assert.Contains("payment system 'GiftFensaRixTopUp' registered", output);
        Assert.Contains("cheque-task processor registered", output);
        Assert.Contains("button 1 ", output);
        Assert.Contains("plugin disposed", output);
        Assert.Equal(3, front.Server.State["Registrations"].Count());
        Assert.Equal(3, front.Server.State["Discounts"]["Discounts"].Count());
        Assert.Equal(8, front.Server.State["Products"]["Products"].Count());
        Assert.Contains(front.Host.Till.Clients, x => x.CardNumber == "2001");
        // Binding works only if nothing still holds the port after Quit. A port still in use makes
        // Start throw SocketException, which fails the test.
        foreach (var port in new[] { 8110, 8115 })
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listener.Stop();
        }
    }
}
