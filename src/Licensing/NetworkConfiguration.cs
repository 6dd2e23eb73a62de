using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections;

namespace BrariRen.Licensing {
	/// <summary>
	/// Provides retrieval methods for IP stack and NIC general statistics.
	/// </summary>
	internal class NetworkConfiguration
	{
		protected const uint ErrorBufferOverflow = 111;
		protected const uint ErrorIoPending = 997;

		/// <summary>
		/// Provides a way of determining the closest interface to a given address.
		/// </summary>
		public static NetworkInterfaceInfo GetInterfaceForAddress(IPAddress address)
		{
			uint bestIndex = 0;

			// We discard the return value.
			iphlpapi.GetBestInterface((uint)address.Address, ref bestIndex);

			return NetworkInterfaceInfo.GetByIndex(bestIndex);
		}

		/// <summary>
		/// Gets whether or not DNS is enabled on this computer.
		/// </summary>
		public static bool IsDnsEnabled
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return dnsEnabled;
			}
		}

		/// <summary>
		/// Gets the IP Addresses for all Domain Name Servers known by the local interfaces.
		/// </summary>
		public static IPAddress[] DnsServers
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return dnsServerAddresses;
			}
		}

		/// <summary>
		/// Gets the name of the network this computer is attached to, such as the Internet or Intranet.
		/// </summary>
		public static string DomainName
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return domain;
			}
		}

		/// <summary>
		/// Gets the hostname of this computer, without the domain name.
		/// </summary>
		public static string HostName
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return hostName;
			}
		}

		public static int InterfaceCount
		{
			get;
		}

		public static ICollection Adapters
		{
			get;
		}

		public static ICollection Routes
		{
			get;
		}

		public static ICollection Interfaces
		{
			get;
		}

		/// <summary>
		/// Gets whether or not the address lies in the multicast range 224 to 239.
		/// </summary>
		public static bool IsReservedAddress(IPAddress address)
		{
			string text = address.ToString();
			string[] parts = text.Split(new char[] { '.' });
			int firstOctet;
			// Only the first dotted part is checked. Text without dots fails to parse as an int
			// and gives false.
			if (int.TryParse(parts[0], out firstOctet) && firstOctet > 223 && firstOctet < 240)
				return true;
			return false;
		}

		/// <summary>
		/// Gets whether or not the address lies in one of the private address ranges.
		/// </summary>
		public static bool IsPrivateAddress(IPAddress address)
		{
			long network;
			long value = address.Address;
			network = IPAddress.Parse("10.0.0.0").Address;
			if ((value & 255L) == network)
				return true;
			network = IPAddress.Parse("172.16.0.0").Address;
			if ((value & 61695L) == network)
				return true;
			network = IPAddress.Parse("192.168.0.0").Address;
			if ((value & 65535L) == network)
				return true;
			return false;
		}

		/// <summary>
		/// Gets whether or not this computer has proxy features enabled.
		/// </summary>
		public static bool IsProxyEnabled
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return proxyEnabled;
			}
		}

		/// <summary>
		/// Gets whether or not this computer has routing enabled.
		/// </summary>
		public static bool IsRoutingEnabled
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return routingEnabled;
			}
		}

		/// <summary>
		/// Determines the round trip time and the hop count to the given address.
		/// </summary>
		public static bool GetRoundTripAndHops(IPAddress address, uint maxHops, ref uint roundTripTime, ref uint hopCount)
		{
			// Address is narrowed to 32 bits, so only IPv4 addresses are meaningful here.
			return iphlpapi.GetRTTAndHopCount((uint)address.Address, ref hopCount, maxHops, ref roundTripTime);
		}

		/// <summary>
		/// Gets the DHCP scope name of this computer.
		/// </summary>
		public static string ScopeId
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return scopeId;
			}
		}

		/// <summary>
		/// Gets the NetBIOS node type of this computer.
		/// </summary>
		public static NodeType Type
		{
			get
			{
				if (!retrieved)
					LoadNetworkParams();
				return nodeType;
			}
		}

		protected static void LoadNetworkParams()
		{
			if (!retrieved)
			{
				int size = Marshal.SizeOf(typeof(iphlpapi.NetworkParams));
				IntPtr buffer = Marshal.AllocHGlobal(size);
				// The first call uses the managed struct size. On code 111 the call has written
				// the required size into size, so the buffer is reallocated once and the call
				// retried.
				uint errorCode = iphlpapi.GetNetworkParams(buffer, ref size);
				if (errorCode == ErrorBufferOverflow)
				{
					Marshal.FreeHGlobal(buffer);
					buffer = Marshal.AllocHGlobal(size); // size now contains the required buffer size.
					errorCode = iphlpapi.GetNetworkParams(buffer, ref size);
				}

				if (errorCode == 0)
				{
					iphlpapi.NetworkParams info = (iphlpapi.NetworkParams)Marshal.PtrToStructure(buffer, typeof(iphlpapi.NetworkParams));
					hostName = info.HostName;
					domain = info.DomainName;
					scopeId = info.ScopeId;
					// The reported node type is cast directly, so a value outside these members
					// passes through unchanged.
					nodeType = (NodeType)info.NodeType;
					routingEnabled = info.EnableRouting > 0;
					proxyEnabled = info.EnableProxy > 0;
					dnsEnabled = info.EnableDns > 0;
					dnsServerAddresses = info.DnsServerList.BuildIPAddressCollection();
					Marshal.FreeHGlobal(buffer);
					// retrieved is set only on success. After a failure, the next property access
					// calls GetNetworkParams again.
					retrieved = true;
					return;
				}

				Marshal.FreeHGlobal(buffer);
				// The buffer is freed before throwing, so a failed call does not leak the native
				// allocation.
				throw new InvalidOperationException("Call to GetNetworkParams failed. Error was " + errorCode);
			}
		}

		private static string hostName = null;
		private static string domain = null;
		private static string scopeId = null;
		private static IPAddress[] dnsServerAddresses = null;
		private static NodeType nodeType = NodeType.Unknown;
		private static bool routingEnabled = false;
		private static bool proxyEnabled = false;
		private static bool dnsEnabled = false;
		private static bool retrieved = false;

		public NetworkConfiguration()
		{
		}

		internal enum NodeType : int
		{
			Unknown = 0,
			Broadcast = 1,
			PeerToPeer = 2,
			Mixed = 4,
			Hybrid = 8,
		}
	}
}
