/*
 * Extends IMediaMgr5 with an editor factory that takes a uri, a property spec and its value,
 * beside CreateEditorFromXml and CreateEditorWithId.
 */
using System;
using System.Runtime.InteropServices;
using IxmeZo.Mseries.Editor;

namespace IxmeZo.Mseries.MediaMgr
{
	[Guid("4E6707C0-6400-45f7-B5A0-5F2ADA7E4E5D"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaMgr6 : IMediaMgr5
	{
		ISimpleEditor CreateEditorWithProperty(string uri, string propertySpec, object property);
	}
}
