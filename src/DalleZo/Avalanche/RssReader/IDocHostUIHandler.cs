using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalleZo.Avalanche.RssReader
{
	#region mshtmhst.h

	#region IDocHostUIHandler

	/// <summary>
	/// Host side of the browser's UI: handed to the document through ICustomDoc.SetUIHandler, and
	/// called back for context menus, accelerators and host information. A method reports S_OK or
	/// S_FALSE by throwing a COMException with that code, except GetExternal and TranslateUrl,
	/// which return it. ComImport with this IID binds to the native interface, so method order
	/// defines the vtable slots and must not change.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("bd3f23c0-d43e-11cf-893b-00aa00bdce1a")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDocHostUIHandler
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

		[PreserveSig]
		int GetExternal(out object ppDispatch);

		[PreserveSig]
		uint TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut);

		IDataObject FilterDataObject(IDataObject pDO);
	}

	#endregion

	#endregion
}
