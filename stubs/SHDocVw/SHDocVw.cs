// Stand-in for the Internet Explorer browser interop library (namespace SHDocVw): the command
// identifiers of the browser control and the host interfaces that the news view implements or calls
// (IDocHostUIHandler, ICustomDoc).
using System;

namespace SHDocVw
{
	/// <summary>
	/// The browser's automation interface; used here only as a type name.
	/// </summary>
	public interface IWebBrowser2
	{
	}

	public enum OLECMDID
	{
		OLECMDID_COPY = 12,
		OLECMDID_SELECTALL = 17,
		OLECMDID_CLEARSELECTION = 18
	}

	[Flags]
	public enum OLECMDF
	{
		OLECMDF_SUPPORTED = 1,
		OLECMDF_ENABLED = 2
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DODEFAULT = 0,
		OLECMDEXECOPT_DONTPROMPTUSER = 2
	}

	public struct DOCHOSTUIINFO
	{
		public uint dwFlags;
	}

	/// <summary>
	/// A window message handed to TranslateAccelerator.
	/// </summary>
	public struct tagMSG
	{
		public uint message;
		public uint wParam;
		public int lParam;
	}

	/// <summary>
	/// Calls the browser makes on its host. A method answers S_OK or S_FALSE by throwing a
	/// COMException with that code.
	/// </summary>
	public interface IDocHostUIHandler
	{
		uint ShowContextMenu(uint dwID, ref mshtml.tagPOINT ppt, object pcmdtReserved, object pdispReserved);
		void GetHostInfo(ref DOCHOSTUIINFO pInfo);
		void ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc);
		void HideUI();
		void UpdateUI();
		void EnableModeless(int fEnable);
		void OnDocWindowActivate(int fActivate);
		void OnFrameWindowActivate(int fActivate);
		void ResizeBorder(ref mshtml.tagRECT prcBorder, int pUIWindow, int fRameWindow);
		uint TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID);
		void GetOptionKeyPath(ref string pchKey, uint dw);
		object GetDropTarget(ref object pDropTarget);
		int GetExternal(out object ppDispatch);
		uint TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut);
		System.Windows.Forms.IDataObject FilterDataObject(System.Windows.Forms.IDataObject pDO);
	}

	/// <summary>
	/// A document that accepts a host UI handler.
	/// </summary>
	public interface ICustomDoc
	{
		void SetUIHandler(IDocHostUIHandler pUIHandler);
	}
}
