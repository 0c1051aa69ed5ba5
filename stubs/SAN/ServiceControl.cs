// Stand-in for Windows service control (System.ServiceProcess.ServiceController), kept plain. The
// services are the Win32_Service instances of the WMI stand-in (Name, State, StartMode), none unless
// the settings file lists them; Start and Stop set the State that Status reads back. Like the real one,
// it throws InvalidOperationException for a service that is not there.
using System;
using System.Collections;
using System.Management;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class ServiceController
	{
		public string ServiceName;

		public ServiceController(string name)
		{
			ServiceName = name;
		}

		public ServiceControllerStatus Status
		{
			get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)Service()["State"]); }
		}

		public void Start()
		{
			Service()["State"] = "Running";
		}

		public void Stop()
		{
			Service()["State"] = "Stopped";
		}

		public void Close()
		{
		}

		public static ServiceController[] GetServices()
		{
			ArrayList services = new ArrayList();
			foreach (ManagementObject mo in new ManagementClass("Win32_Service").GetInstances())
			{
				services.Add(new ServiceController((string)mo["Name"]));
			}
			return (ServiceController[])services.ToArray(typeof(ServiceController));
		}

		private ManagementObject Service()
		{
			try
			{
				return new ManagementObject(new ManagementPath("Win32_Service.Name='" + ServiceName + "'"));
			}
			catch (ManagementException)
			{
				throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
			}
		}
	}
}
