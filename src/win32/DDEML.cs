using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace win32
{
	/// <summary>
	/// Managed stand-in for the Windows DDE management library (DDEML), which this platform does
	/// not have. It keeps the library's calls and handles inside this process: instances with their
	/// callbacks, string handles (one per name, compared without regard to case, counted by use),
	/// registered service names and data handles in global memory. Conversations come only from
	/// clients of this process, so a server without clients has none to disconnect or advise.
	/// </summary>
	public class DDEML
	{
		#region Constants
		public const bool ISUNICODE = true;
		public const int CP_WINANSI = 1004;
		public const int CP_WINUNICODE = 1200;

		public const uint DMLERR_NO_ERROR = 0;
		public const uint DMLERR_DLL_NOT_INITIALIZED = 0x4003;
		public const uint DMLERR_INVALIDPARAMETER = 0x4006;
		public const uint DMLERR_NO_CONV_ESTABLISHED = 0x400a;

		public const uint DDE_FREGISTER = 0x0001;
		public const uint DDE_FUNREGISTER = 0x0002;
		public const uint DNS_FILTERON = 0x0004;
		public const uint DNS_FILTEROFF = 0x0008;

		public const uint XTYP_ERROR = 0x8002;
		public const uint XTYP_ADVREQ = 0x2022;
		public const uint XTYP_REGISTER = 0x80A2;
		public const uint XTYP_UNREGISTER = 0x80D2;
		public const uint XTYP_CONNECT = 0x1062;
		public const uint XTYP_CONNECT_CONFIRM = 0x8072;
		public const uint XTYP_DISCONNECT = 0x80C2;
		public const uint XTYP_ADVSTART = 0x1030;
		public const uint XTYP_ADVSTOP = 0x8040;
		public const uint XTYP_EXECUTE = 0x4050;
		public const uint XTYP_POKE = 0x4090;
		public const uint XTYP_REQUEST = 0x20B0;
		public const uint XTYP_WILDCONNECT = 0x20E2;
		public const uint XTYP_MONITOR = 0x80F2;
		#endregion // Constants

		#region Types
		public delegate IntPtr FNCALLBACK(uint uType, uint uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2,
			IntPtr hdata, IntPtr dwData1, IntPtr dwData2);

		[StructLayout(LayoutKind.Sequential)]
		public struct CONVCONTEXT
		{
			public uint cb;
			public uint wFlags;
			public uint wCountryID;
			public int iCodePage;
			public uint dwLangID;
			public uint dwSecurity;
			public int qosLength;
			public int qosImpersonationLevel;
			public int qosContextTrackingMode;
			public byte qosEffectiveOnly;
		}

		private class Instance
		{
			public FNCALLBACK Callback;
			public uint LastError = DMLERR_NO_ERROR;
			public ArrayList Services = new ArrayList();
			public bool Filtered = true;
		}

		private class StringEntry
		{
			public string Name;
			public int UseCount;
		}
		#endregion // Types

		#region Fields
		private static readonly object ourLock = new object();
		private static readonly Hashtable ourInstances = new Hashtable();
		private static readonly Hashtable ourStrings = new Hashtable();     // handle -> StringEntry
		private static readonly Hashtable ourStringHandles = new Hashtable(StringComparer.OrdinalIgnoreCase); // name -> handle
		private static readonly Hashtable ourDataHandles = new Hashtable(); // handle -> format
		private static readonly Hashtable ourDataSizes = new Hashtable();   // handle -> size in bytes
		private static int ourNextInstance = 0;
		private static int ourNextString = 0xC000;
		#endregion // Fields

		#region Instances
		public static uint DdeInitialize(out int idInst, FNCALLBACK pfnCallback, uint afCmd, uint ulRes)
		{
			lock (ourLock)
			{
				if (pfnCallback == null)
				{
					idInst = 0;
					return DMLERR_INVALIDPARAMETER;
				}
				Instance instance = new Instance();
				instance.Callback = pfnCallback;
				idInst = ++ourNextInstance;
				ourInstances[idInst] = instance;
				return DMLERR_NO_ERROR;
			}
		}

		public static bool DdeUninitialize(int idInst)
		{
			lock (ourLock)
			{
				if (!ourInstances.ContainsKey(idInst))
					return false;
				ourInstances.Remove(idInst);
				return true;
			}
		}

		public static uint DdeGetLastError(int idInst)
		{
			lock (ourLock)
			{
				Instance instance = (Instance)ourInstances[idInst];
				if (instance == null)
					return DMLERR_DLL_NOT_INITIALIZED;
				uint error = instance.LastError;
				instance.LastError = DMLERR_NO_ERROR;
				return error;
			}
		}

		public static string GetDDEML_ErrorText(uint error)
		{
			switch (error)
			{
				case DMLERR_NO_ERROR:
					return "No error";
				case DMLERR_DLL_NOT_INITIALIZED:
					return "DDEML is not initialized for this instance";
				case DMLERR_INVALIDPARAMETER:
					return "A parameter was not valid";
				case DMLERR_NO_CONV_ESTABLISHED:
					return "No conversation is established";
				default:
					return "DDEML error 0x" + error.ToString("X4");
			}
		}
		#endregion // Instances

		#region String handles
		/// <summary>
		/// One handle stands for each name, whatever its case; every call adds one use.
		/// </summary>
		public static IntPtr DdeCreateStringHandle(int idInst, string psz, int iCodePage)
		{
			lock (ourLock)
			{
				if (!ourInstances.ContainsKey(idInst) || psz == null)
				{
					SetError(idInst, DMLERR_INVALIDPARAMETER);
					return IntPtr.Zero;
				}
				object handle = ourStringHandles[psz];
				if (handle == null)
				{
					handle = (IntPtr)(++ourNextString);
					StringEntry entry = new StringEntry();
					entry.Name = psz;
					ourStrings[handle] = entry;
					ourStringHandles[psz] = handle;
				}
				((StringEntry)ourStrings[handle]).UseCount++;
				return (IntPtr)handle;
			}
		}

		public static bool DdeFreeStringHandle(int idInst, IntPtr hsz)
		{
			lock (ourLock)
			{
				StringEntry entry = (StringEntry)ourStrings[hsz];
				if (entry == null)
					return false;
				if (--entry.UseCount == 0)
				{
					ourStrings.Remove(hsz);
					ourStringHandles.Remove(entry.Name);
				}
				return true;
			}
		}

		/// <summary>
		/// Copies the name into psz, cut to cchMax - 1 characters, and returns its length; an
		/// unknown handle gives 0 and an empty buffer.
		/// </summary>
		public static int DdeQueryString(int idInst, IntPtr hsz, StringBuilder psz, int cchMax, int iCodePage)
		{
			lock (ourLock)
			{
				psz.Length = 0;
				StringEntry entry = (StringEntry)ourStrings[hsz];
				if (entry == null)
					return 0;
				string name = entry.Name.Length < cchMax ? entry.Name : entry.Name.Substring(0, Math.Max(0, cchMax - 1));
				psz.Append(name);
				return name.Length;
			}
		}

		/// <summary>
		/// 0 when both handles stand for the same name; otherwise -1 or 1 by the handles' values.
		/// </summary>
		public static int DdeCmpStringHandles(IntPtr hsz1, IntPtr hsz2)
		{
			long a = hsz1.ToInt64();
			long b = hsz2.ToInt64();
			return a == b ? 0 : (a < b ? -1 : 1);
		}
		#endregion // String handles

		#region Services and conversations
		/// <summary>
		/// Registers or unregisters a service name of the instance, or turns its connect filter on
		/// or off. Returns a non-zero handle on success.
		/// </summary>
		public static IntPtr DdeNameService(int idInst, IntPtr hsz1, IntPtr hsz2, uint afCmd)
		{
			lock (ourLock)
			{
				Instance instance = (Instance)ourInstances[idInst];
				if (instance == null)
					return IntPtr.Zero;
				if ((afCmd & DNS_FILTERON) != 0)
					instance.Filtered = true;
				if ((afCmd & DNS_FILTEROFF) != 0)
					instance.Filtered = false;
				if ((afCmd & DDE_FREGISTER) != 0)
				{
					if (!ourStrings.ContainsKey(hsz1))
					{
						instance.LastError = DMLERR_INVALIDPARAMETER;
						return IntPtr.Zero;
					}
					if (!instance.Services.Contains(hsz1))
						instance.Services.Add(hsz1);
				}
				if ((afCmd & DDE_FUNREGISTER) != 0)
				{
					if (hsz1 == IntPtr.Zero)
						instance.Services.Clear();
					else
						instance.Services.Remove(hsz1);
				}
				return (IntPtr)1;
			}
		}

		public static bool DdeDisconnect(IntPtr hConv)
		{
			return false;
		}

		/// <summary>
		/// Has the advise loops on the topic and item ask for new data; without conversations
		/// there are none.
		/// </summary>
		public static bool DdePostAdvise(int idInst, IntPtr hszTopic, IntPtr hszItem)
		{
			lock (ourLock)
			{
				return ourInstances.ContainsKey(idInst) && ourStrings.ContainsKey(hszTopic) && ourStrings.ContainsKey(hszItem);
			}
		}

		public static int LoWord(int value)
		{
			return value & 0xFFFF;
		}
		#endregion // Services and conversations

		#region Data handles
		/// <summary>
		/// Copies cb bytes of pSrc, from offset cbOff, into a new global memory block of format
		/// wFmt.
		/// </summary>
		public static IntPtr DdeCreateDataHandle(int idInst, byte[] pSrc, int cb, int cbOff, IntPtr hszItem, uint wFmt, uint afCmd)
		{
			if (pSrc == null || cb < 0 || cbOff < 0 || cbOff + cb > pSrc.Length)
			{
				SetError(idInst, DMLERR_INVALIDPARAMETER);
				return IntPtr.Zero;
			}
			IntPtr handle = Marshal.AllocHGlobal(Math.Max(cb, 1));
			Marshal.Copy(pSrc, cbOff, handle, cb);
			lock (ourLock)
			{
				ourDataHandles[handle] = wFmt;
				ourDataSizes[handle] = cb;
			}
			return handle;
		}

		/// <summary>
		/// The first byte of a data handle's block and its size in bytes; an unknown handle gives
		/// IntPtr.Zero and a size of 0.
		/// </summary>
		public static IntPtr DdeAccessData(IntPtr hData, out int pcbDataSize)
		{
			lock (ourLock)
			{
				object size = ourDataSizes[hData];
				pcbDataSize = size == null ? 0 : (int)size;
				return size == null ? IntPtr.Zero : hData;
			}
		}

		public static bool DdeUnaccessData(IntPtr hData)
		{
			lock (ourLock)
			{
				return ourDataSizes.ContainsKey(hData);
			}
		}

		/// <summary>
		/// The XlTable form of DdeCreateDataHandle: cb counts bytes of the 16-bit words in pSrc.
		/// </summary>
		public static IntPtr DdeCreateXLtableDataHandle(int idInst, ushort[] pSrc, int cb, int cbOff, IntPtr hszItem, uint wFmt, uint afCmd)
		{
			if (pSrc == null)
			{
				SetError(idInst, DMLERR_INVALIDPARAMETER);
				return IntPtr.Zero;
			}
			byte[] bytes = new byte[pSrc.Length * 2];
			Buffer.BlockCopy(pSrc, 0, bytes, 0, bytes.Length);
			return DdeCreateDataHandle(idInst, bytes, cb, cbOff, hszItem, wFmt, afCmd);
		}
		#endregion // Data handles

		private static void SetError(int idInst, uint error)
		{
			lock (ourLock)
			{
				Instance instance = (Instance)ourInstances[idInst];
				if (instance != null)
					instance.LastError = error;
			}
		}
	}
}
