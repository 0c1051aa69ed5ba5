/*
 * COM-visible contract for working with a host's drives, directories and files, for FTP transfers
 * and for reading or writing whole files as byte arrays. FtpDownload and FtpUpload return an int,
 * and FtpAbort and FtpStatus take an int token. FtpStatus reports state, error code, current rate
 * and percent through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.TransferQueue {
    /// <summary>
    /// The fixed GUID and the IUnknown-only layout bind COM callers to this exact method order, so
    /// inserting or reordering members changes the vtable they expect.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("DE2E00C1-EF84-4967-8F0D-BCFB0EEFC3A2")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHostBrowser : IDisposable { 
        string LocalHost{ get;}

        bool    ConnectDrive(string drive, string user, string password, string domain, bool encrypted);
        void    CreateDirectory(string path);
        void    DeleteDirectory(string path);
        void    DeleteFile(string path);
        bool    DirectoryExists(string path);
        bool    FileExists(string path);
        void    FtpAbort(int token);
        int     FtpDownload(string srcUri, string fileUri, string options, string user, string password, string domain, bool encrypted);
        int     FtpUpload(string fileUri, string destUri, string options, string user, string password, string domain, bool encrypted);
        void    FtpStatus(int token, out int state, out uint errCode,
                    out int curRate, out int percent);
        /// <summary>
        /// The listing and property getters return object, so callers have to cast the result to
        /// whatever the implementation hands back.
        /// </summary>
        object  GetDirectories(string path);
        object  GetDirectoryProperty(string path, string propertySpec);
        object  GetDrives();
        object  GetDriveProperty(string path, string propertySpec);
        object  GetFiles(string path, string extensions);
        object  GetFileProperty(string path, string propertySpec);
        void    MoveDirectory(string path, string newPath);
        void    MoveFile(string path, string newPath);
        void    RenameDirectory(string path, string newName);
        void    RenameFile(string path, string newName);
        bool    StreamRead(string path, out byte[] buf);
        bool    StreamWrite(string path, byte[] buf);
        bool    StreamRead(string path, out byte[] buf, string user, string password, string domain, bool encrypted);
        bool    StreamWrite(string path, byte[] buf, string user, string password, string domain, bool encrypted);
    }
}
