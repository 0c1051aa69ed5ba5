using System;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig.CommonLib;

namespace IxmeZo.Utility.SANConfig.SANServerInterface
{
	/// <summary>
	/// The file system server role.
	/// </summary>
	public class FileSystemServer : MarshalByRefObject
	{
		/// <summary>True when the saved server roles (SANServer.rolesRegKey) hold the FsServer role.</summary>
		public bool IsFileSystemServer()
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(SANServer.rolesRegKey))
			{
				if (rk != null)
				{
					foreach (string value in rk.GetValueNames())
					{
						if (Convert.ToString(rk.GetValue(value)) == RoleTypeEnum.FsServer.ToString())
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
