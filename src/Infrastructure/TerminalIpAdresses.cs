/*
 * Lists, as strings, the IPv4 addresses of the given network interfaces that are Ethernet or Wi-Fi
 * and operationally up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FensaRix.Infrastructure;

public static class TerminalIpAdresses
{
	public static List<string> GetIpsSupportedForConnection(NetworkInterface[] networkInterfaces)
	{
		// Order follows the input array and each interface's address list; duplicates across
		// interfaces are kept, and no match yields an empty list.
		return networkInterfaces.Where(IsWifiOrEthernet).Where(IsUp).SelectMany(GetV4IpsForNetwork)
			.ToList();
	}

	public static bool IsWifiOrEthernet(NetworkInterface n)
	{
		NetworkInterfaceType networkInterfaceType = n.NetworkInterfaceType;
		if (networkInterfaceType == NetworkInterfaceType.Ethernet || networkInterfaceType == NetworkInterfaceType.Wireless80211)
		{
			return true;
		}
		return false;
	}

	public static bool IsUp(NetworkInterface networkInterface)
	{
		return networkInterface.OperationalStatus == OperationalStatus.Up;
	}

	public static IEnumerable<string> GetV4IpsForNetwork(NetworkInterface n)
	{
		// IPv6 unicast addresses are dropped, so an adapter holding one of each contributes a
		// single string.
		return from ip in n.GetIPProperties().UnicastAddresses.Select(ip => ip.Address)
			where ip.AddressFamily == AddressFamily.InterNetwork
			select ip.ToString();
	}
}
