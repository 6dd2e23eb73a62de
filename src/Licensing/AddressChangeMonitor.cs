/*
 * Keeps a static table of this machine's IPv4 addresses, one monitor per address row keyed by
 * interface index. The table is built lazily from the IP address table and rebuilt on the next
 * read after a change is seen. The first AddChangeHandler starts a background thread that waits
 * for address-change notifications, marks the table stale and invokes the registered callbacks.
 * RemoveChangeHandler stops that thread once no callbacks remain.
 */
using System;
using System.Net;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace BrariRen.Licensing
{
	internal partial class AddressChangeMonitor
	{
		private static uint ERROR_INSUFFICIENT_BUFFER = 122;
		private static uint ERROR_IO_PENDING = 997;
		
		/// <summary>
		/// Maps a boxed uint interface index to its AddressChangeMonitor; null until the first
		/// load.
		/// </summary>
		private static Hashtable _interfaces = null;
		
		private static Thread _interfaceChangeThread = null;
		private static LicenseCallback _networkAddressChanged;
		
		private static bool _hasNetworkInterfaces = false;
		/// <summary>
		/// Set by the watcher thread and cleared by checkForInterfaces, so the next Adapters read
		/// rebuilds the table.
		/// </summary>
		private static bool _detectedAddressChange = false;

		private uint _index;
		private IPAddress _ipAddress;
		private IPAddress _gatewayAddress;
		private IPAddress _subnetMask;
		private uint _mtu;
		private NetworkInterfaceInfo _interface;

		public static ICollection Adapters
		{
			get
			{
				// Reload first so the returned values reflect any change seen since the last read.
				checkForInterfaces();
				
				return _interfaces.Values;
			}
		}

		public NetworkInterfaceInfo Adapter
		{
			get
			{
				// Looked up on first use and cached for later reads.
				if(_interface == null)
				{
					_interface = NetworkInterfaceInfo.GetByIndex(_index);
				}
				
				return _interface;
			}
		}

		public IPAddress Address
		{
			get
			{
				return _ipAddress;
			}
		}

		public IPAddress Gateway
		{
			get
			{
				return _gatewayAddress;
			}
		}

		public uint AdapterIndex
		{
			get
			{
				return(_index);
			}
		}

		public uint Mtu
		{
			get
			{
				return _mtu;
			}
		}

		public IPAddress SubnetMask
		{
			get
			{
				return _subnetMask;
			}
		}
		
		public static void RemoveChangeHandler(LicenseCallback method)
		{
			_networkAddressChanged -= method;
			
			if(_interfaceChangeThread != null)
			{
				Delegate[] calledFunctions = null;
				
				if(_networkAddressChanged != null)
				{
					calledFunctions = _networkAddressChanged.GetInvocationList();
				}
				
				// The thread is stopped only when the callback list is empty.
				if(_networkAddressChanged == null || (calledFunctions != null && calledFunctions.Length == 0))
				{
					_interfaceChangeThread.Abort();
					_interfaceChangeThread = null;
				}                    
			}
		}

		public static void AddChangeHandler(LicenseCallback method)
		{
			if(_interfaceChangeThread == null)
			{
				_interfaceChangeThread = new Thread(new ThreadStart(WatchAddressChanges));
				// A background thread does not keep the process alive at exit.
				_interfaceChangeThread.IsBackground = true;
				_interfaceChangeThread.Start();						
			}
			
			_networkAddressChanged += method;
		}
		
		/// <summary>
		/// Loads the addresses of this computer, keyed by interface index, and again after an address change.
		/// </summary>
		private static void checkForInterfaces()
		{
			// Returns the cached table unless no table exists yet or a change was seen.
			if (_interfaces != null && !_detectedAddressChange)
				return;
			// Cleared before reading, so a change that arrives during the rebuild triggers another
			// rebuild.
			_detectedAddressChange = false;
			IntPtr buffer = iphlpapi.QueryBuffer("GetIpAddrTable", (IntPtr table, ref int size) => iphlpapi.GetIpAddrTable(table, ref size, false),
				ERROR_INSUFFICIENT_BUFFER, Marshal.SizeOf(typeof(iphlpapi.IpAddressTable)));
			try
			{
				Hashtable interfaces = new Hashtable();
				// The buffer starts with a row count, and the rows follow from FirstRow; with a
				// 24-byte row, row 2 starts at offset + 48.
				int count = Marshal.ReadInt32(buffer);
				int offset = (int)Marshal.OffsetOf(typeof(iphlpapi.IpAddressTable), "FirstRow");
				int rowSize = Marshal.SizeOf(typeof(iphlpapi.IpAddressRow));
				for (int i = 0; i < count; i++)
				{
					iphlpapi.IpAddressRow row = (iphlpapi.IpAddressRow)Marshal.PtrToStructure(
						new IntPtr(buffer.ToInt64() + offset + i * rowSize), typeof(iphlpapi.IpAddressRow));
					AddressChangeMonitor monitor = new AddressChangeMonitor();
					monitor._index = row.Index;
					monitor._ipAddress = new IPAddress(row.Address);
					monitor._subnetMask = new IPAddress(row.Mask);
					AdapterDetails details = AdapterDetails.GetByIndex(row.Index);
					// Only the first gateway is kept.
					if (details != null && details.GatewayAddresses.Length > 0)
						monitor._gatewayAddress = details.GatewayAddresses[0];
					if (monitor.Adapter != null)
						monitor._mtu = monitor.Adapter.Mtu;
					// A later row with the same index replaces an earlier one.
					interfaces[monitor._index] = monitor;
				}
				// The new table is swapped in only once it is complete, so readers see either the
				// old table or the new one.
				_interfaces = interfaces;
				_hasNetworkInterfaces = interfaces.Count > 0;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		protected static void WatchAddressChanges()
		{
			try
			{
				NativeOverlapped overlap = new NativeOverlapped();
				AutoResetEvent waitHandle = new AutoResetEvent(false);
			
				overlap.InternalLow = IntPtr.Zero;
				overlap.InternalHigh = IntPtr.Zero;
				overlap.OffsetLow = 0;
				overlap.OffsetHigh = 0;
				// The event is signaled when the pending notification completes.
				overlap.EventHandle = waitHandle.Handle;

				while(true)
				{
					uint bytesReturned = 0;

					// Each pass of the loop re-arms the request after the previous one has
					// completed.
					uint ret = iphlpapi.NotifyAddrChange(out bytesReturned, ref overlap);
					
					// IO_PENDING is sent back up to the call async...
					// Make sure it's pending
					if(ret == ERROR_IO_PENDING)
					{
						if(waitHandle.WaitOne())
						{
							_detectedAddressChange = true;
							// Copied to a local so a handler removed between the check and the
							// call cannot turn the call into a null call.
							LicenseCallback networkAddressChanged = _networkAddressChanged;
							if(networkAddressChanged != null)
							{
								networkAddressChanged();
							}
						}
					}                
				}
			}
			catch(Exception)
			{
				// Let the next AddChangeHandler start watching again.
				Interlocked.CompareExchange(ref _interfaceChangeThread, null, Thread.CurrentThread);
				return;
			}
		}
	}
}
