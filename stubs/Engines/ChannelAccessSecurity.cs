// STAND-IN for the channel permissions engine (ChannelAccessSecuritySrv COM server), kept plain.
// One object per channel. The saved tables (what Save keeps, in place of the permissions database)
// live in memory, per channel number, shared by all instances; each instance edits its own
// in-memory table, loaded from the saved one when it is made. GetEntityCount/GetUserPermissions
// read the in-memory table (as ChannelPermissionsProxy says); IsChannelAccessAllowed reads the
// saved one. The object lives as long as the service (no lease), since the host keeps one per
// channel and hands the same one out again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using IxmeZo.Mseries.ChannelAccessSecurity;
using IxmeZo.Mseries.Security;

namespace Interop.ChannelAccessSecuritySrv
{
	public class ChannelPermissionsClass : MarshalByRefObject, IChannelPermissions
	{
		private class Entry
		{
			public string User;
			public bool Allow, Deny;
		}

		private static readonly Dictionary<int, List<Entry>> saved = new Dictionary<int, List<Entry>>();
		private readonly int chanNum;
		private readonly object sync = new object();
		private List<Entry> table;

		public ChannelPermissionsClass(int chanNum)
		{
			this.chanNum = chanNum;
			table = Saved();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public string ProtocolUser { get; set; }
		public string ProtocolPassword { get; set; }
		public string ProtocolDomain { get; set; }

		public int ProtocolUserToken
		{
			get { return string.IsNullOrEmpty(ProtocolUser) ? 0 : new UserCredentials2(ProtocolUser, ProtocolPassword, ProtocolDomain, false).GetUserToken(); }
		}

		private List<Entry> Saved()
		{
			lock (saved)
			{
				List<Entry> entries;
				return saved.TryGetValue(chanNum, out entries) ? new List<Entry>(entries) : new List<Entry>();
			}
		}

		public void Clear()
		{
			lock (sync)
				table = new List<Entry>();
		}

		public void AddUserPermissions(string User, bool channelAccessAllow, bool channelAccessDeny)
		{
			lock (sync)
				table.Add(new Entry { User = User, Allow = channelAccessAllow, Deny = channelAccessDeny });
		}

		public void Save()
		{
			lock (sync)
				lock (saved)
					saved[chanNum] = new List<Entry>(table);
		}

		public int GetEntityCount()
		{
			lock (sync)
				return table.Count;
		}

		public void GetUserPermissions(int index, out string user, out bool channelAccessAllow, out bool channelAccessDeny, out bool isValidAccount)
		{
			Entry entry;
			lock (sync)
				entry = table[index];
			user = entry.User;
			channelAccessAllow = entry.Allow;
			channelAccessDeny = entry.Deny;
			IxmeZo.Mseries.AccountValidation.AccountValidation validation = new IxmeZo.Mseries.AccountValidation.AccountValidation(entry.User, false);
			validation.CheckAccount();
			isValidAccount = validation.IsValidAccount;
		}

		// For the current thread's identity, from the saved table: an entry applies when its name
		// (the part after any '\') equals the identity's name, case-insensitively, or names a Unix
		// group the identity is in. Deny wins over allow; no entry applies -> false; empty table -> true.
		public bool IsChannelAccessAllowed()
		{
			List<Entry> entries = Saved();
			if (entries.Count == 0)
				return true;
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			string name = AccountName(identity.Name);
			bool allow = false;
			foreach (Entry entry in entries.Where(e => Applies(AccountName(e.User), name, principal)))
			{
				if (entry.Deny)
					return false;
				allow |= entry.Allow;
			}
			return allow;
		}

		private static string AccountName(string account)
		{
			account = account ?? "";
			return account.Substring(account.LastIndexOf('\\') + 1);
		}

		private static bool Applies(string entryName, string identityName, WindowsPrincipal principal)
		{
			if (entryName.Length == 0)
				return false;
			if (string.Equals(entryName, identityName, StringComparison.OrdinalIgnoreCase))
				return true;
			try
			{
				return principal.IsInRole(entryName);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Dispose()
		{
		}
	}
}
