using System;
using System.Net;
using System.Collections;
using System.Runtime.InteropServices;

namespace BrariRen.Licensing 
{
	/// <summary>
	/// Provides retrieval methods for IP address information.
	/// </summary>
	internal partial class AdapterDetails
	{
		private string strName;
		private string strDescription;
		private IPAddress ipAddr;
		private IPAddress[] ipAddresses;
		private IPAddress[] ipGatewayList;
		private bool dhcpEnabled;
		private IPAddress ipDhcpServer;
		private bool	hasWins;
		private IPAddress primaryWinsServer;
		private IPAddress	secondaryWinsServer;
		private uint index; // Index for programmatic access.
		private bool isDisabled;
		private bool isInactive;
		private IPAddress secondaryAddress;
		private IPAddress[] secondaryAddresses;

		/// <summary>
		/// Returns a collection of all the adapters available on this computer.
		/// </summary>
		public static ICollection Adapters 
		{ 
			get
			{
				// Every read queries the adapters again, so the collection reflects the current
				// state and replaces the table from the previous call.
				QueryUnmanagedIPInterfaceStatistics();
				return interfaces.Values;
			}
		}

		/// <summary>
		/// Gets the adapter with the given index.
		/// </summary>
		/// <param name="index">The index of the interface, used for programmatic access.</param>
		/// <returns></returns>
		public static AdapterDetails GetByIndex(uint index)
		{
			QueryUnmanagedIPInterfaceStatistics();
			// Keys are boxed uint values, so the key must stay uint for the lookup to match. An
			// unknown index yields null rather than an exception.
			return (AdapterDetails)interfaces[index];
		}

		internal AdapterDetails(iphlpapi.NativeAdapterInfo nic)
		{
			this.strName = nic.AdapterName;
			this.strDescription = nic.Description;
			this.index = nic.Index;
			ipAddr = new IPAddress((long)nic.CurrentIpAddress);
			ipAddresses = nic.IpAddressList.BuildIPAddressCollection();
			ipGatewayList = nic.GatewayList.BuildIPAddressCollection();
			// Any value above zero counts as enabled.
			if (nic.DhcpEnabled > 0) 
				dhcpEnabled = true;
			else
				dhcpEnabled = false;
			// The server is parsed only when DHCP is on, so DhcpServerAddress stays null
			// otherwise. Text that is not an address makes Parse throw, and that failure ends the
			// whole adapter query.
			if (dhcpEnabled)
				ipDhcpServer = IPAddress.Parse(nic.DhcpServer.IpAddress.AddressText);
			else 
				ipDhcpServer = null;
			hasWins = nic.HasWins;
			// Both WINS servers are parsed only when WINS is used, so both stay null otherwise.
			if (hasWins)
			{
				primaryWinsServer = IPAddress.Parse(nic.PrimaryWinsServer.IpAddress.AddressText);
				secondaryWinsServer = IPAddress.Parse(nic.SecondaryWinsServer.IpAddress.AddressText);
			}
			else
			{
				primaryWinsServer = null;
				secondaryWinsServer = null;
			}

			// This has to run after ipAddresses is set, because every derived value is read from
			// it.
			SetCachedValues();
		}

		/// <summary>
		/// Gets the IP addresses assigned to this adapter.
		/// </summary>
		public IPAddress[] IpAddresses
		{
			get { return ipAddresses; }
		}

		/// <summary>
		/// Gets whether or not this adapter is disabled.
		/// </summary>
		public bool IsDisabled
		{
			get { return isDisabled; }
		}

		/// <summary>
		/// Gets whether or not this adapter is inactive.
		/// </summary>
		public bool IsInactive
		{
			get { return isInactive; }
		}

		/// <summary>
		/// Gets the local IP address of this adapter.
		/// </summary>
		public IPAddress Address
		{
			get { return ipAddr; }
		}

		/// <summary>
		/// Gets the secondary IP address of this adapter.
		/// </summary>
		public IPAddress SecondaryAddress
		{
			get { return secondaryAddress; }
		}

