using System;
using System.Diagnostics;
using System.Runtime.Remoting.Lifetime;
using Microsoft.Win32;

namespace IxmeZo.Utility.ServerUtil
{
	/// <summary>
	/// A proxy that keeps the proxies it hands out, so that disposing it disposes them.
	/// </summary>
	public interface IProxyParent
	{
		void AddProxyChild(IDisposable child);
		void RemoveProxyChild(IDisposable child);
		void DisposeAllProxyChildren();
	}

	/// <summary>
	/// Lease sponsor that disposes its owner when the lease runs out, and lets the lease end.
	/// </summary>
	public class DisposingSponsor : MarshalByRefObject, ISponsor
	{
		private IDisposable owner;

		public DisposingSponsor(IDisposable owner)
		{
			this.owner = owner;
		}

		public TimeSpan Renewal(ILease lease)
		{
			IDisposable disposable = owner;
			owner = null;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			return TimeSpan.Zero;
		}
	}

	public static class ServerUtil
	{
		/// <summary>
		/// Formats a method's arguments for a trace line.
		/// </summary>
		public static string GetParametersString(params object[] args)
		{
			if (args == null)
			{
				return "null";
			}
			string[] parts = new string[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				parts[i] = (args[i] == null) ? "null" : args[i].ToString();
			}
			return String.Join(", ", parts);
		}
	}

	/// <summary>
	/// Port and timeout (seconds) of a remoting service, from the values Port and Timeout under
	/// HKLM\SOFTWARE\IxmeZo Group\(service name), or the defaults.
	/// </summary>
	public static class ChannelSettings
	{
		public const int DefaultPort = 9050;
		public const int DefaultTimeout = 60;

		public static void GetAppServiceChannelSettings(string serviceName, out int port, out int timeout)
		{
			port = DefaultPort;
			timeout = DefaultTimeout;
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\IxmeZo Group\\" + serviceName))
				{
					if (key != null)
					{
						port = Convert.ToInt32(key.GetValue("Port", DefaultPort));
						timeout = Convert.ToInt32(key.GetValue("Timeout", DefaultTimeout));
					}
				}
			}
			catch (Exception)
			{
				// an unreadable setting leaves the defaults
			}
		}
	}

	/// <summary>
	/// Writes to the system event log under the source given to CreateLog.
	/// </summary>
	public class EventLogger
	{
		public enum EventSeverity { Information, Warning, Error }

		private EventLog eventLog;

		public void CreateLog(string source)
		{
			eventLog = new EventLog();
			eventLog.Source = source;
		}

		public void Write(string msg)
		{
			Write(msg, EventSeverity.Information);
		}

		public void Write(string msg, EventSeverity severity)
		{
			EventLogEntryType type = EventLogEntryType.Information;
			if (severity == EventSeverity.Warning)
			{
				type = EventLogEntryType.Warning;
			}
			else if (severity == EventSeverity.Error)
			{
				type = EventLogEntryType.Error;
			}
			Trace.WriteLine(eventLog.Source + ": " + type + ": " + msg);
			try
			{
				eventLog.WriteEntry(msg, type);
			}
			catch (Exception)
			{
				// no event log on this machine: the trace line stands
			}
		}

		public void Close()
		{
			if (eventLog != null)
			{
				eventLog.Close();
				eventLog = null;
			}
		}
	}
}
