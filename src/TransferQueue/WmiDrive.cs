using System.Management;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.TransferQueue
{
	/// <summary>
	/// A drive as WMI describes it: its name, its disk object and the scope it was read in, with
	/// the credentials used to reach it. WmiMappedDrive adds the server and share it maps.
	/// </summary>
	class WmiDrive
	{
		protected string _driveName;
		protected string _serverName;
		protected string _mappedName;
		protected ManagementObject _disk;
		protected ManagementScope _scope;
		protected UserCredentials2 _userCredentials;

		public WmiDrive(string driveName, ManagementObject disk, ManagementScope scope, UserCredentials2 uc)
		{
			_driveName = driveName;
			_disk = disk;
			_scope = scope;
			_userCredentials = uc;
		}
	}
}
