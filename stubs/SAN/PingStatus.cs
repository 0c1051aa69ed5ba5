// Stand-in for the WMI class wrapper ROOT.CIMV2.win32.PingStatus (Win32_PingStatus, made by mgmtclassgen),
// which Utils.Ping uses. It really pings, with System.Net.NetworkInformation.Ping.
using System;
using System.Net.NetworkInformation;

namespace ROOT.CIMV2.win32
{
	public class PingStatus
	{
		public uint PrimaryAddressResolutionStatus;
		public string ProtocolAddress = String.Empty;
		public string Address;

		/// <summary>Takes the condition "Address='host'"; one ping, as Win32_PingStatus sends.</summary>
		public static PingStatus[] GetInstances(string condition)
		{
			PingStatus status = new PingStatus();
			status.Address = condition.Substring(condition.IndexOf('\'') + 1).TrimEnd('\'');
			try
			{
				PingReply reply = new Ping().Send(status.Address);
				if (reply.Status == IPStatus.Success)
				{
					status.ProtocolAddress = reply.Address.ToString();
				}
			}
			catch (PingException)
			{
				status.PrimaryAddressResolutionStatus = 11001;
			}
			return new PingStatus[] { status };
		}
	}
}
