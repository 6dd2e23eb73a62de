/*
 * Declares the P/Invoke signatures for the IP helper library and sequential-layout structs that
 * match the native records those calls fill. It also holds QueryBuffer, the helper that sizes and
 * fills a buffer for calls that report the size they need. Native lists are linked by a Next field
 * that holds the address of the following record, with zero ending the list.
 * BuildIPAddressCollection follows such a list to collect addresses. Its results depend on the
 * native buffer they point into, so that buffer must stay allocated until they are built.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace BrariRen.Licensing {
	// PInvoke signatures for iphlpapi.dll

	internal class iphlpapi {
		// General stuff
		internal const int MaxAdapterNameLength = 128;
		internal const int MaxHostNameLength = 256;
		internal const int PhysicalAddressSize = 8;
		internal const int MaxDescriptionLength = 32;
		internal const int MaxIpAddressStringLength = 128;
		internal const int MaxScopeIdLength = 128;
		internal const int MaxDomainNameLength = 256;
		internal const int FlagOne = 1;
		internal const int FlagTwo = 2;
		internal const int FlagFour = 4;
		internal const int FlagEight = 8;
		internal const int StateZero = 0;
		internal const int StateOne = 1;
		internal const int StateTwo = 2;
		internal const int StateThree = 3;
		internal const int StateFour = 4;
		internal const int StateFive = 5;
		internal const int StateSix = 6;
		internal const int BufferSizeLarge = 256;
		internal const int BufferSizeStandard = 256;
		internal const int BufferSizeSmall = 8;

		// Load-time linkage of DLL functions.
		[DllImport ("iphlpapi", SetLastError=false, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetAdaptersInfo  (IntPtr AdapterInfo, ref int SizePointer);
		/// <summary>
		/// Writes the index of the interface that would be used to reach DestAddr into BestIfIndex.
		/// That index is the key NetworkInterfaceInfo.GetByIndex looks up.
		/// </summary>
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetBestInterface (uint DestAddr, ref uint BestIfIndex);
		/// <summary>
		/// Fills the row passed by reference. The caller sets the row's Index first to pick the
		/// interface.
		/// </summary>
		[DllImport ("iphlpapi", SetLastError=false, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetIfEntry(ref InterfaceRow pIfRow);	
		/// <summary>
		/// Has the same shape as the BufferQuery delegate, so LoadInterfaces can call it through
		/// QueryBuffer.
		/// </summary>
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetInterfaceInfo (IntPtr InterfaceInfo, ref Int32 SizePointer);
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetIpAddrTable (IntPtr IPAddrTable, ref Int32 SizePointer, bool Sort);
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetNetworkParams (IntPtr FixedInfo, ref Int32 SizePointer);
		/// <summary>
		/// Returns 0 on success and writes the count into Number.
		/// </summary>
		[DllImport ("iphlpapi", SetLastError=false, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetNumberOfInterfaces (ref int Number);
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint GetPerAdapterInfo (uint IfIndex, IntPtr AdapterInfo, ref Int32 OutBufLen);
		/// <summary>
		/// hopCount comes before maxHops in this signature, and GetRoundTripAndHops passes its
		/// arguments in that order.
		/// </summary>
		[DllImport ("iphlpapi", SetLastError=false, CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern bool GetRTTAndHopCount (uint destIpAddress, ref uint hopCount, uint maxHops, ref uint rtt);
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint NotifyAddrChange (out uint Handle, ref NativeOverlapped overlapped);
		[DllImport ("iphlpapi", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
		internal static extern uint NotifyAddrChange (uint Handle, uint Overlapped); // for a blocking call, use 0 as the second parameter

		/// <summary>
		/// The size is passed in and out. The query reads the buffer size given and writes back the
		/// size it needs.
		/// </summary>
		internal delegate uint BufferQuery (IntPtr buffer, ref int size);

		/// <summary>
		/// Calls a query into a buffer of the given size, again into a larger one when it answers bufferTooSmall,
		/// and throws on any other error. The caller frees the buffer returned.
		/// </summary>
		internal static IntPtr QueryBuffer (string name, BufferQuery query, uint bufferTooSmall, int size)
		{
			// The caller passes the size of one struct as the first guess, which is enough when
			// the result is small.
			IntPtr buffer = Marshal.AllocHGlobal(size);
			uint errorCode = query(buffer, ref size);
			if (errorCode == bufferTooSmall)
			{
				Marshal.FreeHGlobal(buffer);
				// There is only one retry. If the second call still reports a buffer that is too
				// small, that nonzero code falls through to the throw below.
				buffer = Marshal.AllocHGlobal(size); // size now contains the required buffer size.
				errorCode = query(buffer, ref size);
			}
			// The buffer is freed before throwing, so a failed call leaks nothing. On success the
			// caller owns the buffer and must free it, as the callers do in their finally blocks.
			if (errorCode != 0)
			{
				Marshal.FreeHGlobal(buffer);
				throw new InvalidOperationException("Call to " + name + " failed. Error was " + errorCode);
			}
			return buffer;
		}

		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct IpAddressString {
			/// <summary>
			/// An inline block of 16 characters, which holds a dotted IPv4 address of up to 15
			/// characters plus its terminating null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			internal string AddressText;
		}


		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct IpMaskString {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			internal string MaskText;
		}
		
		// typedef struct _IP_ADDR_STRING {
		//    struct _IP_ADDR_STRING* Next;
		//    IP_ADDRESS_STRING IpAddress;
		//    IP_MASK_STRING IpMask;
		//    DWORD Context;
		// } IP_ADDR_STRING, *PIP_ADDR_STRING;
		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct IpAddressEntry {
			/// <summary>
			/// The address of the next entry in the chain, with zero marking the last one.
			/// </summary>
			internal int Next;
			internal IpAddressString IpAddress;
			internal IpMaskString IpMask;
			internal uint Context;

			/// <summary>
			/// Returns the addresses of this entry and of the entries linked after it.
			/// </summary>
			internal IPAddress[] BuildIPAddressCollection()
			{
				ArrayList list = new ArrayList();
				// Starts from a copy of the inline first entry, so walking the chain never changes
				// this struct.
				IpAddressEntry entry = this;
				while (true)
				{
					// Blank entries are skipped, so an empty list gives an empty array.
					// AdapterDetails treats an empty address array as a disabled adapter.
					if (entry.IpAddress.AddressText != null && entry.IpAddress.AddressText != String.Empty)
						list.Add(IPAddress.Parse(entry.IpAddress.AddressText));
					if (entry.Next == 0)
						break;
					// The following entries are read from native memory, so this method must run
					// before the buffer that holds the chain is freed.
					entry = (IpAddressEntry)Marshal.PtrToStructure(new IntPtr(entry.Next), typeof(IpAddressEntry));
				}
				return (IPAddress[])list.ToArray(typeof(IPAddress));
			}
		}

		// typedef struct _IP_ADAPTER_INFO {
		//    struct _IP_ADAPTER_INFO* Next;
		//    DWORD ComboIndex;
		//    char AdapterName[MAX_ADAPTER_NAME_LENGTH + 4];
		//    char Description[MAX_ADAPTER_DESCRIPTION_LENGTH + 4];
		//    UINT AddressLength;
		//    BYTE Address[MAX_ADAPTER_ADDRESS_LENGTH];
		//    DWORD Index;
		//    UINT Type;
		//    UINT DhcpEnabled;
		//    PIP_ADDR_STRING CurrentIpAddress;
		//    IP_ADDR_STRING IpAddressList;
		//    IP_ADDR_STRING GatewayList;
		//    IP_ADDR_STRING DhcpServer;
		//    BOOL HaveWins;
		//    IP_ADDR_STRING PrimaryWinsServer;
		//    IP_ADDR_STRING SecondaryWinsServer;
		//    time_t LeaseObtained;
		//    time_t LeaseExpires;
		// } IP_ADAPTER_INFO, *PIP_ADAPTER_INFO; 
		[ComVisible(false), StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		internal struct NativeAdapterInfo {
			/// <summary>
			/// The address of the next adapter record. The loop in AdapterDetails follows it until
			/// it reaches zero.
			/// </summary>
			internal int Next;
			internal uint ComboIndex;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			internal string AdapterName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=132)]
			internal string Description;
			internal uint AddressLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			internal byte[] Address;
			/// <summary>
			/// Used as the key of the adapter table. NetworkInterfaceInfo uses the same value to
			/// link an interface to its adapter.
			/// </summary>
			internal uint Index;
			internal uint Type;
			/// <summary>
			/// Any nonzero value is read as DHCP being on.
			/// </summary>
			internal uint DhcpEnabled;
			internal uint CurrentIpAddress;
			/// <summary>
			/// The first entry of each address list is stored inline, and the rest are reached
			/// through its Next field.
			/// </summary>
			internal IpAddressEntry IpAddressList;
			internal IpAddressEntry GatewayList;
			internal IpAddressEntry DhcpServer;
			/// <summary>
			/// Marshalled as a 4-byte native BOOL, where any nonzero value becomes true.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			internal bool HasWins;
			internal IpAddressEntry PrimaryWinsServer;
			internal IpAddressEntry SecondaryWinsServer;
			internal uint LeaseObtained;
			internal uint LeaseExpires;
		}

		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct AdapterEntry {
			internal uint Size;
			internal uint Reserved;
			internal uint Count;
			internal IpAddressEntry Entry;
		}

		// typedef struct _FIXED_INFO { 
		//    char HostName[MAX_HOSTNAME_LEN + 4] ; 
		//    char DomainName[MAX_DOMAIN_NAME_LEN + 4]; 
		//    PIP_ADDR_STRING CurrentDnsServer; 
		//    IP_ADDR_STRING DnsServerList; 
		//    UINT NodeType; 
		//    char ScopeId[MAX_SCOPE_ID_LEN + 4]; 
		//    UINT EnableRouting; 
		//    UINT EnableProxy; 
		//    UINT EnableDns; 
		// } FIXED_INFO, *PFIXED_INFO; 
		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct NetworkParams {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=132)]
			internal string HostName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=132)]
			internal string DomainName;
			internal uint CurrentDnsServer;
			/// <summary>
			/// The inline head of the DNS server chain. NetworkConfiguration turns it into
			/// DnsServers before freeing the buffer.
			/// </summary>
			internal IpAddressEntry DnsServerList;
			/// <summary>
			/// Cast directly to NetworkConfiguration.NodeType, so an unlisted value keeps its raw
			/// number.
			/// </summary>
			internal UInt32 NodeType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			internal string ScopeId;
			internal uint EnableRouting;
			internal uint EnableProxy;
			internal uint EnableDns;
		}

		// typedef struct _ip_adapter_index_map {
		//    ULONG Index;
		//    WCHAR Name[MAX_ADAPTER_NAME_LENGTH];
		// } IP_ADAPTER_INDEX_MAP, *PIP_ADAPTER_INDEX_MAP;
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		[ComVisible(false)]
		internal struct InterfaceEntry {
			internal uint Index;
			/// <summary>
			/// 128 UTF-16 characters take 256 bytes, which with the 4-byte Index makes each entry
			/// 260 bytes. That size is the stride LoadInterfaces steps by.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=MaxAdapterNameLength)]
			internal string Name;
		}

		// typedef struct _IP_INTERFACE_INFO {
		//    LONG NumAdapters;
		//    IP_ADAPTER_INDEX_MAP Adapter[1];
		// } IP_INTERFACE_INFO, *PIP_INTERFACE_INFO;
		[ComVisible(false), StructLayout(LayoutKind.Sequential)]
		internal struct InterfaceInfo {
			internal int NumAdapters;
			/// <summary>
			/// Only the first entry is declared. The others follow it in memory and are read by
			/// offset from here.
			/// </summary>
			internal InterfaceEntry FirstInterface;
		}

		[ComVisible(false), StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct InterfaceRow {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			internal string Name;
			internal uint Index;
			internal uint Type2;
			internal uint InterfaceType;
			internal uint Speed;
			internal uint PhysicalAddressLength;
			/// <summary>
			/// Always 8 bytes long, and only the first PhysicalAddressLength bytes are meaningful.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			internal byte[] PhysicalAddressBytes;
			internal uint Mtu;
			internal uint AdminStatus;
			internal uint OperationalStatus;
			internal uint ReceivedUnicastPackets;
			internal uint SentOctets;
			internal uint ReceivedOctets;
			internal uint ReceivedNonUnicastPackets;
			internal uint ReceivedDiscardedPackets;
			internal uint ReceivedUnknownProtocols;
			internal uint ReceivedErrorPackets;
			internal uint SentErrorPackets;
			internal uint ReceivedErrorCount;
			internal uint SentUnicastPackets;
			internal uint SentNonUnicastPackets;
			internal uint SentDiscardedPackets;
			internal uint DescriptionLength;
			/// <summary>
			/// A fixed block of 256 bytes, of which DescriptionLength bytes are used.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=256)]
			internal byte[] DescriptionBytes;
		}

		// typedef struct _MIB_IPADDRROW {
		//    DWORD      dwAddr; 
		//    DWORD      dwIndex; 
		//    DWORD      dwMask; 
		//    DWORD      dwBCastAddr; 
		//    DWORD      dwReasmSize; 
		//    unsigned short unused1; 
		//    unsigned short wType; } MIB_IPADDRROW; 
		[ComVisible(false), StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		internal struct IpAddressRow {
			internal uint Address; 
			internal uint Index; 
			internal uint Mask; 
			internal uint BroadcastAddress; 
			internal uint ReassemblySize; 
			internal ushort Unused; 
			internal ushort Type; 
		} 


		// typedef struct _MIB_IPADDRTABLE {
		//    DWORD dwNumEntries;
		//    MIB_IPADDRROW table[ANY_SIZE];
		// } MIB_IPADDRTABLE, *PMIB_IPADDRTABLE;
		[ComVisible(false), StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		internal struct IpAddressTable {
			internal uint Count;
			/// <summary>
			/// The rows follow the count in memory, the same layout as InterfaceInfo, so the rows
			/// after the first must be read by offset.
			/// </summary>
			internal IpAddressRow FirstRow;
		}
	}
}
