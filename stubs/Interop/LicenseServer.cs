// Stand-in for the licence server's COM server LicenseServer (ProgID "LicenseServer.LicenseHandler"), kept plain.
// It always refuses: 0 is the handle of no licence, and every find and checkout answers 0. Nothing is checked out,
// so a checkin does nothing.
using System;

namespace Interop.LicenseServer
{
	public interface ILicenseHandler
	{
		uint LcFindLicense(string feature, uint flags);
		uint LcCheckoutLicense(string feature, uint count, string host, string user, string data, int processId);
		void LcCheckinLicense(uint handle);
	}

	public class LicenseHandlerClass : MarshalByRefObject, ILicenseHandler
	{
		public const uint NoLicense = 0;

		public uint LcFindLicense(string feature, uint flags) { return NoLicense; }

		public uint LcCheckoutLicense(string feature, uint count, string host, string user, string data, int processId) { return NoLicense; }

		public void LcCheckinLicense(uint handle) { }
	}
}
