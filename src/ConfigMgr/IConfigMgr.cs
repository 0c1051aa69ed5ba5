using System;
using System.Runtime.InteropServices;
using IxmeZo.Utility.ServerUtil;

namespace IxmeZo.Mseries.ConfigMgr
{
    /// <summary/>
    [Guid("7DE04F88-746D-4900-9AAC-58AD90DAD408")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConfigMgr : IDisposable
    {
        /// <summary/>
        void AllocateChannel(
            Int32 chanNum, 
            String ownerName, 
            String ownerUuid, 
            [MarshalAs(UnmanagedType.BStr)] out String chanDefXml );
        
        /// <summary/>
        void AllocateChannelByName(
            String chanName, 
            String ownerName, 
            String ownerUuid, 
            [MarshalAs(UnmanagedType.BStr)] out String chanDefXml );
        
        /// <summary/>
        void GetConfigXml( [MarshalAs(UnmanagedType.BStr)] out String xmlData );
        
        /// <summary/>
        void GetDefaultConfigXml( String hint, [MarshalAs(UnmanagedType.BStr)] out String xmlData );
        
        /// <summary/>
        void OnConfigStartup();

        /// <summary/>
        void ReleaseChannel( Int32 chanNum );
        
        /// <summary/>
        void ReleaseChannelByName( String chanName );
        
        /// <summary/>
        void SetConfigAttribute( String xpath, String attribName, Object value, bool persist );
        
        /// <summary/>
        void SetConfigXml( String xmlData );
        
        /// <summary/>
        bool ValidateConfigXml( String xmlData );

        /// <summary>
        /// Tell the config manager that the aurora system has gone online or offline.
        /// </summary>
        void SetSysOfflineEvent (bool offline);
    }
}
