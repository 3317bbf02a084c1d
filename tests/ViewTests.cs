/*
 * xUnit tests drive TpsViewIO inside a plain Form against the simulated controller and I/O system.
 * Open builds the view and waits until loading is done; the helpers then reach pages, rows, the
 * value box and the Set button through the control tree. Device makes controller and signal
 * changes on a thread-pool thread, and Pump runs the message loop so that updates queued by
 * BeginInvoke reach the controls before an assertion. Controller state and the signal table are
 * static and shared, so the constructor and some tests reset them first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Views;
using Xunit;

// The view as the host shows it, on the simulated controller with the signals in test-signals.txt.
public class ViewTests
{
    public ViewTests()
    {
        // Must come before any I/O system use: the signal table is read once, on first use, and a
        // later change to this variable has no effect on it.
        Environment.SetEnvironmentVariable("TPS_IO_SIGNALS", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-signals.txt"));
        // Resets the shared controller state that an earlier test may have left in Auto or
        // SysFail.
        Controller.SetOperatingMode(Controller.OperatingModeType.Manual);
        Controller.SetState(Controller.StateType.Normal);
    }

    [Fact]
    public void StartPanelAttributeNamesTheViewThatInstalls()
    {
        TacStartPanelInfoAttribute info = (TacStartPanelInfoAttribute)Attribute.GetCustomAttribute(typeof(TpsViewIO), typeof(TacStartPanelInfoAttribute));
        Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, info.AssemblyName));
        using (Control view = (Control)Activator.CreateInstance(assembly.GetType(info.ClassName, true)))
        {
            // Same path as the host's start-panel button.
            Assert.True(((ITacSetup)view).Install(null, null));
        }
    }

    [Fact]
    public void OpeningFillsOnePagePerSignalType()
    {
        using (Form host = new Form())
        {
            TpsViewIO view = Open(host);
            // Pages follow the SignalType order, and types without signals in the file get no
            // page.
            Assert.Equal(new[] { "DI", "DO", "AI", "GI" }, Pages(view).TabPages.Cast<TabPage>().Select(tab => tab.Text));
            Assert.Equal("3.1", Value(Page(view, "AI"), "ai1"));
            Assert.Equal("7", Value(Page(view, "GI"), "gi1"));
        }
    }

    [Fact]
    public void SetWritesAnOutputButNotAnEmptyValueNorAnInput()
    {
        // The signal table outlives each test, so do1 is reset first.
        IOSystem.SetSignal("do1", 0);
        using (Form host = new Form())
        {
            TpsViewIO view = Open(host);
            TpsCtrlIOSignals page = Page(view, "DO");
            Set(page, "do1", "1");
            Assert.Equal(1, ControllerValue("do1"));
            Assert.Equal("1", Value(page, "do1"));
            // An empty text fails to parse, so do1 keeps 1.
            Set(page, "do1", "");
            Assert.Equal(1, ControllerValue("do1"));
            Assert.False(CanSet(Page(view, "DI"), "di1"));
        }
    }

    [Fact]
    public void AutoRefusesSettingUntilManualAndSystemFailureStays()
    {
        // Set before the view is built, so the test checks the mode the view picks up when it
        // opens, not only one it learns from an event.
        Controller.SetOperatingMode(Controller.OperatingModeType.Auto);
        using (Form host = new Form())
        {
            TpsCtrlIOSignals page = Page(Open(host), "DO");
            Assert.False(CanSet(page, "do1"));
            Device(() => Controller.SetOperatingMode(Controller.OperatingModeType.Manual));
            // The change arrives on another thread and its UI update is queued, so the message
            // loop must run before the button reflects it.
            Assert.True(Pump(() => CanSet(page, "do1")));
            Device(() => Controller.SetState(Controller.StateType.SysFail));
            Assert.True(Pump(() => !CanSet(page, "do1")));
            Device(() => Controller.SetOperatingMode(Controller.OperatingModeType.Auto));
            // Runs the queued Auto update before Manual is sent.
            Application.DoEvents();
            Device(() => Controller.SetOperatingMode(Controller.OperatingModeType.Manual));
            // After SysFail, going back to Manual must not enable setting; Pump waits out its full
            // 3 seconds and returns false.
            Assert.False(Pump(() => CanSet(page, "do1")));
        }
    }

    [Fact]
    public void PagesFollowInputsOnlyWhileActive()
    {
        // Resets di1, which other tests also change.
        IOSystem.SetSignal("di1", 0);
        using (Form host = new Form())
        {
            TpsViewIO view = Open(host);
            TpsCtrlIOSignals page = Page(view, "DI");
            Device(() => IOSystem.SetSignal("di1", 1));
            Assert.True(Pump(() => Value(page, "di1") == "1"));
            view.Deactivate();
            Device(() => IOSystem.SetSignal("di1", 0));
            // While deactivated the row must keep "1"; Pump times out after 3 seconds.
            Assert.False(Pump(() => Value(page, "di1") == "0"));
            view.Activate();
            // Asserted without Pump, so activation must refresh the row before Activate returns.
            Assert.Equal("0", Value(page, "di1"));
            Device(() => IOSystem.SetSignal("di1", 1));
            Assert.True(Pump(() => Value(page, "di1") == "1"));
        }
    }

    [Fact]
    public void DisposedViewFollowsNothingAndDisposesOnce()
    {
        string console = Console(() =>
        {
            using (Form host = new Form())
            {
                TpsViewIO view = Open(host);
                // The second Dispose below must not log a second "Dispose: TpsViewIO" line.
                view.Dispose();
                Device(() => Controller.SetOperatingMode(Controller.OperatingModeType.Auto));
                Device(() => IOSystem.SetSignal("di1", 1));
                // Runs the message loop for the full 3 seconds so that any queued update would
                // surface.
                Pump(() => false);
                view.Dispose();
            }
        });
        Assert.DoesNotContain("Error", console);
        Assert.Single(console.Split('\n'), line => line.StartsWith("Dispose: TpsViewIO"));
    }

    [Fact]
    public void ControllerEventBeforeTheViewIsShownIsReportedNotThrown()
    {
        string console = Console(() =>
        {
            // The view is never added to a form, so its controls have no window handle when the
            // event arrives.
            using (new TpsViewIO())
            {
                Device(() => Controller.SetOperatingMode(Controller.OperatingModeType.Auto));
            }
        });
        // HandleException writes "Error: " followed by the type name, a dot and the method name.
        Assert.Contains("Error: TpsViewIO._dclController_OperatingModeChange", console);
    }

    private static TpsViewIO Open(Form host)
    {
        TpsViewIO view = new TpsViewIO();
        host.Controls.Add(view);
        host.Show();
        // Loading counts as done once the progress window is gone and the pages are enabled;
        // otherwise the test fails after 3 seconds.
        Assert.True(Pump(() => !view.Controls.OfType<TpsCtrlProgressWnd>().Any() && Pages(view).Enabled));
        return view;
    }

    private static TpsCtrlIOViewObjects Pages(TpsViewIO view)
    {
        return view.Controls.OfType<TpsCtrlIOViewObjects>().SingleOrDefault();
    }

    private static TpsCtrlIOSignals Page(TpsViewIO view, string type)
    {
        // Single throws if the type has no tab or more than one.
        Pages(view).SelectedTab = Pages(view).TabPages.Cast<TabPage>().Single(tab => tab.Text == type);
        return Pages(view).SelectedTab.Controls.OfType<TpsCtrlIOSignals>().Single();
    }

    private static ListViewItem Item(TpsCtrlIOSignals page, string name)
    {
        return page.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(item => item.Text == name);
    }

    private static string Value(TpsCtrlIOSignals page, string name)
    {
        return Item(page, name).SubItems[1].Text;
    }

    private static double ControllerValue(string name)
    {
        return new IOSystem().GetSignals().Single(signal => signal.Name == name).Value;
    }

    private static bool CanSet(TpsCtrlIOSignals page, string name)
    {
        // Selecting raises SelectedIndexChanged, whose _updateSetting sets the button's Enabled
        // that is read next.
        Item(page, name).Selected = true;
        return page.Controls.OfType<Button>().Single().Enabled;
    }

    private static void Set(TpsCtrlIOSignals page, string name, string text)
    {
        Assert.True(CanSet(page, name));
        page.Controls.OfType<TextBox>().Single().Text = text;
        page.Controls.OfType<Button>().Single().PerformClick();
    }

    // The controller's side runs off the UI thread, as on the real one.
    private static void Device(Action change)
    {
        // Wait blocks the test until the change has run, with its events raised on the pool
        // thread.
        Task.Run(change).Wait();
    }

    private static bool Pump(Func<bool> done)
    {
        // Polls every 10 ms for up to 3 seconds; the result comes from one last check, so a
        // condition that turns true at the deadline still counts.
        for (DateTime end = DateTime.Now.AddSeconds(3); !done() && DateTime.Now < end; Thread.Sleep(10))
        {
            Application.DoEvents();
        }
        return done();
    }

    private static string Console(Action action)
    {
        // The original writer is restored in the finally block even if the action throws.
        TextWriter output = System.Console.Out;
        StringWriter console = new StringWriter();
        System.Console.SetOut(console);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(output);
        }
        return console.ToString();
    }
}
