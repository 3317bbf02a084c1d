/*
 * Hosts an I/O signal view that builds its contents behind a progress window and tracks the
 * controller's operating mode and state. The constructor shows the progress window, reads the
 * current mode and state, and subscribes to controller change events. The progress window's first
 * paint creates the IOSystem and the view-objects control, then queues a thread-pool work item
 * that runs the control's background load. When loading ends, a call marshalled back with
 * BeginInvoke removes the progress window and applies the stored internal state to the control.
 * Controller events also reach inAuto, inNormal and inSystemFailure through BeginInvoke, and none
 * of these paths ever leaves SystemFailure.
 */
namespace DRAVEVIO.Robotics.Tps.Views
{
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Dcl.IOSystem;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Tps.Controls;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The view appears in the start panel and the taskbar, using resource keys for its captions
    /// and the IO configuration icon.
    /// </summary>
    [TacStartPanelInfo("VIEWIO_TXT_ABBMENU", "TpsViewIO.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewIO", ItemTag=default(TacStartPanelItemTag), ImagePath="tpu-IOConfig32.png"), 
    Tac(TacContainerType.View, "VIEWIO_TXT_TASKBAR", "tpu-IOConfig32.png")]
    public class TpsViewIO : TpsControl, ITacSetup, ITacActivation
    {
        public TpsViewIO()
        {
            // GeneralException is passed back through ReThrowException, and any other exception is
            // wrapped by GenerateException, so construction errors reach the caller in the
            // helper's form.
            try
            {
                this._tpsRM = new TpsResourceManager();
                // This must run before the progress window is placed, because the centring below
                // uses the size it sets.
                this.InitializeComponent();
                this._prgWnd = new TpsCtrlProgressWnd();
                this._prgWnd.Text = this._tpsRM.GetString("VIEWIO_TXT_ATTRCAPTION");
                this._prgWnd.ActionText = this._tpsRM.GetString("VIEWIO_TXT_SETTINGUP");
                this._prgWnd.WaitText = this._tpsRM.GetString("VIEWIO_TXT_PROGRESSWND_WAIT");
                // Centres the progress window in the view, for example a view 640 wide with a
                // window 300 wide gives x = (640 - 300) / 2 = 170.
                this._prgWnd.Location = new Point((base.Width - this._prgWnd.Width) / 2, (base.Height - this._prgWnd.Height) / 2);
                base.Controls.Add(this._prgWnd);
                // The heavy setup waits for the progress window's first paint, so the window is
                // already on screen before any signals are loaded.
                this._prgWnd.Paint += new PaintEventHandler(this._onPainted);
                this._dclController = new Controller();
                // The view-objects control does not exist yet at this point, so the starting state
                // is kept in _internalState and copied to the control in _onBackgroundLoadFinish.
                this._internalState = InternalState.Normal;
                if (this._dclController.OperatingMode == Controller.OperatingModeType.Auto)
                {
                    this._internalState = InternalState.Auto;
                    if (this._ctrlIOViewObjects != null)
                    {
                        this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.Auto;
                    }
                }
                // This check comes after the Auto check, so a controller in system failure ends up
                // in SystemFailure even when it is also in Auto mode.
                if (this._dclController.State == Controller.StateType.SysFail)
                {
                    this._internalState = InternalState.SystemFailure;
                    if (this._ctrlIOViewObjects != null)
                    {
                        this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.SystemFailure;
                    }
                }
                this._dclController.StateChange += new Controller.StateChangeHandler(this._dclController_StateChange);
                this._dclController.OperatingModeChange += new Controller.OperatingModeChangeHandler(this._dclController_OperatingModeChange);
                base.Name = "TPIO";
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "TpsViewIO", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "TpsViewIO", exception);
            }
        }

        /// <summary>
        /// Standard .NET fixed-point format with one decimal, so 3.14159 is shown as "3.1".
        /// </summary>
        internal static string AnalogSignalFormat
        {
            get
            {
                return "f1";
            }
        }

