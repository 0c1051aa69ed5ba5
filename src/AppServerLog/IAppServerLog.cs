/*
 * Declares the COM-visible contract for an application server log. Two enums classify each entry
 * by message type and by subsystem, and three interfaces each inherit the one before and add
 * members. Callers write entries through LogMsg or LogMsgEx and page through stored traps with a
 * caller-held index and iteration count. The third interface adds batch reads, fully specified
 * writes, and export, open and close of a log file.
 */
using System;
using System.Runtime.InteropServices;


namespace IxmeZo.Mseries.AppServerLog
{
    [Guid("44B2F8D0-A56D-4fb9-8ABB-4DFAFCBF07A8")]
    [Serializable]
    public enum EntryPtMsgType
    {
        /// <summary>
        /// Every member is given an explicit value, so the integer that crosses the COM boundary
        /// does not depend on declaration order.
        /// </summary>
        eStartupMsg = 0,

        eShutdownMsg = 1,

        eStatusMsg = 2,

        eWarningMsg = 3,

        eErrorMsg = 4,

        eFatalMsg = 5,

        eTraceMsg = 6,

        eDebugMsg = 7,

        eEntryPointMsg = 8,

        eProtocolMsg = 9,

        eProtocolCmdMsg = 10,

        eProtocolReplyMsg = 11,

        eFaultFixedMsg = 12,

        eSeparatorMsg = 13,

        eOwnerMsg = 14,

        ePerfOpMsg = 15,

        ePerfMsg = 16,
    };


    [Guid("143F1E6B-BD6C-448f-955F-374D70C283DF")]
    [Serializable]
    public enum EntryPtSubsystem
    {
        /// <summary>
        /// Only eUnknown is numbered, and the rest count up from it, so eApplication is 1 and
        /// eRtsTiming is 10.
        /// </summary>
        eUnknown = 0,

        eApplication,

        eAppServer,

        eProtocolServer,

        eTransferServer,

        eSystemServer,

       eRtsServer,

        eStorage,

        eSystemChassis,

        eRtsVideo,

       eRtsTiming,

        /// <summary>
        /// Its value, 11, equals the number of members declared before it.
        /// </summary>
        eSubsystemCount,

    }


    /// <summary>
    /// InterfaceIsIUnknown lays the methods out as a plain vtable after IUnknown, with no
    /// IDispatch, so member order here fixes each slot.
    /// </summary>
    [Guid("F3C229CC-6799-4df2-974A-B44F65C69CE7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAppServerLog : IDisposable
    {

    void LogMsg(EntryPtMsgType msgType,int duration, string msg);
    EntryPtSubsystem Subsystem{ get; set;}
    void LogMsgEx(int hrErr,EntryPtMsgType msgType,string file,int lineNum,int duration,string msg);
    }


    [Guid("8EEAE54E-CE46-4baf-8E30-89F43D22E73C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAppServerLog2:IAppServerLog
    {
        void ClearTraps(ref int index, ref uint iterCount); 

        /// <summary>
        /// Index and iterCount are passed by ref so that each call can move the caller's cursor.
        /// The string outputs come back as BSTRs, which the marshaller turns into managed strings.
        /// </summary>
        void GetLastTrap
        (
            ref int index, 
            ref uint iterCount, 
            out uint code, 
            out EntryPtMsgType msgType, 
            out EntryPtSubsystem subsystem,
            [MarshalAs(UnmanagedType.BStr)] out string time, 
            [MarshalAs(UnmanagedType.BStr)] out string alias, 
            [MarshalAs(UnmanagedType.BStr)] out string message
        );

        void GetNextTrap
        (
            ref int index, 
            ref uint iterCount, 
            out uint code, 
            out EntryPtMsgType msgType, 
            out EntryPtSubsystem subsystem, 
            [MarshalAs(UnmanagedType.BStr)] out string time, 
            [MarshalAs(UnmanagedType.BStr)] out string alias, 
            [MarshalAs(UnmanagedType.BStr)] out string message
        );

        void GetPrevTrap
        (
            ref int index, 
            ref uint iterCount, 
            out uint code, 
            out EntryPtMsgType msgType, 
            out EntryPtSubsystem subsystem, 
            [MarshalAs(UnmanagedType.BStr)] out string time,  
            [MarshalAs(UnmanagedType.BStr)] out string alias, 
            [MarshalAs(UnmanagedType.BStr)] out string message
        );

        void ClearLog(ref int index, ref uint iterCount);

        int LastError{get;}

        int LastErrorChainId{get;}
    }


    [Guid("BA9A4E4D-E1DA-4198-BB08-690960354404")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAppServerLog3:IAppServerLog2
    {
        void Clear();

        int MaxMsgCount { get; }

        string ReadFormat {get;set;}

         /// <summary>
        /// Reads the next messages
        /// </summary>
        Object ReadNextMsg(int maxCount,ref int count);

         /// <summary>
        /// Reads the previous messages
        /// </summary>
        Object ReadPrevMsg(int maxCount,ref int count);

        /// <summary>
        /// Reads the last messages
        /// </summary>
        Object ReadLastMsg(int maxCount,ref int count);

        /// <summary>
        /// Unlike LogMsg, which passes only a type, a duration and the text, this method takes
        /// every field of an entry from the caller.
        /// </summary>
        void WriteMsg(
           string machine,
           string machineType,
           string subsystem,
           string appName,
           EntryPtMsgType type,
           int code,
           System.DateTime date,
           string file,
           int line,
           string msg);

        void WriteSysMsg(
            string machineType,
            Object msg);

        int Version { get; }

        /// <summary>
        /// Exports the log to a file
        /// </summary>
        void Export(string fileName);

        void Open(string fileName);

        void Close();
    }

}
