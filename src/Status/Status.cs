using System;
using System.Runtime.Remoting.Lifetime;
using IxmeZo.Utility.ServerUtil;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ss = Interop.statussvr;
using sm = Interop.svrmon;

namespace IxmeZo.Mseries.Status
{
    /// <summary>
    /// Status Server Interface object.
    /// </summary>
    public class Status : MarshalByRefObject, IDisposable, IStatusSvr, IStartupStatus, IMseriesIdInfo, ISysMsg
    {
        // To protect interface object from the garbage collector.
        private ILease ilease = null;

        // Bapco status server.
        private ss.IStatusSvr istatus;
        private ss.IStartupStatus istartupStatus;
        private ss.IMseriesIdInfo imseriesIdInfo;
        private ss.ISysMsg isysMsg;

        private sm.SvrMon svrMon;
        private sm.ISvrStartupStatus isvrStartupStatus;
        private sm.ISvrInfo isvrInfo;
        private sm.ISvrSysMsg isvrSysMsg;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Status()
        {
            // The role must be known first, because it decides which native component the
            // constructor creates.
            CheckIfK2Server();

            // Only one of the two native components is created, and the other's fields stay null.
            // This is why each call that serves both roles branches on IsK2Server.
            if (IsK2Server)
            {
                svrMon = new sm.SvrMonClass();
                // The interface fields are casts of this one instance, so releasing svrMon in
                // Dispose covers all of them.
                isvrStartupStatus = svrMon;
                isvrInfo = (sm.ISvrInfo)svrMon;
                isvrSysMsg = (sm.ISvrSysMsg)svrMon;
            }
            else
            {
                // Create bapco status server instance.
                istatus = new ss.StatusSvrClass();

                // Get interface pointers.
                istartupStatus = (ss.IStartupStatus)istatus;
                // These interfaces come from the same instance as istatus, which is the only
                // reference Dispose releases.
                imseriesIdInfo = (ss.IMseriesIdInfo)istatus;
                isysMsg = (ss.ISysMsg)istatus;
            }

            // Get a reference to the lifetime service object for this
            // instance. We need this to keep the interface object alive.
            this.InitializeLifetimeService();
        }

        /// <summary>
        /// Releases the resources held by this object.
        /// </summary>
        ~Status()
        {
            // Release resources.
            Dispose(false);
        }

        /// <summary>
        /// The lease is created once, and later calls return the same lease. This keeps the sponsor
        /// from being registered more than once.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // Get the instances's lifetime service object if it's not already intialized.
            if (ilease == null)
            {
                // Note: This object will be removed from memory when the GC
                //       checks do not revel any live references to the object instance.
                ilease = (ILease)base.InitializeLifetimeService();

                // Register a sponsor to call when the object is being destroyed.
                ilease.Register(new DisposingSponsor(this));
            }

            return ilease;
        }

        private void CheckIfK2Server()
        {
            try
            {
                // Only whether the key exists decides the role; none of its values are read. Any
                // exception while opening it leaves the flag false, so the server is treated as
                // the non-K2 role.
                using (RegistryKey testKey = Registry.LocalMachine.OpenSubKey("Software\\IxmeZo Group\\MAN\\ServerRoles"))
                {
                    if (testKey != null)
                    {
                        _isK2Server = true;
                    }
                }
            }
            catch
            {
            }
        }

        private bool _isK2Server = false;
        public bool IsK2Server
        {
            get { return _isK2Server; }
        }


        #region IDisposable Members

