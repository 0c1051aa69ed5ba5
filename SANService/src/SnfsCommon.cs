using System;
using Microsoft.Win32;

namespace IxmeZo.Utility.SnfsCommonUtil
{
	public static class SnfsCommon
	{
		public const string SnfsRegKey = @"Software\IxmeZo Group\SNFS";

		/// <summary>The storage file system's install folder (value InstallDir of SnfsRegKey), or "" when it is not installed.</summary>
		public static string GetSnfsInstallDir()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SnfsRegKey))
			{
				return key == null ? String.Empty : Convert.ToString(key.GetValue("InstallDir", String.Empty));
			}
		}
	}
}
