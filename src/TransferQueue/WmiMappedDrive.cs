/*
 * Describes a drive mapped to a network share: drive name, WMI object, scope and credentials go to
 * WmiDrive, and the server and UNC share path are kept.
 */
using System.Management;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.TransferQueue
{
    class WmiMappedDrive : WmiDrive
    {
        #region Constructors

        public WmiMappedDrive(string serverName, string shareName, string driveName,
                              ManagementObject disk, ManagementScope scope,
                              UserCredentials2 uc)
            : base(driveName, disk, scope, uc)
        {
            _serverName = serverName;
            // Builds the UNC path, for example server fs1 and share data give \\fs1\data.
            _mappedName = @"\\" + serverName + @"\" + shareName;
        }

        #endregion Constructors
    }
}
