/*
 * Display names for software components, kept as public static string fields so callers refer to a
 * component through the field instead of repeating the text. The fields are neither const nor
 * readonly, so any code can reassign one at run time and every later reader sees the new text.
 */
using System.Text;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
    /// <summary>
    /// The class has no instance members; the names are used through the type, as in
    /// SoftwareDescription.OS.
    /// </summary>
    public class SoftwareDescription{
        public static string OS = "Operating System";
        public static string FSCLIENT = "File System Client Software";
        public static string SNMP = "SNMP Services";
        public static string SQLSERVER = "SQL Server";
        public static string FCSCSI = "GVG SCSI";
        public static string FSSSW = "File System Server Software";
        public static string GVK2SRVSW = "K2 Server software";
        public static string GVMXSW = "K2 Media Client software";
        public static string UIMSW = "UIM Software";
        public static string MSXMLSW = "MSXML";
        public static string MDACSW = "MDAC";
        public static string MSISCSISW = "Microsoft iSCSI Initiator";
        public static string QTSW = "Apple QuickTime";
        public static string K2APPLIANCESW = "K2 Appliance Software";
        public static string MPIOSW = "GV iSCSI Multi-Path Module";
        public static string GVK2SUMMITSW = "K2 Summit Client software";
        public static string XSANSW = "SNFS (Xsan) Client Software";
        public static string XSANLC = "XSan Software License";
        public static string XTENDSW = "Atto Xtend iSCSI Initiator";
        public static string MONO = "Mono Framework";
        public static string K2MAC = "K2Config for Mac";
        public static string OSX = "Mac OS X";
        public static string HTTPSERVER = "HTTP Server Software";
        public static string ADVENCODER = "Advanced Encoder Software";
        public static string STRATUSCORE = "STRATUS Core Services";
    }
}
