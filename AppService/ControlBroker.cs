using System;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// A channel's controller as handed to a client: the Control of the channel, with the session
	/// that opened it, the client's host name and, for a listener, its control port. Once closed or
	/// disposed (by the client too) it frees its channel.
	/// </summary>
	public class ControlBroker : IxmeZo.Mseries.Control.Control
	{
		private ControlAccess access;
		private AppServer owner;
		private string app;
		private string clientHostName;

		public ControlBroker(ControlAccess access, AppServer owner, string app, string clientHostName)
		{
			this.access = access;
			this.owner = owner;
			this.app = app;
			this.clientHostName = clientHostName;
			ControlPort = "";
		}

		public AppServer Owner { get { return owner; } }
		public string App { get { return app; } }
		public string ClientHostName { get { return clientHostName; } }
		public string ControlPort { get; set; }

		protected override void Dispose(bool disposeManagedResources)
		{
			base.Dispose(disposeManagedResources);
			if (disposeManagedResources && access != null)
			{
				lock (access)
				{
					if (access.ControlBroker == this)
					{
						access.ControlBroker = null;
						access.Controller = null;
						access.Protocol = "";
					}
				}
				access = null;
			}
		}
	}
}
