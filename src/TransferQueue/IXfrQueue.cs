/*
 * COM-visible contract for a transfer queue. Items are added with a source string, a destination
 * string and a type, and are then addressed by the int token the add call returns, for removal,
 * abort, XML description or property lookup. The Ex variants also pass a security token and a
 * process id.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.TransferQueue {
    [System.Runtime.InteropServices.GuidAttribute("C9074DE7-C385-4b18-ADC5-F8955ACD5C11")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IXfrQueue : IDisposable {
        void AddXfrItem(string srcUml, string destUml, string type, out int token);
        void RemoveXfrItem(int token);
        void AbortXfrItem(int token);
        /// <summary>
        /// Strings returned through out parameters are marshaled as BSTRs for COM callers.
        /// </summary>
        void EnumerateXfrItems([MarshalAs(UnmanagedType.BStr)] out string xmlData, out int count);        
        void GetXfrItemXml(int token, [MarshalAs(UnmanagedType.BStr)] out string xmlData);
        void GetAssetXml(string uri, [MarshalAs(UnmanagedType.BStr)] out string xmlData);
        void GetThumbnailImage(string uri, out object thumnailImage);
        void GetXfrItemProperty(int token, string properties, out object data);
        object XfrImmediate(string srcUml, string destUml);
        IPluginManager GetPluginMgrInterface();  
        void AddXfrItemEx(string srcUml, string destUml, string type, int securityToken, int processId, out int token);
        object XfrImmediateEx(string srcUml, string destUml, int securityToken, int processId);
    }
}
