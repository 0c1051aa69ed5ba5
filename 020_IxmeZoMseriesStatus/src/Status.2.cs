using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Status
{
    public partial class Status : MarshalByRefObject
    {
        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Status()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources held by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Actually does the work of disposing of the service.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!disposed) {
                // Only an explicit Dispose touches the COM references; from the finalizer they may
                // already have been finalized.
                if (disposeManagedResources) {
                    // dispose of the managed objects.
                    if (istatus != null) {
                        // Only istatus is released here; the other interface references are just
                        // dropped.
                        Marshal.ReleaseComObject(istatus);
                    }
                    istatus = null;
                    istartupStatus = null;
                    imseriesIdInfo = null;
                    isysMsg = null;
                    ilease = null;
                }

                // Set on both paths so later Dispose calls do nothing.
                disposed = true;
            }
        }

        /// <summary>
        /// Provide the system mode.
        /// </summary>
        /// <param name="mode" type="int">
        /// Output parameter that provides the system mode.
        /// </param>
        public void GetSystemMode(out int mode)
        {
            // After Dispose the fields are null, so this and every other call throws
            // NullReferenceException.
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
            Interop.statussvr._BootStage stage1;
            Interop.statussvr._BootCode code1;

            istartupStatus.GetStatus(out stage1, out code1);
            // Each cast keeps the numeric value, so BootStage and BootCode must keep the same
            // numbers as the native enums. Nothing checks the range, so an unknown native value
            // comes back as an undefined member.
            stage = (BootStage)stage1;
            code = (BootCode)code1;
        }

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
            // IdComp is cast by number to the native enum, so both must keep matching values.
            Interop.statussvr._IdComp idc1 = (Interop.statussvr._IdComp)idc;
            imseriesIdInfo.GetValue(idc1, out val);
        }

        /// <summary>
        /// Report info about a system fault.
        /// </summary>
        /// <param name="msg" type="int">
        /// Input parameter that specifies one of the SysMsg message values.
        /// </param>
        /// <param name="args" type="sbyte&">
        /// The sbyte argument is to be interpreted based on the msg value.
        /// </param>
        public void SendSysMsg(int msg, ref sbyte args)
        {
            // args goes by reference, so the native call can change it.
            isysMsg.SendSysMsg(msg, ref args);
        }
    }

}