        private void _dclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs mode)
        {
            try
            {
                // Once SystemFailure is set, mode changes are ignored, so neither Auto nor Normal
                // can replace it.
                if (mode.OperatingMode == Controller.OperatingModeType.Auto && this._internalState != InternalState.SystemFailure)
                {
                    // BeginInvoke queues inAuto on the thread that owns this control and returns
                    // at once; the two-element array gives a null sender and null event args.
                    this.BeginInvoke(new EventHandler(this.inAuto), new object[2]);
                }
                else if (this._internalState != InternalState.SystemFailure)
                {
                    this.BeginInvoke(new EventHandler(this.inNormal), new object[2]);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_dclController_OperatingModeChange", exception);
            }
        }

        private void _dclController_StateChange(object sender, Controller.StateTypeArgs state)
        {
            try
            {
                // Only a switch into SysFail is handled, and no other state change alters
                // _internalState.
                if (state.State == Controller.StateType.SysFail)
                {
                    this.BeginInvoke(new EventHandler(this.inSystemFailure), new object[2]);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_dclController_StateChange", exception);
            }
        }

        private void _startBackgroundLoadThread()
        {
            try
            {
                // The flag is set only after _createIOControls has built the control, so nothing
                // is queued if creation failed.
                if (this._bStartBackgroundLoad)
                {
                    // Runs _backgroundLoad on a thread-pool thread so the UI thread stays free
                    // while signals load.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this._backgroundLoad));
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "_startBackgroundLoadThread", exception);
            }
        }

        private void inAuto(object sender, EventArgs e)
        {
            try
            {
                this._internalState = InternalState.Auto;
                if (this._ctrlIOViewObjects != null)
                {
                    this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.Auto;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "inAuto", exception);
            }
        }

        private void inNormal(object sender, EventArgs e)
        {
            try
            {
                this._internalState = InternalState.Normal;
                if (this._ctrlIOViewObjects != null)
                {
                    this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.Normal;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "inNormal", exception);
            }
        }

        private void inSystemFailure(object sender, EventArgs e)
        {
            try
            {
                this._internalState = InternalState.SystemFailure;
                if (this._ctrlIOViewObjects != null)
                {
                    this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.SystemFailure;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "inSystemFailure", exception);
            }
        }

        /// <summary>
        /// Gives the view a fixed 640 by 390 client area at the origin.
        /// </summary>
        private void InitializeComponent()
        {
            base.ClientSize = new Size(640, 390);
            base.Location = new Point(0, 0);
        }

        /// <summary>
        /// Called on the UI thread through BeginInvoke from _backgroundLoad, with the view-objects
        /// control as sender.
        /// </summary>
        private void _onBackgroundLoadFinish(object sender, EventArgs e)
        {
            try
            {
                DclConsole.WriteLine("_onBackgroundLoadFinish ...");
                if (sender is TpsCtrlIOViewObjects)
                {
                    this._ctrlIOViewObjects.Enabled = true;
                    // The progress window is taken out of the controls, disposed and nulled here,
                    // so Dispose later finds it null and skips it.
                    base.Controls.Remove(this._prgWnd);
                    if (this._prgWnd != null)
                    {
                        this._prgWnd.Dispose();
                    }
                    this._prgWnd = null;
                    // Mode or state changes made during loading were recorded in _internalState,
                    // so the current value is pushed to the control now that it is enabled.
                    switch (this._internalState)
                    {
                        case InternalState.Auto:
                            this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.Auto;
                            break;

                        case InternalState.SystemFailure:
                            this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.SystemFailure;
                            break;

                        default:
                            this._ctrlIOViewObjects.InternalState = TpsCtrlIOSignals.InternalStateType.Normal;
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_onBackgroundLoadFinish", exception);
            }
        }

        private void _onPainted(object sender, PaintEventArgs pe)
        {
            try
            {
                // The handler is removed first because Refresh raises Paint again, and keeping it
                // would repeat the whole setup.
                this._prgWnd.Paint -= new PaintEventHandler(this._onPainted);
                // Forces the progress window to draw its text before the following calls hold the
                // UI thread.
                this._prgWnd.Refresh();
                // The IOSystem is created here and handed to the view-objects control; this view
                // owns it and disposes it in Dispose.
                this._dclIO = new IOSystem();
                this._createIOControls();
                this._startBackgroundLoadThread();
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_onPainted", exception);
            }
        }

        private void _backgroundLoad(object initData)
        {
            try
            {
                // If the control does not implement the loading interface, nothing happens: the
                // progress window stays up and _bPagesCreated remains false.
                ITpsViewIoBackgroundLoading objectToLoad = this._ctrlIOViewObjects as ITpsViewIoBackgroundLoading;
                if (objectToLoad != null)
                {
                    objectToLoad.BackgroundLoad();
                    // The completion handler is marshalled to the UI thread because it touches
                    // controls, and passing the control as sender lets the type check in
                    // _onBackgroundLoadFinish pass.
                    this.BeginInvoke(new EventHandler(this._onBackgroundLoadFinish), new object[] { this._ctrlIOViewObjects, new EventArgs() });
                    // Set on the worker thread after the completion call has been queued; Activate
                    // and Deactivate read it to decide whether tab pages can be used.
                    this._bPagesCreated = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_backgroundLoad", exception);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed guard makes a second Dispose call do nothing.
                if (!base.IsDisposed)
                {
                    if (disposing)
                    {
                        DclConsole.WriteLine("Dispose: TpsViewIO");
                        if (this._ctrlIOViewObjects != null)
                        {
                            // Child objects are released before the controller, and each field is
                            // nulled so later calls see no object.
                            this._ctrlIOViewObjects.Dispose();
                        }
                        this._ctrlIOViewObjects = null;
                        if (this._prgWnd != null)
                        {
                            this._prgWnd.Dispose();
                        }
                        this._prgWnd = null;
                        if (this._dclIO != null)
                        {
                            this._dclIO.Dispose();
                        }
                        this._dclIO = null;
                        if (this._dclController != null)
                        {
                            // Removing a new delegate instance works because delegates compare
                            // equal by target and method, which detaches the handlers so the
                            // disposed view gets no more events.
                            this._dclController.StateChange -= new Controller.StateChangeHandler(this._dclController_StateChange);
                            this._dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(this._dclController_OperatingModeChange);
                            this._dclController.Dispose();
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exception);
            }
        }

        private void _createIOControls()
        {
            try
            {
                // Built from the IOSystem created in _onPainted, so this must run after that
                // assignment.
                this._ctrlIOViewObjects = new TpsCtrlIOViewObjects(this._dclIO);
                this._ctrlIOViewObjects.ShowMe(this);
                if (this._ctrlIOViewObjects != null)
                {
                    // The control stays disabled until _onBackgroundLoadFinish enables it, and the
                    // progress window is brought to the front so it stays above the new control
                    // while loading.
                    this._bStartBackgroundLoad = true;
                    this._ctrlIOViewObjects.Enabled = false;
                    this._prgWnd.ActionText = this._tpsRM.GetString("VIEWIO_TXT_BGLOADSIG");
                    this._prgWnd.BringToFront();
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "_createIOControls", exception);
            }
        }

        /// <summary>
        /// Tab page activation is forwarded only after background loading has created the pages;
        /// calls made before that are logged and ignored.
        /// </summary>
        public void Activate()
        {
            try
            {
                DclConsole.WriteLine("[ITacActivation]::Activate");
                if (this._bPagesCreated)
                {
                    this._ctrlIOViewObjects.TabPageActivate();
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "Activate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "Activate", exception);
            }
        }

        public void Deactivate()
        {
            try
            {
                DclConsole.WriteLine("[ITacActivation]::Deactivate");
                if (this._bPagesCreated)
                {
                    this._ctrlIOViewObjects.TabPageDeActivate();
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "Deactivate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "Deactivate", exception);
            }
        }

        /// <summary>
        /// Reports success without doing anything, since all setup happens in the constructor and
        /// on first paint.
        /// </summary>
        public bool Install(object tafSite, object initData)
        {
            return true;
        }

        public void Uninstall()
        {
        }

        /// <summary>
        /// Created on first paint and disposed in Dispose.
        /// </summary>
        private IOSystem _dclIO;
        private TpsResourceManager _tpsRM;
        private TpsCtrlIOViewObjects _ctrlIOViewObjects;
        private TpsCtrlProgressWnd _prgWnd;
        /// <summary>
        /// Set by _createIOControls and checked before the background load is queued.
        /// </summary>
        private bool _bStartBackgroundLoad;
        /// <summary>
        /// Written on the worker thread and read on the UI thread by Activate and Deactivate.
        /// </summary>
        private bool _bPagesCreated;
        private Controller _dclController;
        /// <summary>
        /// Written by the constructor and by the in* handlers, and read when loading finishes to
        /// update the control.
        /// </summary>
        private InternalState _internalState;

        /// <summary>
        /// Each value matches the TpsCtrlIOSignals.InternalStateType value of the same name, as the
        /// switch in _onBackgroundLoadFinish maps them.
        /// </summary>
        private enum InternalState
        {
            Normal,
            Auto,
            SystemFailure
        }
    }
}
