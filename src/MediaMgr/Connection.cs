/*
 * Opens a session to an application server on a given host and holds the media manager created
 * from it. The constructor points a proxy at the host and, when a real user name is given, sets
 * explicit credentials. It then connects, creates the app server for the suite and application,
 * and creates the media manager. _connected becomes true only if every step succeeds; failures are
 * written to the console instead of thrown, so callers must check IsConnected. IsStillConnected
 * re-queries the server's boot status, while Dispose and Fail drop the held references.
 */
using System;
using IxmeZo.Mseries.AppServer;
using Security = IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.MediaMgr
{
    public class Connection : IDisposable
    {
        private bool _connected = false;

        private AppServerMgrProxy _appServerMgrProxy = null;
        private IAppServer _appServer = null;
        private IMediaMgr _mediaMgr = null;

        public Connection(string appname, string suitename, string host, Security.UserCredentials2 credentials)
        {
            try
            {
                _appServerMgrProxy = new AppServerMgrProxy();
                _appServerMgrProxy.SetHost(host);
                string userName = credentials.Name;
                string userPassword = credentials.ClearPassword;
                string userDomain = credentials.ClearDomain;

                // An empty name or the literal "<default>" skips this call, so the proxy connects
                // with whatever credentials it already has.
                if (!String.IsNullOrEmpty(userName) && (userName != "<default>"))
                {
                    _appServerMgrProxy.SetUserCredentials(userName, userPassword, userDomain, false);
                }
                if (!_appServerMgrProxy.Connect())
                {
                    Console.WriteLine("ERROR: Could not connect to AppService on host '" + host + "'. Check the host name.");
                    // Clearing the proxy also makes IsStillConnected return false without calling
                    // the server.
                    _appServerMgrProxy = null;
                    return;
                }
                bool nowFirst = false;
                _appServer = _appServerMgrProxy.CreateAppServer(suitename, appname, out nowFirst);
                _mediaMgr = _appServer.CreateMediaMgr(appname);
                _connected = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public bool IsConnected { get { return _connected; } }

        /// <summary>
        /// Unlike IsConnected, this makes a round trip to the server. Only a boot code of ALIVE
        /// counts as connected, and any exception from the status call is reported as disconnected.
        /// </summary>
        public bool IsStillConnected
        {
            get
            {
                bool bConnected = false;

                if (_connected && (_appServerMgrProxy != null))
                {
                    try
                    {
                        string hostname;
                        Status.BootStage bootstage = 0;
                        Status.BootCode bootcode = 0;
                        _appServerMgrProxy.GetSystemStatus(out hostname, out bootstage, out bootcode);
                        if (bootcode == Status.BootCode.ALIVE)
                        {
                            bConnected = true;
                        }
                        else
                        {
                            bConnected = false;
                        }
                    }
                    catch (Exception)
                    {
                        bConnected = false;
                    }
                }
                return bConnected;
            }
        }

        public IMediaMgr MediaMgr { get { return _mediaMgr; } }

        /// <summary>
        /// The media manager is disposed before the app server connection it came from is closed.
        /// Both fields are then nulled, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_mediaMgr != null)
            {
                ((IDisposable)_mediaMgr).Dispose();
            }
            if (_appServer != null)
            {
                _appServer.CloseConnection();
            }
            _mediaMgr = null;
            _appServer = null;
        }

        /// <summary>
        /// Drops the references without disposing or closing them, so a later Dispose has nothing
        /// to release.
        /// </summary>
        public void Fail()
        {
            _mediaMgr = null;
            _appServer = null;
        }
    }
}
