using System;
using System.Windows.Forms; // for Application
using System.Runtime.InteropServices;
using Microsoft.Win32;
using IxmeZo.Mseries.Editor;

namespace IxmeZo.Mseries.MediaMgr
{
	[Guid("188CBD48-BD8A-4eb0-8408-EABD4BAF21A2")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr5 : IMediaMgr4
	{
		ISimpleEditor CreateEditorFromXml(string uri, string xmlData);

		ISimpleEditor CreateEditorWithId(string uri, string id);

		void GetAccessRules(string uri, [MarshalAs(UnmanagedType.BStr)] out string xmlPermissions);

		// GetAssetState will computes current value of the state.
		// Flags define the information it is asking for.  If you want to
		// get the StateNumber value then use 0x1.  If you just want state
		// information for media then you can use 0x00010000 (or 0x00010000 + 0x00000001
		// to get both the media and StateNumber information in one call).
		// If any of the asset or media files this XML is for do not exists then
		// this will return 0x80000000 flag.  This call will attempt to retrieve
		// information for the XML file or XML with clip information (ie meta data).

		string GetAssetState(string uri, uint flags);

		/// <summary>
		/// openMode selects the sharing level the editor is opened with; see OpenMode.
		/// </summary>
		ISimpleEditor GetEditor(string uri, OpenMode openMode);

		int Select(string query, ref int count);

		void SetAccessRules(string uri, string xmlPermissions);

		/// <summary>
		/// propertySpec names a server-side setting, and value is passed as object so it marshals
		/// as a VARIANT.
		/// </summary>
		void SetSrvProperty(
			string propertySpec,
			object value
			);

		void SqlExec(string sql);
	}
}