        // External method for disposing the bapco interface object for this object.
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer would have nothing left to do.
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        // Worker method for disposing the bapco interface object for this object.
        /// <summary>
        /// Actually does the work of disposing of the service.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            // Protect against being disposed twice.
            if (!this.disposed)
            {
                // The COM objects are released only on an explicit Dispose. The finalizer path
                // passes false and leaves them alone.
                if (disposeManagedResources)
                {
                    // Release references to bapco objects.
                    if (this.istatus != null)
                        Marshal.ReleaseComObject(this.istatus);

                    if (this.svrMon != null)
                        Marshal.ReleaseComObject(this.svrMon);

                    // The interface fields point at the released instances, so they are cleared
                    // along with them.
                    istatus = null;
                    istartupStatus = null;
                    imseriesIdInfo = null;
                    isysMsg = null;
                    ilease = null;
                    svrMon = null;
                    isvrStartupStatus = null;
                    isvrInfo = null;
                    isvrSysMsg = null;
                }

                // Flag that instance was disposed.
                this.disposed = true;
            }
        }

        #endregion


        #region IStatusSvr Methods

        /// <summary>
        /// Provide the system mode.
        /// </summary>
        /// <param name="mode" type="int">
        /// Output parameter that provides the system mode.
        /// </param>
        public void GetSystemMode(out int mode)
        {
            istatus.GetSystemMode(out mode);
        }

        /// <summary>
        /// Run the Windows Explorer shell.
        /// </summary>
        public void RunWindowsShell()
        {
            istatus.RunWindowsShell();
        }

        /// <summary>
        /// Set the system mode.
        /// </summary>
        /// <param name="mode" type="int">
        /// Input parameter that provides the system mode.
        /// </param>
        public void SetSystemMode(int mode)
        {
            istatus.SetSystemMode(mode);
        }

        /// <summary>
        /// Restart the system.
        /// </summary>
        public void SystemRestart()
        {
            istatus.SystemRestart();
        }

        /// <summary>
        /// Shutdown the system.
        /// </summary>
        public void SystemShutdown()
        {
            istatus.SystemShutdown();
        }

        #endregion


        #region IStartupStatus Methods

        /// <summary>
        /// Report system status.
        /// </summary>
        /// <param name="stage" type="BootStage">
        /// Output parameter that provides the boot stage.
        /// </param>
        /// <param name="code" type="Bootcode">
        /// Output parameter that provides the boot code.
        /// </param>
        public void GetStatus(out BootStage stage, out BootCode code)
        {
            if (IsK2Server)
            {
                sm._BootStage s;
                sm._BootCode c;
                isvrStartupStatus.GetStatus(out s, out c);
                // The casts convert by numeric value, so the native and managed enums must keep
                // matching underlying values.
                stage = (BootStage)s;
                code = (BootCode)c;
            }
            else
            {
                ss._BootStage s;
                ss._BootCode c;
                istartupStatus.GetStatus(out s, out c);
                stage = (BootStage)s;
                code = (BootCode)c;
            }
        }

        #endregion


        #region IMseriesIdInfo Methods

        /// <summary>
        /// Report M-Series ID value.
        /// </summary>
        /// <param name="idc" type="IdComp">
        /// Input parameter that specifies the identification component.
        /// </param>
        /// <param name="val" type="System.String">
        /// Output parameter that provides the M-Series identification string.
        /// </param>
        public void GetValue(IdComp idc, out string val)
        {
            val = "";

            // Convert the MAN wrapper id component enum value into a DNS id component enum value.
            if (this.IsK2Server == false)
            {
                // This converts by numeric value, so each IdComp member must have the same number
                // in the native enum.
                imseriesIdInfo.GetValue((ss._IdComp)idc, out val);
            }
            else
            {
                isvrInfo.GetValue((sm._IdComp)idc, out val);
            }
        }

        #endregion


        #region ISysMsg Methods

        /// <summary>
        /// Report info about a system fault. The args reference is passed straight through to the
        /// native component.
        /// </summary>
        /// <param name="msg" type="int">
        /// Input parameter that specifies one of the SysMsg message values.
        /// </param>
        /// <param name="args" type="sbyte&">
        /// The sbyte argument is to be interpreted based on the msg value.
        /// </param>
        public void SendSysMsg(int msg, ref sbyte args)
        {
            if (this.IsK2Server == false)
            {
                isysMsg.SendSysMsg(msg, ref args);
            }
            else
            {
                isvrSysMsg.SendSysMsg(msg, ref args);
            }
        }

        #endregion
    }
}
