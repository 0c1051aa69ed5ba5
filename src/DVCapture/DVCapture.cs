/*
 * Wraps a COM capture object from Interop.IEEE1394Srv in a remotable MarshalByRefObject and
 * forwards each IDVCapture call to it unchanged. The constructor creates the COM object and hands
 * it the owner information. It then creates the remoting lease with a sponsor, and increments a
 * performance counter shared by all instances. Dispose(true) releases the COM object, drops the
 * lease and decrements that counter. The finalizer only marks the instance disposed. The
 * forwarding methods need the COM object, which Dispose clears.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Lifetime;

using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.DVCapture;

namespace IxmeZo.Mseries.DVCapture
{
	public class DVCapture: MarshalByRefObject, IDisposable, IDVCapture
	{
		static DVCapture()
		{
		}

		private ILease ilease = null;
        private Interop.IEEE1394Srv.IDVCapture idvCapture = null;
		private bool disposed = false;
		private string clientHostName = null;
		/// <summary>
		/// Static, so one counter is shared by every instance; the first constructor that finds the
		/// category creates it, and later instances reuse it.
		/// </summary>
		private static PerformanceCounter _DVCaptureInstances  = null;
		private UserCredentials2  _userCredentials = null;

		public DVCapture(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
            idvCapture = new Interop.IEEE1394Srv.DVCaptureClass();
            // The same COM object is reached through a second interface to record its owner; this
            // happens before any forwarded call can reach it.
            Interop.IEEE1394Srv.IAppServerLogOwner logOwner = (Interop.IEEE1394Srv.IAppServerLogOwner) idvCapture;
            logOwner.SetOwnerInfo(suite, user, app, appServerUuid, chanMask, userToken);

			// Calling this here creates the lease and registers the sponsor at construction; the
			// null check in the override makes later calls by remoting return that same lease.
			InitializeLifetimeService();

			// A missing category or a counter failure is swallowed so construction still succeeds;
			// the counter then stays null or unchanged.
			try
			{
				if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
				{
					if (_DVCaptureInstances == null)
					{
						_DVCaptureInstances = new PerformanceCounter ("IxmeZo AppService", "DVCapture instances", false);
					}
					_DVCaptureInstances.Increment(); 
				}
			}
			catch {}
		}

		/// <summary>
		/// Runs only if Dispose was never called; with false it sets the disposed flag but neither
		/// releases the COM object nor decrements the counter.
		/// </summary>
		~DVCapture ()
		{
            Dispose(false);
		}

		public override object InitializeLifetimeService ()
		{
			// Guards against building and registering a second lease when the method runs again
			// after the constructor's call.
			if (ilease == null)
			{
				ilease = (ILease) base.InitializeLifetimeService();
				// The sponsor is built around this instance and registered so the lease consults
				// it.
				ilease.Register (new Utility.ServerUtil.DisposingSponsor (this));
			}

			return ilease;
		}
		#region properties
		public string ClientHostName
		{
			set
			{
				clientHostName = value;
			}
			get
			{
				return clientHostName;
			}
		}
		public IxmeZo.Mseries.Security.UserCredentials2 UserCredentials		
		{
			set
			{
				_userCredentials = value;
			}
		}
		#endregion properties

		public void Dispose()
		{
			Dispose(true);
			// Explicit disposal has already done all cleanup, so the finalizer is suppressed.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose (bool disposeManagedResources)
		{
			// The flag makes a repeated Dispose a no-op, so the counter is decremented at most
			// once per instance.
			if (!this.disposed)
			{
				if (disposeManagedResources) 
				{
                    if (idvCapture != null)
                    {
                        // Decrements the runtime wrapper's reference count on the COM object.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(idvCapture);
                    }

                    idvCapture = null;
					ilease = null;
					// The counter is null when the category never existed, and then neither the
					// increment nor the decrement happens. A counter failure is swallowed here as
					// in the constructor, so Dispose still completes.
					if (_DVCaptureInstances != null)
					{
						try
						{
							_DVCaptureInstances.Decrement();
						}
						catch {}
					}
				}
				this.disposed = true;
			}
		}

        /// <summary>
        /// Each public method from here passes its arguments straight to the COM object and returns
        /// its results unmodified; out parameters are filled by the COM call.
        /// </summary>
        public void SetPreviewWindowForeground()
        {
            idvCapture.SetPreviewWindowForeground();
        }

        public void FixedLengthImport(string uml, string sysVideoFmt, object duration)
        {
            idvCapture.FixedLengthImport(uml, sysVideoFmt, duration);
        }

        public void SetPreviewWindowMessageDrain(int hwndMessageWindow)
        {
            idvCapture.SetPreviewWindowMessageDrain(hwndMessageWindow);
        }

        /// <summary>
        /// The transfer result comes back as an int HRESULT in the out parameter rather than as an
        /// exception.
        /// </summary>
        public void GetXfrResult(out int xfrHR)
        {
            idvCapture.GetXfrResult(out xfrHR);
        }

        public object GetPreviewWindowHandle()
        {
            return idvCapture.GetPreviewWindowHandle();
        }

        public void GetFrameRate(out int frameRate)
        {
            idvCapture.GetFrameRate(out frameRate);
        }

        public void IsDeviceConnected(out int connected)
        {
            idvCapture.IsDeviceConnected(out connected);
        }

        public void GetDroppedFrames(out int dropped)
        {
            idvCapture.GetDroppedFrames(out dropped);
        }

        public void FastForward(int withPreview)
        {
            idvCapture.FastForward(withPreview);
        }

        public void ShuttleForward(int speed)
        {
            idvCapture.ShuttleForward(speed);
        }

        public void Pause(int freezeOnly)
        {
            idvCapture.Pause(freezeOnly);
        }

        /// <summary>
        /// Returns two values from one call: whether a seek is in progress and the seek's HRESULT.
        /// </summary>
        public void GetSeekResult(out int isSeeking, out int seekHR)
        {
            idvCapture.GetSeekResult(out isSeeking, out seekHR);
        }

        public void ShuttleReverse(int speed)
        {
            idvCapture.ShuttleReverse(speed);
        }

        public void GetDeviceMode(out int mode)
        {
            idvCapture.GetDeviceMode(out mode);
        }

        public void GetTimecode(out string timecode)
        {
            idvCapture.GetTimecode(out timecode);
        }

        public void Initialize(int bimport)
        {
            idvCapture.Initialize(bimport);
        }

        public void GetRemaining(out string timecode)
        {
            idvCapture.GetRemaining(out timecode);
        }

        public void Export(string uml)
        {
            idvCapture.Export(uml);
        }

        public void ProvidesPreview()
        {
            idvCapture.ProvidesPreview();
        }

        public void InitializeEx(int bimport, int preview)
        {
            idvCapture.InitializeEx(bimport, preview);
        }

        public void SetPreviewWindowStyleEx(int wsStyle)
        {
            idvCapture.SetPreviewWindowStyleEx(wsStyle);
        }

        public void Run()
        {
            idvCapture.Run();
        }

        public void Stop()
        {
            idvCapture.Stop();
        }

        public void SingleFrameMove(int forward)
        {
            idvCapture.SingleFrameMove(forward);
        }

        public void SetHostFormat(int format)
        {
            idvCapture.SetHostFormat(format);
        }

        public void SetParentWindow(int hwndParent)
        {
            idvCapture.SetParentWindow(hwndParent);
        }

        public void GetDeviceFormat(out int format)
        {
            idvCapture.GetDeviceFormat(out format);
        }

        public void SetPreviewWindowPos(int left, int top, int width, int height, int visible)
        {
            idvCapture.SetPreviewWindowPos(left, top, width, height, visible);
        }

        public void Import(string uml, string sysVideoFmt)
        {
            idvCapture.Import(uml, sysVideoFmt);
        }

        public void SetPreviewWindowStyle(int wsStyle)
        {
            idvCapture.SetPreviewWindowStyle(wsStyle);
        }

        public void SetPreviewWindowOwner(int hwndOwner)
        {
            idvCapture.SetPreviewWindowOwner(hwndOwner);
        }

        /// <summary>
        /// The timecode is typed object and handed through as-is; its accepted form is decided by
        /// the COM object.
        /// </summary>
        public void SeekTimecode(object timecode)
        {
            idvCapture.SeekTimecode(timecode);
        }

        public void Rewind(int withPreview)
        {
            idvCapture.Rewind(withPreview);
        }

        /// <summary>
        /// Progress is reported by the COM object through the out parameter; no scaling or checking
        /// happens here.
        /// </summary>
        public void GetProgress(out int progress)
        {
            idvCapture.GetProgress(out progress);
        }
    }

}
