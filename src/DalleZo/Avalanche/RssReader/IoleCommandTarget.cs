/*
 * COM interop declarations for hosting an MSHTML document: a Win32 message struct, the docobj
 * command-target interface with its OLECMD structs, and the host UI flags, info struct and
 * ICustomDoc interface. Field and method order follow the native headers named by each region,
 * because COM and marshalling map members by position.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.RssReader
{
	#region winuser.h

	/// <summary>
	/// Field order mirrors the Win32 MSG structure, with the point type taken from the mshtml
	/// interop assembly.
	/// </summary>
	public struct tagMSG
	{
		public IntPtr hwnd;
		public uint message;
		public uint wParam;
		public int lParam;
		public uint time;
		public mshtml.tagPOINT pt;
	}

	#endregion

	#region docobj.h

	#region OLECMD

	[StructLayoutAttribute(LayoutKind.Sequential)]
	internal struct OLECMD
	{
		public uint cmdID;
		public uint cmdf;
	}

	#endregion

	#region OLECMDTEXT

	[StructLayoutAttribute(LayoutKind.Sequential)]
	internal struct OLECMDTEXT
	{
		public uint cmdtextf;
		public uint cwActual;
		public uint cwBuf;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
		public char rgwz;
	}

	#endregion

	#region IOleCommandTarget

	/// <summary>
	/// InterfaceIsIUnknown maps methods to vtable slots in declaration order, so QueryStatus must
	/// stay ahead of Exec.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("b722bccb-4e68-101b-a2bc-00aa00404770")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IOleCommandTarget
	{
		/// <summary>
		/// SizeParamIndex = 1 tells the marshaller that prgCmds has cCmds elements; for example,
		/// passing cCmds = 2 marshals two OLECMD entries.
		/// </summary>
		void QueryStatus(ref Guid pguidCmdGroup, uint cCmds, [MarshalAs(UnmanagedType.LPArray,
			SizeParamIndex = 1)] OLECMD[] prgCmds, ref OLECMDTEXT CmdText);

		/// <summary>
		/// The ref object arguments marshal as VARIANTs in both directions.
		/// </summary>
		void Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdExecOpt, ref object pvaIn, ref object pvaOut);
	}

	#endregion

	#endregion

	#region mshtm.h

	#region DOCHOSTUIFLAG

	/// <summary>
	/// Flags are OR-ed together; for example, NO3DBORDER | SCROLL_NO gives 0x0000000C.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1712:DoNotPrefixEnumValuesWithTypeName",
		Justification = "This name is needed because the same name (with different value) is needed for IOleCommandTarget")]
	[Flags]
	internal enum DOCHOSTUIFLAG : int
	{
		DOCHOSTUIFLAG_DIALOG = 0x00000001,
		DOCHOSTUIFLAG_DISABLE_HELP_MENU = 0x00000002,
		DOCHOSTUIFLAG_NO3DBORDER = 0x00000004,
		DOCHOSTUIFLAG_SCROLL_NO = 0x00000008,
		DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE = 0x00000010,
		DOCHOSTUIFLAG_OPENNEWWIN = 0x00000020,
		DOCHOSTUIFLAG_DISABLE_OFFSCREEN = 0x00000040,
		DOCHOSTUIFLAG_FLAT_SCROLLBAR = 0x00000080,
		DOCHOSTUIFLAG_DIV_BLOCKDEFAULT = 0x00000100,
		DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY = 0x00000200,
		DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY = 0x00000400,
		DOCHOSTUIFLAG_CODEPAGELINKEDFONTS = 0x00000800,
		DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8 = 0x00001000,
		DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8 = 0x00002000,
		DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE = 0x00004000,
		DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION = 0x00010000,
		DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION = 0x00020000,
		DOCHOSTUIFLAG_THEME = 0x00040000,
		DOCHOSTUIFLAG_NOTHEME = 0x00080000,
		DOCHOSTUIFLAG_NOPICS = 0x00100000,
		DOCHOSTUIFLAG_NO3DOUTERBORDER = 0x00200000,
		DOCHOSTUIFLAG_DELEGATESIDOFDISPATCH = 0x00400000
	}

	#endregion

	#region DOCHOSUIHOSTINFO

	/// <summary>
	/// By the MSHTML contract, cbSize holds the struct's byte size and dwFlags holds a
	/// DOCHOSTUIFLAG combination.
	/// </summary>
	internal struct DOCHOSTUIINFO
	{
		public uint cbSize;
		public uint dwFlags;
		public uint dwDoubleClick;
		[MarshalAs(UnmanagedType.BStr)]
		public string pchHostCss;
		[MarshalAs(UnmanagedType.BStr)]
		public string pchHostNS;
	}

	#endregion

	#region ICustomDoc

	/// <summary>
	/// Casting a document object to this interface performs a QueryInterface for the GUID above.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("3050f3f0-98b5-11cf-bb82-00aa00bdce0b")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ICustomDoc
	{
		/// <summary>
		/// With PreserveSig on a void method, a failing HRESULT is discarded instead of being
		/// thrown as an exception.
		/// </summary>
		[PreserveSig]
		void SetUIHandler(IDocHostUIHandler pUIHandler);
	}

	#endregion

	#endregion

}
