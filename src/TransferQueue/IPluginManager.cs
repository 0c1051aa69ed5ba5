/*
 * COM-visible contract for querying conversion plug-ins. EnumeratePlugins yields the plug-in
 * descriptors as one object, and each descriptor is passed back as umlDesc to the per-plug-in
 * queries. Those queries report supported file types, configuration needs and asset or compression
 * support through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.TransferQueue {
    [System.Runtime.InteropServices.GuidAttribute("EE3416B9-447A-40f6-B462-94AD547D6FDD")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginManager : IDisposable { 
        void    EnumeratePlugins( 
                    out object umlDescs);
        void    QuerySrcFileTypes(
                    object umlDesc, 
                    out object extensions,
                    out object descriptions);
        void    QueryDstFileTypes(
                    object umlDesc, 
                    out object extensions,
                    out object descriptions);
        /// <summary>
        /// Yes or no answers come back as an out int rather than a bool, as in AssetTypeSupported
        /// and CompressionFormatSupported.
        /// </summary>
        void    RequiresConfiguration(
                    object umlDesc, 
                    out int requiresConfig);
        void    GetConfigModule(
                    object umlDesc, 
                    [MarshalAs(UnmanagedType.BStr)] out string moduleName);
        void    GetUmlFileType(
                    string fileName, 
                    [MarshalAs(UnmanagedType.BStr)] out string umlFileType);
        void    AssetTypeSupported(
                    object umlDesc,
                    string assetType,
                    out int supported);
        void    CompressionFormatSupported(
                    object umlDesc,
                    string compressionFormat,
                    out int supported);
    }
}
