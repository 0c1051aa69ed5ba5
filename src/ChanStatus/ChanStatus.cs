using System;
using Interop.ChanStatusSrv;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using IxmeZo.Mseries.Security;

namespace IxmeZo.Mseries.ChanStatus
{
   /// <summary>
   /// Remotable wrapper over the COM channel-status component. Every IChanStatus member passes its
   /// call straight to ichanStatus.
   /// </summary>
   public class ChanStatus : MarshalByRefObject, IDisposable, IChanStatus
   {
      private ILease ilease = null;
      Interop.ChanStatusSrv.IChanStatus ichanStatus;
      private bool disposed = false; 

      private string clientHostName;

      /// <summary>
      /// This field is static, so one counter is shared by every instance in the process and tracks
      /// the number of live wrappers.
      /// </summary>
      private static PerformanceCounter _ChanStatusInstances;

      public ChanStatus(string suite, string user, string app, string appServerUuid, int channelNumber, int userToken)
      {
         // take some retries just in case server is not registered.
         int count;
         // The loop stops at the first non-null instance and tries at most three times.
         for(count=0;count < 3;count++) 
         {
            ichanStatus = new Interop.ChanStatusSrv.ChanStatusClass();
            if (ichanStatus != null)
               break;
         }

         // The owner mask passed to SetOwnerInfo has one bit per channel. For example, channel 3 gives 1
         // << 3 = 8.
         ichanStatus.ChannelNum = channelNumber;
         ((IAppServerLogOwner)ichanStatus).SetOwnerInfo(suite, user, app, appServerUuid, 1 << channelNumber, userToken);

         // initialize the lifetime service
         InitializeLifetimeService();

         try
         {
            // The counter is used only if the category already exists. The first instance that
            // finds it creates a writable counter, and later instances reuse it.
            if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
            {
               if (_ChanStatusInstances == null)
                  _ChanStatusInstances = new PerformanceCounter("IxmeZo AppService", "ChanStatus instances", false);
               _ChanStatusInstances.Increment();
            }
         
         }
         catch (Exception ex)
         {
            // Counter errors are written to the server log and then swallowed, so the constructor
            // still succeeds without counting this instance.
            Interop.AppServerLog.AppServerLog entryPoint = new Interop.AppServerLog.AppServerLog();
            string msg = "ChanStatus: " + ex.Message;
            entryPoint.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, msg);
         }
      }

      /// <summary>
      /// The finalizer passes false, so it never decrements the shared counter. Only an explicit
      /// Dispose call does that.
      /// </summary>
      ~ChanStatus()
      {
         Dispose(false);
      }

      /// <summary>
      /// The lease is created once, with a DisposingSponsor registered for this object, and later
      /// calls return the same lease. The constructor calls this method so the sponsor is in place
      /// from the start.
      /// </summary>
      public override object InitializeLifetimeService()
      {
         if (ilease == null)
         {
            ilease = (ILease)base.InitializeLifetimeService();
            ilease.Register(new IxmeZo.Utility.ServerUtil.DisposingSponsor(this));
         }

         return ilease;
      }

      public string ClientHostName
      {
         get { return clientHostName; }
         set { clientHostName = value; }
      }

      UserCredentials2 _userCredentials = null;
      public UserCredentials2 UserCredentials
      {
         set { _userCredentials = value; }
      }
      #region IDisposable Members
      // Implement IDisposable.
      // Do not make this method virtual.
      // A derived class should not be able to override this method.
      public void Dispose()
      {
         Dispose(true);
         // Take yourself off of the Finalization queue 
         // to prevent finalization code for this object
         // from executing a second time.
         GC.SuppressFinalize(this);
      }

      // Dispose(bool disposeManagedResources) executes in two distinct scenarios.
      // If disposeManagedResources = true then the method has been called directly
      // or indirectly by a user's code. Managed and unmanaged resources
      // can be disposed.
      // If disposeManagedResources = false then the method has been called by the
      // runtime from inside the finalizer and you should not reference (access)
      // other managed objects, as they already have been garbage collected.
      // Only unmanaged resources can be disposed.
      protected virtual void Dispose(bool disposeManagedResources)
      {
         // Process only if mananged and unmanaged resources have
         // not been disposed of.
         if (!disposed)
         {
            // If disposeManagedResources is true, it means that Dispose(bool) 
            // is called directly or indirectly by the user's code. Therefore,
            // both managed and unmanaged resources can be disposed.
            if (disposeManagedResources)
            {
               // if disposing equals true, dispose all managed 
               // and unmanaged resources.
               ichanStatus = null;

               // release performance counter
               if (_ChanStatusInstances != null)
                  _ChanStatusInstances.Decrement();

            }

            // Note that this is not thread safe.
            // Another thread could start disposing the object
            // after the managed resources are disposed,
            // but before the disposed flag is set to true.
            // If thread safety is necessary, it must be
            // implemented by the client.

         }
         // Because this is set outside the check, repeated Dispose calls do nothing more. The
         // counter is decremented at most once per instance.
         disposed = true;
      }
      #endregion
      #region IChanStatus Members
      /// <summary>
      /// After Dispose(true), ichanStatus is null, so any member below throws
      /// NullReferenceException.
      /// </summary>
      public string ChannelName
      {
         get
         {
            return ichanStatus.ChannelName;
         }
         set
         {
            ichanStatus.ChannelName = value;
         }
      }
      public int GetMonitorWndInfo(out int left, out int top, out int width, out int height)
      {
         return ichanStatus.GetMonitorInfo(out left, out top, out width, out height);
      }

      public void SetThumbnail(object jpeg)
      {
         ichanStatus.SetThumbnail(jpeg);
      }

      public void ClearThumbnail()
      {
         ichanStatus.ClearThumbnail();
      }

      /// <summary>
      /// startUpdateNum is passed by reference and may come back changed. Both update numbers go
      /// straight to the COM component.
      /// </summary>
      public object GetStatusRange(string statusQuery, ref int startUpdateNum, out int endUpdateNum)
      {
         return ichanStatus.GetStatusRange(statusQuery, ref startUpdateNum, out endUpdateNum);
      }
      public void SetMonitorInfo(int left, int top, int width, int height, int monitorHwnd)
      {
         ichanStatus.SetMonitorInfo(left, top, width, height, monitorHwnd);
      }
      public int ChannelNum
      {
         get
         {
            return ichanStatus.ChannelNum;
         }
         set
         {
            ichanStatus.ChannelNum = value;
         }
      }
      public string MonitorMode
      {
         get
         {
            return ichanStatus.MonitorMode;
         }
         set
         {
            ichanStatus.MonitorMode = value;
         }
      }
      public object GetStatus(string statusQuery)
      {
         return ichanStatus.GetStatus(statusQuery);
      }
      public string StatusTemplate
      {
         get
         {
            return ichanStatus.StatusTemplate;
         }
         set
         {
            ichanStatus.StatusTemplate = value;
         }
      }
      public void SetText(int textIndex, string text)
      {
         ichanStatus.SetText(textIndex, text);
      }
      #endregion IChanStatus Members
   }
}
