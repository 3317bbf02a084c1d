namespace DRAVEVIO.Robotics.Tps.Controls
{
    using DRAVEVIO.Robotics.Dcl.IOSystem;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// The signal pages: one tab page for each signal type that the controller has.
    /// </summary>
    public class TpsCtrlIOViewObjects : TabControl, ITpsViewIoBackgroundLoading
    {
        public TpsCtrlIOViewObjects(IOSystem dclIO)
        {
            this._dclIO = dclIO;
        }

        /// <summary>
        /// Passed to every page, also to those built after it is set.
        /// </summary>
        public TpsCtrlIOSignals.InternalStateType InternalState
        {
            get
            {
                return this._internalState;
            }
            set
            {
                this._internalState = value;
                foreach (TpsCtrlIOSignals page in this._pages)
                {
                    page.InternalState = value;
                }
            }
        }

        public void ShowMe(Control parent)
        {
            base.Dock = DockStyle.Fill;
            parent.Controls.Add(this);
        }

        /// <summary>
        /// Runs on a thread-pool thread: the signals are read here, and the pages are built on the
        /// UI thread before it returns.
        /// </summary>
        public void BackgroundLoad()
        {
            Signal[] signals = this._dclIO.GetSignals();
            this.Invoke(new MethodInvoker(delegate { this._createPages(signals); }));
        }

        /// <summary>
        /// The pages show the current values and follow the controller's changes.
        /// </summary>
        public void TabPageActivate()
        {
            foreach (TpsCtrlIOSignals page in this._pages)
            {
                page.Follow(true);
            }
        }

        public void TabPageDeActivate()
        {
            foreach (TpsCtrlIOSignals page in this._pages)
            {
                page.Follow(false);
            }
        }

        private void _createPages(Signal[] signals)
        {
            foreach (SignalType type in Enum.GetValues(typeof(SignalType)))
            {
                Signal[] ofType = Array.FindAll(signals, signal => signal.Type == type);
                if (ofType.Length > 0)
                {
                    TpsCtrlIOSignals page = new TpsCtrlIOSignals(ofType);
                    page.InternalState = this._internalState;
                    TabPage tabPage = new TabPage(type.ToString());
                    tabPage.Controls.Add(page);
                    base.TabPages.Add(tabPage);
                    this._pages.Add(page);
                }
            }
            this.TabPageActivate();
        }

        private IOSystem _dclIO;
        private List<TpsCtrlIOSignals> _pages = new List<TpsCtrlIOSignals>();
        private TpsCtrlIOSignals.InternalStateType _internalState;
    }
}
