/*
 * Wraps one COM controller object from the ControlSrv interop library behind a remotable .NET
 * object that implements many player, recorder, multi-camera, subchannel and zoom interfaces.
 * CreateController builds the COM object and stores it under each interface it is cast to. It then
 * records owner info and credentials and opens the channel. Most other members forward their call
 * unchanged to one of those stored references, and the editor-returning members wrap the interop
 * editor in Editor or ScheduleEditor objects. A process-wide performance counter tracks instances:
 * it goes up in the constructor and down on explicit disposal, and CloseChannel ends the channel
 * and disposes the instance.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using IxmeZo.Mseries.Editor;
using IxmeZo.Mseries.Security;
using IxmeZo.Mseries.ScheduleEditor;
using System.Runtime.Remoting;

namespace IxmeZo.Mseries.Control
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remoting clients get a proxy to this instance rather
    /// than a copy, and the lease handling below governs how long that proxy stays valid. Call
    /// CreateController before any forwarding member, because those members dereference interface
    /// fields that are null until then.
    /// </summary>
    public class Control: MarshalByRefObject, IDisposable, ISimpleController, ISimpleController2, ITwoHeadPlayerRecorder, ISimplePlayerRecorder, ISimpleControllerAdmin, IMultiCamRecorder, ISimplePlayerRecorder2, IMultiCamPlayer, IMultiCam3, ISimplePlayerRecorder3, ISubchannel, IUltraZoom
    {
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hndl);

        /// <summary>
        /// Requests the lease first and then tries to count the new instance. A failure in the
        /// counting step is logged and swallowed, so construction does not fail for that reason.
        /// </summary>
        public Control()
        {
            // Calls the override below, which stores the base lease in ilease, so later calls from
            // the remoting layer get back the same lease object.
            InitializeLifetimeService();

            try
            {
                // Check for the performance counter existence and increment the Control Instances counter.
                if (PerformanceCounterCategory.Exists("IxmeZo AppService"))
                {
                    // The counter object is static and is created at most once per process, then
                    // reused by every later instance. It is opened with readOnly set to false so
                    // that Increment and Decrement are allowed.
                    if(_ControlInstances == null)
                    {
                        _ControlInstances = new PerformanceCounter("IxmeZo AppService", "Control instances", false);
                    }
                    _ControlInstances.Increment();
                }
            }
            catch(Exception e)
            {
                // Any exception from the category check, the counter creation or the increment
                // lands here. The message gets a "Control: " prefix and is written as an error
                // entry with code 0.
                Interop.AppServerLog.AppServerLog logger = new Interop.AppServerLog.AppServerLog();
                string errorMessage = "Control: " + e.Message;
                logger.LogMsg(Interop.AppServerLog.EntryPointMsgType.eErrorMsg, 0, errorMessage);
            }
        }

        /// <summary>
        /// The finalizer passes false, so the fields are left as they are and the instance counter
        /// is not decremented. Only the explicit Dispose clears references and decrements.
        /// </summary>
        ~Control()
        {
            Dispose(false);
        }

        /// <summary>
        /// Stores the lease from the base implementation on the first call and returns that stored
        /// object afterwards. Once Dispose(true) has cleared ilease, a further call asks the base
        /// again.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (ilease == null)
                ilease = (ILease)base.InitializeLifetimeService();
            return ilease;
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) after a
            // full disposal has already been done.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes any later call skip the work, so this path decrements the
        /// counter at most once per instance.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!this.disposed)
            {
                if (disposeManagedResources)
                {
                    // Clears all twelve references to the COM controller, along with the owner
                    // strings and the lease. Any forwarding member used after this hits a null
                    // reference.
                    isimpleController = null;
                    isimpleController2 = null;
                    isimpleControllerAdmin = null;
                    isimplePlayerRecorder = null;
                    isimplePlayerRecorder2 = null;
                    isimplePlayerRecorder3 = null;
                    itwoHeadPlayerRecorder = null;
                    imultiCamRecorder = null;
                    imultiCamPlayer = null;
                    imultiCam3 = null;
                    isubchannel = null;
                    izoom = null;
                    suite = null;
                    user = null;
                    app = null;
                    appServerUuid = null;
                    ilease = null;

                    // Check for the performance counter existence and decrement the Control Instances counter.
                    if (_ControlInstances != null)
                    {
                        // The counter is static and shared by all instances. It stays null only if
                        // no instance in the process ever created it.
                        _ControlInstances.Decrement();
                    }
                }
            }
            // Set on both paths, so a Dispose(false) from the finalizer also marks the instance as
            // done.
            disposed = true;
        }

        /// <summary>
        /// Creates the controller, sets its owner info and credentials and opens the channel
        /// </summary>
        public object CreateController(int channelIndex, string suite, string app, string appserveruuid, UserCredentials2 uc)
        {
            // Creates the COM controller. Each line below casts the same object to another
            // interface. That cast queries the COM object and throws InvalidCastException if the
            // object does not support the interface.
            isimpleController = new Interop.ControlSrv.SimpleControllerClass();
            isimpleController2 = (Interop.ControlSrv.ISimpleController2)isimpleController;
            isimpleControllerAdmin = (Interop.ControlSrv.ISimpleControllerAdmin)isimpleController;
            isimplePlayerRecorder = (Interop.ControlSrv.ISimplePlayerRecorder)isimpleController;
            isimplePlayerRecorder2 = (Interop.ControlSrv.ISimplePlayerRecorder2)isimpleController;
            isimplePlayerRecorder3 = (Interop.ControlSrv.ISimplePlayerRecorder3)isimpleController;
            itwoHeadPlayerRecorder = (Interop.ControlSrv.ITwoHeadPlayerRecorder)isimpleController;
            imultiCamRecorder = (Interop.ControlSrv.IMultiCamRecorder)isimpleController;
            imultiCamPlayer = (Interop.ControlSrv.IMultiCamPlayer)isimpleController;
            imultiCam3 = (Interop.ControlSrv.IMultiCam3)isimpleController;
            isubchannel = (Interop.ControlSrv.ISubchannel)isimpleController;
            izoom = (Interop.ControlSrv.IUltraZoom)isimpleController;
            // Must come after isimpleController is assigned, because SetOwnerInfoAndToken casts
            // that field. It also comes before OpenChannel, so owner info and credentials are in
            // place when the channel opens.
            SetOwnerInfoAndToken(channelIndex, suite, app, appserveruuid, uc);
            isimpleController.OpenChannel(channelIndex);
            // Returns this same instance, not a new object, so the caller's reference (a proxy
            // when called remotely) now drives the opened channel.
            return this;
        }

        public void RefreshChannelConfig(string changeHint)
        {
            isimpleController.RefreshChannelConfig(changeHint);
        }

        public string GenerateUniqueName(string seed, string delimiter)
        {
            return isimpleController.GenerateUniqueName(seed, delimiter);
        }

        /// <summary>
        /// Closes the channel on the COM side and then disposes this wrapper, which decrements the
        /// instance counter and clears every interface field. Call no other member afterwards.
        /// </summary>
        public void CloseChannel()
        {
            isimpleController.CloseChannel();
            Dispose();
        }

        public object GetResourceStatus(string resType, int resNum, string statusQuery)
        {
            return isimpleController.GetResourceStatus(resType, resNum, statusQuery);
        }

        public void GetCurrentBin(ref string volume, ref string bin)
        {
            isimpleController.GetCurrentBin(ref volume, ref bin);
        }

        public object GetStatusRange(string statusQuery, ref int startTick, ref int endTick)
        {
            return isimpleController.GetStatusRange(statusQuery, ref startTick, ref endTick);
        }

        public void OpenChannel(object chan)
        {
            isimpleController.OpenChannel(chan);
        }

        public void SetChannelProperty(string propertyName, object propertyValue)
        {
            isimpleController.SetChannelProperty(propertyName, propertyValue);
        }

        public object GetResourceStatusRange(string resType, int resNum, string statusQuery, ref int startTick, ref int endTick)
        {
            return isimpleController.GetResourceStatusRange(resType, resNum, statusQuery, ref startTick, ref endTick);
        }

        public object GetStatus(string statusQuery)
        {
            return isimpleController.GetStatus(statusQuery);
        }

        public object GetChannelProperty(string propertyQuery)
        {
            return isimpleController.GetChannelProperty(propertyQuery);
        }

        public void SetResourceProperty(string resType, int resNum, string propertyName, object propertyValue)
        {
            isimpleController.SetResourceProperty(resType, resNum, propertyName, propertyValue);
        }

        public void SetResourcePropertyEx(string resType, int resNum, string propertyName, object propertyValue, bool persist)
        {
            isimpleController.SetResourcePropertyEx(resType, resNum, propertyName, propertyValue, persist);
        }

        public void GetStorage(string volume, out int totalStorage, out int remainingStorage, ref string timeRemaining)
        {
            // The COM method takes the time-remaining value as a ref object, so the string is
            // boxed before the call and cast back afterwards. The cast throws InvalidCastException
            // if the COM side returns a value that is not a string, and a null result stays null.
            object boxedTimeRemaining = timeRemaining;
            isimpleController.GetStorage(volume, out totalStorage, out remainingStorage, ref boxedTimeRemaining);
            timeRemaining = (string)boxedTimeRemaining;
        }

        public object GetResourceProperty(string resType, int resNum, string propertyQuery)
        {
            return isimpleController.GetResourceProperty(resType, resNum, propertyQuery);
        }

        public void SetCurrentBin(string volume, string bin)
        {
            isimpleController.SetCurrentBin(volume, bin);
        }

        /// <summary>
        /// Returns true without consulting the COM controller.
        /// </summary>
        public bool IsChannelConnected()
        {
            return true;
        }

        public IScheduleEditor GetScheduleEditor()
        {
            // The COM schedule editor comes back as an object and is cast to the EventServerLib
            // interface before being wrapped. Each call creates a new wrapper.
            Interop.EventServerLib.IScheduleEditor scheduleEd = (Interop.EventServerLib.IScheduleEditor)isimpleController2.GetScheduleEditor();
            return new ScheduleEditor.ScheduleEditor(scheduleEd);
        }

        public void StartScheduler(string xml)
        {
            isimpleControllerAdmin.StartScheduler(xml);
        }

        /// <summary>
        /// From here through PrevFrame, members forward to the ISimplePlayerRecorder view of the
        /// controller and pass arguments and results through unchanged.
        /// </summary>
        public object GetProperty(string propertyQuery)
        {
            return isimplePlayerRecorder.GetProperty(propertyQuery);
        }

        public void Cue(object timecode)
        {
            isimplePlayerRecorder.Cue(timecode);
        }

        public string State
        {
            get { return isimplePlayerRecorder.State; }
        }

        public void FastForward()
        {
            isimplePlayerRecorder.FastForward();
        }

        public void BeginContextChange()
        {
            isimplePlayerRecorder.BeginContextChange();
        }

        public void CueRecord(object timecode)
        {
            isimplePlayerRecorder.CueRecord(timecode);
        }

        public void New(string name)
        {
            isimplePlayerRecorder.New(name);
        }

        public bool IsUnderConstruction
        {
            get { return isimplePlayerRecorder.IsUnderConstruction; }
        }

        public bool IsCued
        {
            get { return isimplePlayerRecorder.IsCued; }
        }

        public bool LoopPlayMode
        {
            get { return isimplePlayerRecorder.LoopPlayMode; }
            set { isimplePlayerRecorder.LoopPlayMode = value; }
        }

        public void SetEndLimit(object maxPos)
        {
            isimplePlayerRecorder.SetEndLimit(maxPos);
        }

        public void SetStartLimit(object minPos)
        {
            isimplePlayerRecorder.SetStartLimit(minPos);
        }

        /// <summary>
        /// Write-only: there is no getter, so the current setting cannot be read back through this
        /// class.
        /// </summary>
        public bool SuspendContinuousRecord
        {
            set { isimplePlayerRecorder.SuspendContinuousRecord = value; }
        }

        public string EndMode
        {
            get { return isimplePlayerRecorder.EndMode; }
            set { isimplePlayerRecorder.EndMode = value; }
        }

        public void Play()
        {
            isimplePlayerRecorder.Play();
        }

        public void ClearEndLimit()
        {
            isimplePlayerRecorder.ClearEndLimit();
        }

        public void ShuttlePlay(float shuttleRate)
        {
            isimplePlayerRecorder.ShuttlePlay(shuttleRate);
        }

        public bool IsLoaded
        {
            get { return isimplePlayerRecorder.IsLoaded; }
        }

        public void NextFrame()
        {
            isimplePlayerRecorder.NextFrame();
        }

        public void ClearStartLimit()
        {
            isimplePlayerRecorder.ClearStartLimit();
        }

        public string IdleMode
        {
            get { return isimplePlayerRecorder.IdleMode; }
            set { isimplePlayerRecorder.IdleMode = value; }
        }

        public void CommitContextChange(string contextTrigger)
        {
            isimplePlayerRecorder.CommitContextChange(contextTrigger);
        }

        public void Record()
        {
            isimplePlayerRecorder.Record();
        }

        public void CueReverse(object tcOffset)
        {
            isimplePlayerRecorder.CueReverse(tcOffset);
        }

        public void CueEnd()
        {
            isimplePlayerRecorder.CueEnd();
        }

        public void Eject()
        {
            isimplePlayerRecorder.Eject();
        }

        public void SetContinuousRecord(bool contRec, object length)
        {
            isimplePlayerRecorder.SetContinuousRecord(contRec, length);
        }

        public ISimpleEditor GetEditor()
        {
            // Wraps the interop editor in a new Editor on each call. No owner info is set on it
            // here, while GetPreviewEditor does set it.
            Interop.EditMgr.ISimpleEditor simpleUnitEditor = (Interop.EditMgr.ISimpleEditor)isimplePlayerRecorder.GetEditor();
            return new Editor.Editor(simpleUnitEditor);
        }

        public void Stop()
        {
            isimplePlayerRecorder.Stop();
        }

        public void Load(string uri)
        {
            isimplePlayerRecorder.Load(uri);
        }

        public void ScheduleContextChange(string condition, object value)
        {
            isimplePlayerRecorder.ScheduleContextChange(condition, value);
        }

        public void CueStart()
        {
            isimplePlayerRecorder.CueStart();
        }

        public void CancelAllScheduledChanges(string condition)
        {
            isimplePlayerRecorder.CancelAllScheduledChanges(condition);
        }

        public void CancelScheduledChange(string condition, object value)
        {
            isimplePlayerRecorder.CancelScheduledChange(condition, value);
        }

        public void Rewind()
        {
            isimplePlayerRecorder.Rewind();
        }

        public void CueForward(object tcOffset)
        {
            isimplePlayerRecorder.CueForward(tcOffset);
        }

        public bool PlaybackEtoE
        {
            get { return isimplePlayerRecorder.PlaybackEtoE; }
            set { isimplePlayerRecorder.PlaybackEtoE = value; }
        }

        public void SetRecordLength(object length)
        {
            isimplePlayerRecorder.SetRecordLength(length);
        }

        public void PrevFrame()
        {
            isimplePlayerRecorder.PrevFrame();
        }

        /// <summary>
        /// Preview-head members from here through ActivateMode forward to the
        /// ITwoHeadPlayerRecorder view.
        /// </summary>
        public void LoadPreview(string uri)
        {
            itwoHeadPlayerRecorder.LoadPreview(uri);
        }

        public string PreviewState
        {
            get { return itwoHeadPlayerRecorder.PreviewState; }
        }

        public void CancelScheduledPreviewChange(string condition, object value)
        {
            itwoHeadPlayerRecorder.CancelScheduledPreviewChange(condition, value);
        }

        public object GetPreviewProperty(string propertyQuery)
        {
            return itwoHeadPlayerRecorder.GetPreviewProperty(propertyQuery);
        }

        public void EjectPreview()
        {
            itwoHeadPlayerRecorder.EjectPreview();
        }

        public void CancelAllScheduledPreviewChanges(string condition)
        {
            itwoHeadPlayerRecorder.CancelAllScheduledPreviewChanges(condition);
        }

        public void BeginPreviewContextChange()
        {
            itwoHeadPlayerRecorder.BeginPreviewContextChange();
        }

        public void NewPreview(string name)
        {
            itwoHeadPlayerRecorder.NewPreview(name);
        }

        public bool IsPreviewCued
        {
            get { return itwoHeadPlayerRecorder.IsPreviewCued; }
        }

        public bool IsPreviewLoaded
        {
            get { return itwoHeadPlayerRecorder.IsPreviewLoaded; }
        }

        public string ActivateMode
        {
            get { return itwoHeadPlayerRecorder.ActivateMode; }
            set { itwoHeadPlayerRecorder.ActivateMode = value; }
        }

        public ISimpleEditor GetPreviewEditor()
        {
            Interop.EditMgr.ISimpleEditor simpleUnitEditor = (Interop.EditMgr.ISimpleEditor)itwoHeadPlayerRecorder.GetPreviewEditor();
            //Set owner info on the preview editor
            var ownerInfo = (Interop.EditMgr.IAppServerLogOwner)simpleUnitEditor;
            // Stamps the preview editor with the owner info recorded by SetOwnerInfoAndToken,
            // using the same channel mask and trailing 0 as the controller. It reads
            // _userCredentials, so it only works after CreateController or a direct call to
            // SetOwnerInfoAndToken.
            ownerInfo.SetOwnerInfo(suite, _userCredentials.Name, app, appServerUuid, chanMask, 0);
            return new IxmeZo.Mseries.Editor.Editor(simpleUnitEditor);
        }

        public void NewMultiCam(string name1, string name2)
        {
            imultiCamRecorder.NewMultiCam(name1, name2);
        }

        /// <summary>
        /// Records owner details on this instance, then pushes them and the credentials into the
        /// COM controller. isimpleController must already be set, because both casts below query
        /// it.
        /// </summary>
        public void SetOwnerInfoAndToken(int channelIndex, string suite, string app, string appserveruuid, UserCredentials2 uc)
        {
            this.suite = suite;
            user = uc.Name;
            this.app = app;
            appServerUuid = appserveruuid;
            // One bit per channel index: index 0 gives 1 and index 3 gives 8. C# masks an int
            // shift count to its low five bits, so index 31 gives int.MinValue and index 32 gives
            // 1 again.
            chanMask = 1 << channelIndex;
            _userCredentials = uc;
            // Owner info goes to the controller's log-owner interface, with the last argument
            // fixed at 0.
            Interop.ControlSrv.IAppServerLogOwner logInterface = (Interop.ControlSrv.IAppServerLogOwner)isimpleController;
            logInterface.SetOwnerInfo(this.suite, uc.Name, this.app, appServerUuid, chanMask, 0);

            Interop.ControlSrv.IAppServerCredentials credInterface = (Interop.ControlSrv.IAppServerCredentials)isimpleController;
            // Passes user name, password and domain as separate values, with the final flag fixed
            // to true.
            credInterface.SetCredentials(uc.User, uc.Password, uc.Domain, true);
        }

        /// <summary>
        /// Each of the next members forwards to the interface that declares it: JogPlay to
        /// player-recorder version 2, SetSplicePoint to version 3, and the multi-camera calls to
        /// the recorder, player and three-camera views.
        /// </summary>
        public void JogPlay(float jogRate)
        {
            isimplePlayerRecorder2.JogPlay(jogRate);
        }

        /// <summary>
        /// The out parameters are filled directly by the COM call and reach the caller unchanged.
        /// </summary>
        public void SetSplicePoint(byte type, uint id, string propertySpec, object value, out int fieldPos, out string timecode)
        {
            isimplePlayerRecorder3.SetSplicePoint(type, id, propertySpec, value, out fieldPos, out timecode);
        }

        public void LoadMultiCam(string name1, string name2)
        {
            imultiCamPlayer.LoadMultiCam(name1, name2);
        }

        public void LoadMultiCam3(string name1, string name2, string name3)
        {
            imultiCam3.LoadMultiCam3(name1, name2, name3);
        }

        public void NewMultiCam3(string name1, string name2, string name3)
        {
            imultiCam3.NewMultiCam3(name1, name2, name3);
        }

        /// <summary>
        /// Subchannel members from here through SubchanState forward to the ISubchannel view. The
        /// editor getters wrap their result in a new Editor on each call and set no owner info.
        /// </summary>
        public void BeginSubContextChange()
        {
            isubchannel.BeginSubContextChange();
        }

        public void BeginSubPreviewContextChange()
        {
            isubchannel.BeginSubPreviewContextChange();
        }

        public void CancelAllScheduledSubChanges(string condition)
        {
            isubchannel.CancelAllScheduledSubChanges(condition);
        }

        public void CancelAllScheduledSubPreviewChanges(string condition)
        {
            isubchannel.CancelAllScheduledSubPreviewChanges(condition);
        }

        public void CancelScheduledSubChange(string condition, object value)
        {
            isubchannel.CancelScheduledSubChange(condition, value);
        }

        public void CancelScheduledSubPreviewChange(string condition, object value)
        {
            isubchannel.CancelScheduledSubPreviewChange(condition, value);
        }

        public void EjectSubPreview()
        {
            isubchannel.EjectSubPreview();
        }

        public void EjectSubchan()
        {
            isubchannel.EjectSubchan();
        }

        public ISimpleEditor GetSubEditor()
        {
            Interop.EditMgr.ISimpleEditor simpleUnitEditor = (Interop.EditMgr.ISimpleEditor)isubchannel.GetSubEditor();
            return new Editor.Editor(simpleUnitEditor);
        }

        public ISimpleEditor GetSubPreviewEditor()
        {
            Interop.EditMgr.ISimpleEditor simpleUnitEditor = (Interop.EditMgr.ISimpleEditor)isubchannel.GetSubPreviewEditor();
            return new Editor.Editor(simpleUnitEditor);
        }

        public object GetSubPreviewProperty(string propertyQuery)
        {
            return isubchannel.GetSubPreviewProperty(propertyQuery);
        }

        public object GetSubProperty(string propertyQuery)
        {
            return isubchannel.GetSubProperty(propertyQuery);
        }

        public bool IsSubPreviewCued
        {
            get { return isubchannel.IsSubPreviewCued; }
        }

        public bool IsSubPreviewLoaded
        {
            get { return isubchannel.IsSubPreviewLoaded; }
        }

        public bool IsSubchanCued
        {
            get { return isubchannel.IsSubchanCued; }
        }

        public bool IsSubchanLoaded
        {
            get { return isubchannel.IsSubchanLoaded; }
        }

        public void LoadSubPreview(string uri)
        {
            isubchannel.LoadSubPreview(uri);
        }

        public void LoadSubchan(string uri)
        {
            isubchannel.LoadSubchan(uri);
        }

        public void NewSubPreview(string name)
        {
            isubchannel.NewSubPreview(name);
        }

        public void NewSubchan(string name)
        {
            isubchannel.NewSubchan(name);
        }

        public string SubPreviewState
        {
            get { return isubchannel.SubPreviewState; }
        }

        public string SubchanState
        {
            get { return isubchannel.SubchanState; }
        }

        /// <summary>
        /// Zoom members from here to the end forward to the IUltraZoom view. Register indexes,
        /// positions, scales and durations pass through without range checks in this class.
        /// </summary>
        public void ClearRegisters(int regIndex, int count)
        {
            izoom.ClearRegisters(regIndex, count);
        }

        public bool Connected()
        {
            return izoom.Connected();
        }

        public object GetConfigProperty(string spec)
        {
            return izoom.GetConfigProperty(spec);
        }

        public void GetPosition(out float x, out float y, out float scale)
        {
            izoom.GetPosition(out x, out y, out scale);
        }

        public void GetRegister(int regIndex, out float x, out float y, out float scale)
        {
            izoom.GetRegister(regIndex, out x, out y, out scale);
        }

        public void LearnRegister(int regIndex)
        {
            izoom.LearnRegister(regIndex);
        }

        public void Pan(float x, float y, int duration)
        {
            izoom.Pan(x, y, duration);
        }

        public void RecallRegister(int regIndex, int duration)
        {
            izoom.RecallRegister(regIndex, duration);
        }

        public void SetConfigProperty(string spec, object value)
        {
            izoom.SetConfigProperty(spec, value);
        }

        public void SetPosition(float x, float y, float scale, int duration)
        {
            izoom.SetPosition(x, y, scale, duration);
        }

        public void SetRegister(int regIndex, float x, float y, float scale, int duration)
        {
            izoom.SetRegister(regIndex, x, y, scale, duration);
        }

        public void Zoom(float scale, int duration)
        {
            izoom.Zoom(scale, duration);
        }

        /// <summary>
        /// Owner details copied from the arguments to CreateController. GetPreviewEditor reuses
        /// them.
        /// </summary>
        private string suite;
        private string user;
        private string app;
        private string appServerUuid;
        /// <summary>
        /// Single-bit mask derived from the channel index in SetOwnerInfoAndToken.
        /// </summary>
        private int chanMask;
        /// <summary>
        /// Every interface field below references the one COM object created in CreateController,
        /// each cast to a different interface. They are null before that call and after
        /// Dispose(true).
        /// </summary>
        private Interop.ControlSrv.ISimpleController isimpleController;
        private Interop.ControlSrv.ISimpleController2 isimpleController2;
        private Interop.ControlSrv.ISimpleControllerAdmin isimpleControllerAdmin;
        private Interop.ControlSrv.ISimplePlayerRecorder isimplePlayerRecorder;
        private Interop.ControlSrv.ISimplePlayerRecorder2 isimplePlayerRecorder2;
        private Interop.ControlSrv.ISimplePlayerRecorder3 isimplePlayerRecorder3;
        private Interop.ControlSrv.ITwoHeadPlayerRecorder itwoHeadPlayerRecorder;
        private Interop.ControlSrv.IMultiCamRecorder imultiCamRecorder;
        private Interop.ControlSrv.IMultiCamPlayer imultiCamPlayer;
        private Interop.ControlSrv.IMultiCam3 imultiCam3;
        private Interop.ControlSrv.ISubchannel isubchannel;
        private Interop.ControlSrv.IUltraZoom izoom;
        /// <summary>
        /// Lease stored and returned by InitializeLifetimeService.
        /// </summary>
        private ILease ilease;
        private bool disposed;
        /// <summary>
        /// Static, so every instance in the process shares one counter object.
        /// </summary>
        private static PerformanceCounter _ControlInstances;
        /// <summary>
        /// Kept for GetPreviewEditor, which reads its Name. Dispose does not clear it.
        /// </summary>
        private UserCredentials2 _userCredentials;
    }
}
