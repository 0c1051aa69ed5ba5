using System;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// A channel's controller as handed to a client: the Control of the channel, with the session
	/// that opened it, the client's host name and, for a listener, its control port.
	/// </summary>
	public class ControlBroker : IxmeZo.Mseries.Control.Control
	{
		private AppServer owner;
		private string app;
		private string clientHostName;

		public ControlBroker(AppServer owner, string app, string clientHostName)
		{
			this.owner = owner;
			this.app = app;
			this.clientHostName = clientHostName;
			ControlPort = "";
		}

		public AppServer Owner { get { return owner; } }
		public string App { get { return app; } }
		public string ClientHostName { get { return clientHostName; } }
		public string ControlPort { get; set; }
	}
}
