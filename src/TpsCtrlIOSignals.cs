/*
 * Each page lists the signals it is given, one row per signal with its name and formatted value,
 * and keeps the Signal itself in the row's Tag so that selection, setting and change events can
 * find it again. The value box and Set button are enabled only while one output signal (DO, AO or
 * GO) is selected and the internal state is Normal; _updateSetting recomputes this whenever the
 * selection or InternalState changes. Follow subscribes to each signal's Changed event, and
 * changes from other threads reach the rows through BeginInvoke. Dispose stops following, so no
 * signal keeps a handler to a disposed page.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Dcl.IOSystem;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Views;
    using System;
    using System.Globalization;
    using System.Windows.Forms;

    /// <summary>
    /// One page: the signals of one type with their values, and a value box with a Set button for
    /// the selected output.
    /// </summary>
    public class TpsCtrlIOSignals : UserControl
    {
        /// <summary>
        /// Rows keep the order of the array; an empty array gives an empty list with the value box
        /// and button disabled.
        /// </summary>
        public TpsCtrlIOSignals(Signal[] signals)
        {
            TpsResourceManager tpsRM = new TpsResourceManager();
            base.Dock = DockStyle.Fill;
            this._list = new ListView();
            this._list.Dock = DockStyle.Fill;
            this._list.View = View.Details;
            this._list.FullRowSelect = true;
            this._list.MultiSelect = false;
            // Keeps the selected row highlighted while focus is in the value box.
            this._list.HideSelection = false;
            this._list.Columns.Add(tpsRM.GetString("VIEWIO_TXT_NAME"), 300);
            this._list.Columns.Add(tpsRM.GetString("VIEWIO_TXT_VALUE"), 150);
            foreach (Signal signal in signals)
            {
                // Column 1 holds the value; Follow and _showValue rewrite SubItems[1].
                ListViewItem item = new ListViewItem(new string[] { signal.Name, _format(signal) });
                // Rows are later matched by reference against this Signal.
                item.Tag = signal;
                this._list.Items.Add(item);
            }
            this._list.SelectedIndexChanged += new EventHandler(this._onSelectionChanged);
            this._valueBox = new TextBox();
            this._valueBox.Dock = DockStyle.Bottom;
            this._setButton = new Button();
            this._setButton.Dock = DockStyle.Bottom;
            this._setButton.Text = tpsRM.GetString("VIEWIO_TXT_SET");
            this._setButton.Click += new EventHandler(this._onSet);
            // Docking lays out the last added first, so the list fills what the others leave.
            base.Controls.Add(this._list);
            base.Controls.Add(this._valueBox);
            base.Controls.Add(this._setButton);
            // Nothing is selected yet, so this starts with the value box and button disabled.
            this._updateSetting();
        }

        /// <summary>
        /// Only Normal allows setting; Auto and SystemFailure both block it, and the page makes no
        /// other difference between them.
        /// </summary>
        public enum InternalStateType
        {
            Normal,
            Auto,
            SystemFailure
        }

        /// <summary>
        /// Outputs can be set only in Normal.
        /// </summary>
        public InternalStateType InternalState
        {
            get
            {
                return this._internalState;
            }
            set
            {
                this._internalState = value;
                this._updateSetting();
            }
        }

        /// <summary>
        /// With true the list shows the current values and follows their changes; with false it
        /// stops following.
        /// </summary>
        public void Follow(bool follow)
        {
            // Each handler is removed before it is added, so calling Follow(true) twice leaves one
            // subscription, not two; removing a handler that was never added does nothing.
            foreach (ListViewItem item in this._list.Items)
            {
                Signal signal = (Signal)item.Tag;
                signal.Changed -= new EventHandler(this._onSignalChanged);
                if (follow)
                {
                    signal.Changed += new EventHandler(this._onSignalChanged);
                    // Values that changed while the page was not following are shown here.
                    item.SubItems[1].Text = _format(signal);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from every signal.
                this.Follow(false);
            }
            base.Dispose(disposing);
        }

        private static string _format(Signal signal)
        {
            // Digital and group signals use the format "0", so 7 shows as "7" and 1.0 as "1", with
            // any fraction rounded away.
            bool analog = signal.Type == SignalType.AI || signal.Type == SignalType.AO;
            return signal.Value.ToString(analog ? TpsViewIO.AnalogSignalFormat : "0", CultureInfo.InvariantCulture);
        }

        private Signal _selectedSignal()
        {
            // MultiSelect is off, so there is at most one selected row; with none the result is
            // null.
            return this._list.SelectedItems.Count == 1 ? (Signal)this._list.SelectedItems[0].Tag : null;
        }

        private void _updateSetting()
        {
            Signal signal = this._selectedSignal();
            // Inputs (DI, AI, GI) never enable setting.
            bool output = signal != null && (signal.Type == SignalType.DO || signal.Type == SignalType.AO || signal.Type == SignalType.GO);
            // The chained assignment gives the box and the button the same state.
            this._valueBox.Enabled = this._setButton.Enabled = output && this._internalState == InternalStateType.Normal;
        }

        private void _onSelectionChanged(object sender, EventArgs e)
        {
            this._updateSetting();
        }

        private void _onSet(object sender, EventArgs e)
        {
            try
            {
                double value;
                // Parsed with the invariant culture, so "1" writes 1 and "0.5" writes 0.5; an
                // empty or unreadable text fails and nothing is written.
                if (double.TryParse(this._valueBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    Signal signal = this._selectedSignal();
                    // The write raises Changed, which also queues an update when the page is
                    // following.
                    signal.Value = value;
                    // Updates the row at once, so the new value shows even when the page is not
                    // following.
                    this._showValue(signal, e);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_onSet", exception);
            }
        }

        /// <summary>
        /// Value changes arrive off the UI thread, so the list is updated through BeginInvoke.
        /// </summary>
        private void _onSignalChanged(object sender, EventArgs e)
        {
            try
            {
                // BeginInvoke returns without waiting, so the controller's thread is not held by
                // the UI; it throws if the control has no window handle, and that is reported
                // rather than passed to the controller.
                this.BeginInvoke(new EventHandler(this._showValue), new object[] { sender, e });
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_onSignalChanged", exception);
            }
        }

        private void _showValue(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this._list.Items)
            {
                // Reference comparison picks the row whose Tag is the signal that changed.
                if (item.Tag == sender)
                {
                    item.SubItems[1].Text = _format((Signal)sender);
                }
            }
        }

        private ListView _list;
        private TextBox _valueBox;
        private Button _setButton;
        /// <summary>
        /// Starts as Normal, the enum's default.
        /// </summary>
        private InternalStateType _internalState;
    }
}
