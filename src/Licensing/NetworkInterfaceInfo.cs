/*
 * Reports each logical network interface on this computer with its traffic counters, read through
 * the IP helper library. The first call to Interfaces or GetByIndex runs LoadInterfaces, which
 * asks GetInterfaceInfo for the list of interface indexes through iphlpapi.QueryBuffer. For each
 * index, GetIfEntry fills that interface's statistics row. The results go into a static table
 * keyed by index, and the statistics properties read from the row captured at load time. The
 * AdapterDetails of an interface is looked up by the same index the first time it is asked for.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace BrariRen.Licensing {
	/// <summary>
	/// Provides the statistics of a logical network interface on this computer.
	/// </summary>
	internal partial class NetworkInterfaceInfo
	{
		private uint index;
		private string name;
		private AdapterDetails adapterDetails;
		/// <summary>
		/// Filled once by GetIfEntry in LoadInterfaces, so every counter property returns the value
		/// from load time and does not change afterwards.
		/// </summary>
		private iphlpapi.InterfaceRow row;

		/// <summary>
		/// Gets the number of interfaces on this computer, or -1 on failure.
		/// </summary>
		public static int Count
		{
			get
			{
				int n = 0;
				// Count is asked of the native library on every read and never cached; any nonzero
				// return code gives -1.
				uint ret = iphlpapi.GetNumberOfInterfaces(ref n);
				if (ret == 0)
					return n;
				else
					return -1;
			}
		}

		public static ICollection Interfaces
		{
			get
			{
				// The table is built once and reused, so interfaces added after the first load are
				// not seen.
				if (interfaces == null)
					LoadInterfaces();
				return interfaces.Values;
			}
		}

		public static NetworkInterfaceInfo GetByIndex(uint index)
		{
			if (interfaces == null)
				LoadInterfaces();
			// The keys are boxed uint values taken from entry.Index, so the lookup must also use a
			// uint. An unknown index returns null from the Hashtable rather than throwing.
			return (NetworkInterfaceInfo)interfaces[index];
		}

		public AdapterDetails AdapterDetails
		{
			get
			{
				// Only a non-null result is cached, so a missing adapter is looked up again on the
				// next read.
				if (adapterDetails == null)
					adapterDetails = AdapterDetails.GetByIndex(index);
				return adapterDetails;
			}
		}

		public uint Mtu
		{
			get { return row.Mtu; }
		}

		public string Description
		{
			get { return Encoding.ASCII.GetString(row.DescriptionBytes, 0, (int)row.DescriptionLength); }
		}

		public uint Index
		{
			get { return index; }
		}

		public uint InterfaceType
		{
			get { return row.InterfaceType; }
		}

		public string Name
		{
			get { return name; }
		}

		public uint ReceivedOctets
		{
			get { return row.ReceivedOctets; }
		}

		public uint ReceivedErrorCount
		{
			get { return row.ReceivedErrorCount; }
		}

		public string PhysicalAddress
		{
			// Only the first PhysicalAddressLength bytes are turned into text, one ASCII character
			// per raw byte, not into hex digits.
			get { return Encoding.ASCII.GetString(row.PhysicalAddressBytes, 0, (int)row.PhysicalAddressLength); }
		}

		public uint ReceivedUnicastPackets
		{
			get { return row.ReceivedUnicastPackets; }
		}

		public uint ReceivedNonUnicastPackets
		{
			get { return row.ReceivedNonUnicastPackets; }
		}

		public uint ReceivedDiscardedPackets
		{
			get { return row.ReceivedDiscardedPackets; }
		}

		public uint ReceivedErrorPackets
		{
			get { return row.ReceivedErrorPackets; }
		}

		public uint SentUnicastPackets
		{
			get { return row.SentUnicastPackets; }
		}

		public uint SentNonUnicastPackets
		{
			get { return row.SentNonUnicastPackets; }
		}

		public uint Speed
		{
			get { return row.Speed; }
		}

		public uint SentOctets
		{
			get { return row.SentOctets; }
		}

		public uint SentErrorPackets
		{
			get { return row.SentErrorPackets; }
		}

		/// <summary>
		/// Loads the interfaces of this computer, keyed by index, with the statistics of each.
		/// </summary>
		private static void LoadInterfaces()
		{
			IntPtr buffer = iphlpapi.QueryBuffer("GetInterfaceInfo", iphlpapi.GetInterfaceInfo, ERROR_INSUFFICIENT_BUFFER, Marshal.SizeOf(typeof(iphlpapi.InterfaceInfo)));
			try
			{
				Hashtable table = new Hashtable();
				int count = Marshal.ReadInt32(buffer);
				// The entries sit one after another from the offset of FirstInterface. With a
				// 4-byte offset and a 260-byte InterfaceEntry, entry 2 starts at buffer + 4 + 2 *
				// 260 = 524.
				int offset = (int)Marshal.OffsetOf(typeof(iphlpapi.InterfaceInfo), "FirstInterface");
				int entrySize = Marshal.SizeOf(typeof(iphlpapi.InterfaceEntry));
				for (int i = 0; i < count; i++)
				{
					iphlpapi.InterfaceEntry entry = (iphlpapi.InterfaceEntry)Marshal.PtrToStructure(
						new IntPtr(buffer.ToInt64() + offset + i * entrySize), typeof(iphlpapi.InterfaceEntry));
					NetworkInterfaceInfo info = new NetworkInterfaceInfo();
					info.index = entry.Index;
					info.name = entry.Name;
					// GetIfEntry uses Index to choose which row to fill, so it must be set before
					// the call.
					info.row.Index = entry.Index;
					uint ret = iphlpapi.GetIfEntry(ref info.row);
					// Throwing here leaves interfaces null, so the next access tries the whole
					// load again, and the finally block still frees the buffer.
					if (ret != 0)
						throw new InvalidOperationException("Call to GetIfEntry failed. Error was " + ret);
					table[info.index] = info;
				}
				// The table is published only after every entry has loaded.
				interfaces = table;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		private static uint ERROR_INSUFFICIENT_BUFFER = 122;
		private static Hashtable interfaces = null;
	}
}
