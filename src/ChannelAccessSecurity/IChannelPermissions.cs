/*
 * Defines the COM-visible contract that ChannelPermissionsProxy implements and forwards: an access
 * check with protocol credentials, plus a table of user permissions that can be cleared, added to,
 * saved, counted and read by index.
 */
namespace IxmeZo.Mseries.ChannelAccessSecurity
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// As an IUnknown-based interface it is reached through early-bound vtable calls only, with no
    /// IDispatch for late-bound callers.
    /// </summary>
    [Guid("86F591C1-EA4B-4AC5-B1C0-5F58C1B02D64")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IChannelPermissions : IDisposable
    {
        #region Verification/Authentication

        bool IsChannelAccessAllowed();

        string ProtocolUser { get; set; }

        string ProtocolPassword { get; set; }

        string ProtocolDomain { get; set; }

        int ProtocolUserToken { get; }

        #endregion

        #region ClientApp Methods (AccessControlPanel)

        void Clear();

        void AddUserPermissions(string User, bool channelAccessAllow, bool channelAccessDeny);

        void Save();

        int GetEntityCount();

        void GetUserPermissions(int index, out string user, out bool channelAccessAllow, out bool channelAccessDeny, out bool isValidAccount);

        #endregion
    }
}