		/// <summary>
		/// Gets whether or not this interface uses Dynamic Host Configuration Protocol (DHCP).
		/// </summary>
		public bool IsDhcpEnabled
		{
			get { return dhcpEnabled; }
		}

		/// <summary>
		/// Gets the address of the DHCP server, or null when DHCP is not enabled.
		/// </summary>
		public IPAddress DhcpServerAddress
		{
			get { return ipDhcpServer; }
		}

		/// <summary>
		/// Gets the secondary IP addresses of this adapter.
		/// </summary>
		public IPAddress[] SecondaryAddresses
		{
			get { return secondaryAddresses; }
		}

		/// <summary>
		/// Gets the gateways of this adapter.
		/// </summary>
		public IPAddress[] GatewayAddresses
		{
			get { return ipGatewayList; }
		}

		/// <summary>
		/// Gets the index for programmatic access.
		/// </summary>
		public int Index
		{
			get { return (int)index; }
		}

		/// <summary>
		/// Gets the name known to the API for this adapter.
		/// </summary>
		public string Name
		{
			get { return strName; }
		}

		/// <summary>
		/// Gets the description of this adapter.
		/// </summary>
		public string Description
		{
			get { return strDescription; }
		}

		/// <summary>
		/// Gets whether or not this adapter uses WINS.
		/// </summary>
		public bool HasWins
		{
			get { return hasWins; }
		}

		/// <summary>
		/// Gets the primary WINS server, or null when WINS is not used.
		/// </summary>
		public IPAddress PrimaryWinsServer
		{
			get { return primaryWinsServer; }
		}

		/// <summary>
		/// Gets the secondary WINS server, or null when WINS is not used.
		/// </summary>
		public IPAddress SecondaryWinsServer
		{
			get { return secondaryWinsServer; }
		}

		/// <summary>
		/// Loads the adapters of this computer, keyed by index.
		/// </summary>
		private static void QueryUnmanagedIPInterfaceStatistics()
		{
			IntPtr buffer = iphlpapi.QueryBuffer("GetAdaptersInfo", iphlpapi.GetAdaptersInfo, BufferOverflowCode, Marshal.SizeOf(typeof(iphlpapi.NativeAdapterInfo)));
			try
			{
				Hashtable table = new Hashtable();
				// The adapters form a linked list inside the buffer. Next holds the address of the
				// following entry, and zero ends the list.
				for (IntPtr next = buffer; next != IntPtr.Zero; )
				{
					iphlpapi.NativeAdapterInfo nic = (iphlpapi.NativeAdapterInfo)Marshal.PtrToStructure(next, typeof(iphlpapi.NativeAdapterInfo));
					// When two entries share an index, the later one replaces the earlier.
					table[nic.Index] = new AdapterDetails(nic);
					next = new IntPtr(nic.Next);
				}
				// The table is published only after the whole list is read, so a failure leaves
				// the previous table in place.
				interfaces = table;
			}
			finally
			{
				// The buffer is released even when marshalling or parsing an entry throws.
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Derives the state and the secondary addresses from the addresses read.
		/// </summary>
		private void SetCachedValues()
		{
			isDisabled = ipAddresses.Length == 0;
			isInactive = isDisabled || ipAddresses[0].Equals(IPAddress.Any);
			// The secondaries are every address after the first. For example, three addresses give
			// two secondaries, while zero or one give an empty array, never null.
			secondaryAddresses = new IPAddress[Math.Max(0, ipAddresses.Length - 1)];
			if (secondaryAddresses.Length > 0)
				Array.Copy(ipAddresses, 1, secondaryAddresses, 0, secondaryAddresses.Length);
			secondaryAddress = secondaryAddresses.Length > 0 ? secondaryAddresses[0] : null;
		}

		/// <summary>
		/// Win API error code.
		/// </summary>
		public static uint BufferOverflowCode = 111;
		private static Hashtable interfaces = null;
	}
}
