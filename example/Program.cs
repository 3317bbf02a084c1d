// The start: a window that does the teach pendant host's part for TpsViewIO and no more. Lines on
// standard input drive the simulated controller: auto, manual, sysfail, or NAME VALUE for a signal.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Views;

/// <summary>
/// Two buttons drive the view: the start-panel button creates the view on its first click and shows
/// it, and the taskbar button toggles the view once it exists, while a second thread feeds standard
/// input to the simulated controller.
/// </summary>
public class Host : Form
{
    public Host()
    {
        TpsResourceManager tpsRM = new TpsResourceManager();
        // Kept in a field because _onStartPanel later needs its AssemblyName and ClassName; the
        // TacAttribute below is needed only for the second button's caption and image.
        this._info = (TacStartPanelInfoAttribute)Attribute.GetCustomAttribute(typeof(TpsViewIO), typeof(TacStartPanelInfoAttribute));
        TacAttribute tac = (TacAttribute)Attribute.GetCustomAttribute(typeof(TpsViewIO), typeof(TacAttribute));
        this.Text = "Teach pendant";
        this.ClientSize = new Size(640, 430);
        // Each button is 160 wide, so on the 640-wide client area the start-panel button spans 0
        // to 160 and the taskbar button spans 480 to 640.
        this._addButton(tpsRM.GetString(this._info.TextKey), this._info.ImagePath, 0, this._onStartPanel);
        this._addButton(tpsRM.GetString(tac.CaptionKey), tac.ImagePath, 480, this._onTaskbar);
        // A background thread does not keep the process alive, so closing the form ends the
        // program even while ReadLine is still blocked.
        new Thread(this._readCommands) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        // Returns when the form closes; OnFormClosed has by then released the view.
        Application.Run(new Host());
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The view exists only after the first start-panel click; teardown runs in reverse of
        // setup: Deactivate, then Uninstall, then Dispose.
        if (this._view != null)
        {
            ((ITacActivation)this._view).Deactivate();
            ((ITacSetup)this._view).Uninstall();
            this._view.Dispose();
        }
        base.OnFormClosed(e);
    }

    private void _addButton(string text, string imagePath, int left, EventHandler click)
    {
        Button button = new Button();
        button.SetBounds(left, 0, 160, 40);
        button.Text = text;
        button.Image = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imagePath));
        button.Click += click;
        this.Controls.Add(button);
    }

    private void _onStartPanel(object sender, EventArgs e)
    {
        if (this._view == null)
        {
            // The view is found through the attribute's assembly and class names, as a real host
            // would find it, and is not referenced directly.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this._info.AssemblyName));
            // Passing true makes a wrong class name throw instead of returning null;
            // CreateInstance needs a public parameterless constructor.
            this._view = (Control)Activator.CreateInstance(assembly.GetType(this._info.ClassName, true));
            ((ITacSetup)this._view).Install(null, null);
            // Placed just under the 40-pixel row of buttons.
            this._view.Location = new Point(0, 40);
            // Hidden before it is added so that the _show(true) below sees a change and calls
            // Activate; a newly added visible control would skip activation.
            this._view.Visible = false;
            this.Controls.Add(this._view);
        }
        // On later clicks the view already exists; if it is already visible nothing happens.
        this._show(true);
    }

    private void _onTaskbar(object sender, EventArgs e)
    {
        // Before the first start-panel click there is no view, and the taskbar button does
        // nothing.
        if (this._view != null)
        {
            this._show(!this._view.Visible);
        }
    }

    private void _show(bool visible)
    {
        // The guard keeps Activate and Deactivate strictly alternating, so repeated clicks never
        // activate twice in a row.
        if (this._view.Visible != visible)
        {
            this._view.Visible = visible;
            if (visible)
            {
                ((ITacActivation)this._view).Activate();
            }
            else
            {
                ((ITacActivation)this._view).Deactivate();
            }
        }
    }

    // Runs on its own thread, as the controller's events do.
    private void _readCommands()
    {
        // ReadLine returns null at the end of input, which ends the thread.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // Null separators split on any white space, and empty entries are dropped, so "  auto
            // " gives one word and a blank line gives none, which falls through to the
            // unknown-command message.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length == 1 && words[0] == "auto")
                {
                    // The controller's events are raised here, on this reader thread, not on the
                    // UI thread.
                    Controller.SetOperatingMode(Controller.OperatingModeType.Auto);
                }
                else if (words.Length == 1 && words[0] == "manual")
                {
                    Controller.SetOperatingMode(Controller.OperatingModeType.Manual);
                }
                else if (words.Length == 1 && words[0] == "sysfail")
                {
                    Controller.SetState(Controller.StateType.SysFail);
                }
                else if (words.Length == 2)
                {
                    // For "di1 1" signal di1 is set to 1; the invariant culture makes "3.1" always
                    // read with a dot, and a bad number or an unknown name throws into the catch
                    // below.
                    IOSystem.SetSignal(words[0], double.Parse(words[1], CultureInfo.InvariantCulture));
                }
                else
                {
                    Console.WriteLine("Unknown command: " + line);
                }
            }
            catch (Exception exception)
            {
                // Catching here keeps the loop reading after a bad line.
                Console.WriteLine("Unknown command: " + line + " (" + exception.Message + ")");
            }
        }
    }

    private TacStartPanelInfoAttribute _info;
    /// <summary>
    /// Stays null until the first start-panel click.
    /// </summary>
    private Control _view;
}
