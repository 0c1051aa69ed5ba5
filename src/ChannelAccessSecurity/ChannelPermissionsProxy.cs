/*
 * Wraps an IChannelPermissions object, which may be a remoting proxy, and forwards every property
 * and method to it, adding trace logging and turning a SocketException from the wrapped call into
 * a RemotingTimeoutException with the same message. At construction it looks up the wrapped
 * object's remoting lease. If one is found, a 30-second timer renews that lease whenever it is
 * active and has 60 seconds or less left, so the remote object stays alive between calls. Dispose
 * disposes the wrapped object, stops the timer and drops every reference, after which the members
 * can no longer be used.
 */
namespace IxmeZo.Mseries.ChannelAccessSecurity
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting.Proxies;
    using NLog;
    using System.Timers;
    using IxmeZo.Utility.ServerUtil;

    /// <summary>
    /// The class is exposed to COM under this fixed GUID; with ClassInterfaceType.None, COM clients
    /// get no generated class interface and reach the object only through the interfaces it
    /// implements.
    /// </summary>
    [Guid("213EE144-E672-4DE8-94A4-D03FA01D4906")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ChannelPermissionsProxy : IChannelPermissions, IDisposable
    {
        /// <summary>
        /// Target that every member forwards to; it is set in the constructor and nulled by
        /// Dispose, so any member called after Dispose fails with a NullReferenceException.
        /// </summary>
        private IChannelPermissions ichannelPermissions;
        /// <summary>
        /// Raises OnTimedEvent every 30 seconds, but is enabled only once a lease has been found.
        /// </summary>
        private System.Timers.Timer leaseTimer;
        private RealProxy realProxy;
        private object transparentProxy;
        /// <summary>
        /// Lease of the remote object, or null when none could be obtained, in which case the timer
        /// never runs.
        /// </summary>
        private ILease ilease;
        private int systemTimeout;
        /// <summary>
        /// Makes the cleanup in Dispose(bool) run once, however many times Dispose or the finalizer
        /// calls it.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The TraceLogger for this class
        /// </summary>
        private static Logger traceLogger = LogManager.GetCurrentClassLogger();

        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken );

        private const int SECURITY_IMPERSONATION = 2;

        #region LifeTime Management

        /// <summary>
        /// ChannelPermissionsProxy constructor
        /// </summary>
        public ChannelPermissionsProxy(int systemTimeout, IChannelPermissions ichannelPermissions)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { systemTimeout, ichannelPermissions } ));
            }

            this.systemTimeout = systemTimeout;
            this.ichannelPermissions = ichannelPermissions;

            // The lease lookup reads ichannelPermissions, so this call must stay after the
            // assignments above.
            SetupLeaseTimer();
        }

        /// <summary>
        /// ChannelPermissionsProxy destructor
        /// </summary>
        ~ChannelPermissionsProxy()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            // From the finalizer only the disposed flag is set; the wrapped object and the timer
            // may already have been finalized, so they are not touched.
            Dispose(false);
        }

        public void Dispose()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            Dispose(true);
            // Cleanup is complete, so the finalizer need not run for this object.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposeManagedResources)
        {
            if (!disposed)
            {
                if (disposeManagedResources)
                {
                    // We are able to clean up the resources
                    ichannelPermissions.Dispose();
                    ichannelPermissions = null;
                    // Stops further lease renewals for the wrapped object, which has just been
                    // disposed.
                    leaseTimer.Enabled = false;
                    leaseTimer = null;
                    realProxy = null;
                    transparentProxy = null;
                    ilease = null;
                }
                disposed = true;
            }
        }

        #endregion

        #region Client Lease Management (keeps COM object from timing out due to lack of activity)

        private void SetupLeaseTimer()
        {
            try
            {
                leaseTimer = new System.Timers.Timer();

                leaseTimer.Interval = 30000; // 30 seconds
                leaseTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                // The timer starts disabled and is switched on only after a lease is found below,
                // so a wrapped object without a lease never causes ticks.
                leaseTimer.Enabled = false;

                // A proxy is a limited interface to the real object that knows how to talk across
                // a network boundary.
                realProxy = RemotingServices.GetRealProxy(ichannelPermissions);

                // Each null check below ends the setup with the timer still off; this is the path
                // taken when the object has no real proxy, no transparent proxy or no lease.
                if (realProxy != null)
                {
                    transparentProxy = realProxy.GetTransparentProxy();

                    if (transparentProxy != null)
                    {
                        // GetLifetimeService is a MarshalByRefObject call that goes through the
                        // proxy and returns the remote object's lease; if the cast or the remote
                        // call throws, the catch below leaves the timer disabled.
                        ilease = (ILease)((MarshalByRefObject)transparentProxy).GetLifetimeService();

                        if (ilease != null)
                        {
                            leaseTimer.Enabled = true;
                        }
                    }
                }
            }
            catch
            {
                // no big deal really
            }
        }

        /// <summary>
        /// Runs on each 30-second tick on a thread-pool thread and renews the lease only when it is
        /// close to expiring; failures of the remote lease calls are swallowed so later ticks still
        /// run.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (ilease != null)
                {
                    double timeLeft = ilease.CurrentLeaseTime.TotalSeconds;
                    // With a 30-second interval and a 60-second threshold, a lease that is
                    // counting down is checked at least once while it has between 30 and 60
                    // seconds left. For example, 45 seconds left passes this test, while 90
                    // seconds left is skipped until the next tick finds 60. A lease that is not
                    // active is left alone.
                    if ((ilease.CurrentState == LeaseState.Active) && (timeLeft <= 60))
                    {
                        // After a renewal to two minutes the lease is back at 60 seconds about two
                        // ticks later, so an idle proxy is renewed about once a minute.
                        ilease.Renew(TimeSpan.FromMinutes(2));
                    }
                }
            }
            catch
            {
                // best effort
            }
        }

        #endregion

        #region IChannelPermissions Members

        /// <summary>
        /// Get/Set the protocol password to be used for authentication
        /// </summary>
        public string ProtocolPassword
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(string.Empty);
                }

                // This default is never returned on failure: a SocketException is rethrown as a
                // RemotingTimeoutException, and other exceptions pass through unchanged.
                string passwordString = string.Empty;

                try
                {
                    passwordString = ichannelPermissions.ProtocolPassword;
                }
                catch (SocketException socketException)
                {
                    // Callers see a network failure as a remoting timeout, with the original
                    // SocketException kept as the inner exception.
                    throw new RemotingTimeoutException(socketException.Message, socketException);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    // A fixed word is logged in place of the password, so the value does not reach
                    // the trace log.
                    traceLogger.Trace("returning: PASSWORD");
                }

                return passwordString;
            }
            set
            {
                if (traceLogger.IsTraceEnabled)
                {
                    // As in the getter, only a placeholder is logged; this call has no try block,
                    // so a SocketException reaches the caller unwrapped.
                    traceLogger.Trace(ServerUtil.GetParametersString(new object[] { "PASSWORD" }));
                }

                ichannelPermissions.ProtocolPassword = value;
            }
        }

        /// <summary>
        /// Get/Set the protocol user to be used for authentication
        /// </summary>
        public string ProtocolUser
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(string.Empty);
                }

                string userString = string.Empty;

                try
                {
                    userString = ichannelPermissions.ProtocolUser;
                }
                catch (SocketException socketException)
                {
                    throw new RemotingTimeoutException(socketException.Message, socketException);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    // The user name is masked in the log the same way as the password.
                    traceLogger.Trace("returning: USERNAME");
                }

                return userString;
            }
            set
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(ServerUtil.GetParametersString(new object[] { "USERNAME" }));
                }

                // A SocketException from this call also reaches the caller unwrapped.
                ichannelPermissions.ProtocolUser = value;
            }
        }

        /// <summary>
        /// Get/Set the protocol domain to be used for authentication
        /// </summary>
        public string ProtocolDomain
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(string.Empty);
                }

                string domainString = string.Empty;

                try
                {
                    domainString = ichannelPermissions.ProtocolDomain;
                }
                catch (SocketException socketException)
                {
                    throw new RemotingTimeoutException(socketException.Message, socketException);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    // Unlike the user and the password, the domain value itself is written to the
                    // trace log.
                    traceLogger.Trace("returning: " + domainString);
                }

                return domainString;
            }
            set
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(ServerUtil.GetParametersString(new object[] { value }));
                }

                try
                {
                    ichannelPermissions.ProtocolDomain = value;
                }
                catch (SocketException socketException)
                {
                    throw new RemotingTimeoutException(socketException.Message, socketException);
                }
            }
        }

        /// <summary>
        /// Get the protocol user token
        /// </summary>
        public int ProtocolUserToken
        {
            get
            {
                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace(string.Empty);
                }

                int userToken = 0;

                try
                {
                    userToken = ichannelPermissions.ProtocolUserToken;
                }
                catch (SocketException socketException)
                {
                    throw new RemotingTimeoutException(socketException.Message, socketException);
                }

                if (traceLogger.IsTraceEnabled)
                {
                    traceLogger.Trace("returning: " + userToken);
                }

                return userToken;
            }
        }

        /// <summary>
        /// Returns if channel access is allowed
        /// </summary>
        public bool IsChannelAccessAllowed()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            bool isChannelAccessAllowed = false;

            try
            {
                // The access decision is made entirely by the wrapped object; the proxy adds only
                // logging and exception translation.
                isChannelAccessAllowed = ichannelPermissions.IsChannelAccessAllowed();
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + isChannelAccessAllowed.ToString());
            }

            return isChannelAccessAllowed;
        }

        /// <summary>
        /// For GUI, clear the in-memory table of Channel User Permissions
        /// </summary>
        public void Clear()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            try
            {
                ichannelPermissions.Clear();
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// For GUI, add User/Permission to the in-memory table
        /// </summary>
        public void AddUserPermissions(string User, bool channelAccessAllow, bool channelAccessDeny)
        {
            if (traceLogger.IsTraceEnabled)
            {
                // The user name is masked, so only the two flags are recorded in the log.
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { "USERNAME", channelAccessAllow, channelAccessDeny }));
            }

            try
            {
                ichannelPermissions.AddUserPermissions(User, channelAccessAllow, channelAccessDeny);
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// For GUI, Save the in-memory table to the permissions database
        /// </summary>
        public void Save()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            try
            {
                ichannelPermissions.Save();
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }
        }

        /// <summary>
        /// For GUI, Get the count of entities in the in-memory table
        /// </summary>
        public int GetEntityCount()
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(string.Empty);
            }

            int entityCount = 0;

            try
            {
                entityCount = ichannelPermissions.GetEntityCount();
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace("returning: " + entityCount);
            }

            return entityCount;
        }

        /// <summary>
        /// For GUI, Get the config data for the specified index
        /// </summary>
        public void GetUserPermissions(int index, out string user, out bool channelAccessAllow, out bool channelAccessDeny, out bool isValidAccount)
        {
            if (traceLogger.IsTraceEnabled)
            {
                traceLogger.Trace(ServerUtil.GetParametersString(new object[] { index }));
            }

            try
            {
                // The out parameters are assigned by the wrapped call; if it throws, the rethrow
                // leaves this method without returning, so they need no values here.
                ichannelPermissions.GetUserPermissions(index, out user, out channelAccessAllow, out channelAccessDeny, out isValidAccount);
            }
            catch (SocketException socketException)
            {
                throw new RemotingTimeoutException(socketException.Message, socketException);
            }

            if (traceLogger.IsTraceEnabled)
            {
                // The returned user is masked, while the three flags are logged as returned.
                traceLogger.Trace("returning: " + ServerUtil.GetParametersString(new object[] { "USERNAME", channelAccessAllow, channelAccessDeny, isValidAccount }));
            }
        }

        #endregion
    }
}
