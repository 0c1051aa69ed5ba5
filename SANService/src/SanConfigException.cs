/*
 * Builds an exception whose message comes from an integer code: the int constructors map the code
 * through lookup, and the two-argument form appends a hyphen and the detail text. For
 * serialization, GetObjectData stores ToString() under "_internalMessage", and the serialization
 * constructor reads that string back as the new message.
 */
using System;
using System.Runtime.Serialization;
using System.Net.NetworkInformation;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
	[Serializable]
	public class SanConfigException : ApplicationException
	{
		public static int ERR_SC_ISCSISERVICENOTFOUND = 10;
		public static int ERR_SC_ISCSITARGETUNREACHABLE = 11;
		public static int ERR_SC_MVFSFILENOTFOUND = 12;

		public SanConfigException() : base() {}
		public SanConfigException(int error) : base(lookup(error)) {}
		public SanConfigException(int error, string detail) : base(lookup(error) + "-" +detail) {}
		/// <summary>
		/// The restored message is the sender's full ToString() text, which carries the type name
		/// and any stack trace, not only the original message.
		/// </summary>
		public SanConfigException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("_internalMessage", typeof(string))) {}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_internalMessage", ToString());
		}

		/// <summary>
		/// Compares against the current values of the three static code fields; any other code,
		/// such as 0 or 99, yields the generic unknown-error text.
		/// </summary>
		private static string lookup(int error)
		{
			if (error == ERR_SC_ISCSISERVICENOTFOUND)
			{
				return "The iSCSI Initiator service is not registered on the local machine.";
			}
			if (error == ERR_SC_ISCSITARGETUNREACHABLE)
			{
				return "The iSCSI target is not responding. Please check the IP address and port number, and also verify that the iSCSI target is currently responding to requests.";
			}
			if (error == ERR_SC_MVFSFILENOTFOUND)
			{
				return "The MVFS configuration file could not be found or is unreadable. Please check the file and the network connection.";
			}
			return "An unknown error occurred.";
		}
	}
}
