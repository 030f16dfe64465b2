/*
 * Drives the form end to end, the way the program starts it. Each test points the stored server
 * folder at a temporary tree that Layout builds, creates the form, and clicks its private buttons
 * through reflection. It then pumps the message loop until the background scan's effects appear in
 * the form's boxes, in the log files next to the program, or on screen. The tests share the
 * registry value and the program folder's log files, so they depend on the assembly-wide setting
 * that runs them one at a time.
 */
namespace Dupe.Tests {
using Quadaro;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// One test a job, through the form as Dupe.exe starts it.
/// </summary>
public class JobTests {

    /// <summary>
    /// The form reads the stored folder while it is constructed, so StoredFolder must be set before
    /// the form is created.
    /// </summary>
    [Fact]
    public void StartShowsTheStoredServerFolder() {
        // With no names given, the root exists but has no dataserver folders, and showing the path
        // needs none.
        string Root = Layout.ServerTree();
        using (new StoredFolder(Root))
        using (Dupe Form = new Dupe()) {
            Assert.Equal("Dupe checker 1.0.1 - by Quadaro :)", Form.Text);
            Assert.NotNull(Form.Icon);
            Assert.NotNull(Layout.Field<NotifyIcon>(Form, "TrayIcon").Icon);
            Assert.Equal(Root, Layout.Field<TextBox>(Form, "PathBox").Text);
        }
    }

    [Fact]
    public void BrowseStoresEachChosenFolder() {
        // Passing null keeps the current value but still restores it on dispose, so the saves
        // below don't outlast the test.
        using (new StoredFolder(null)) {
            Folder.RegistrySave("/first/server");
            Folder.RegistrySave("/second/server");
            TextBox Box = new TextBox();
            // Reading back only the second path shows that each save replaces the stored value.
            Folder.RegistryOpen(ref Box);
            Assert.Equal("/second/server", Box.Text);
        }
    }

    /// <summary>
    /// The cases also pin the order of the checks: a missing root is named before dataserver, and
    /// with no folders at all dataserver is named before userdata or warehouse.
    /// </summary>
    [Theory]
    [InlineData("server", new string[0])]
    [InlineData("dataserver", new string[0])]
    [InlineData("userdata", new[] { "warehouse" })]
    [InlineData("warehouse", new[] { "userdata" })]
    public void CheckOnAWrongFolderNamesTheFirstMissingOne(string Missing, string[] Folders) {
        string Root = Missing == "server" ? "/no/such/server" : Layout.ServerTree(Folders);
        string Message = null;
        using (new StoredFolder(Root))
        using (Dupe Form = new Dupe())
        using (Timer Closer = new Timer { Interval = 50 }) {
            Form.Show();
            // The message box waits for a click: this reads its text and closes it instead.
            Closer.Tick += (Sender, Args) => {
                // ToList copies the matching forms first, because closing one changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form Box in Application.OpenForms.Cast<Form>().Where(Open => Open.Text == "Error !").ToList()) {
                    Message = Layout.Field<string>(Box, "msgbox_text");
                    Box.Close();
                }
            };
            // The timer must run before the click, since PerformClick returns only after the modal
            // box is closed; its ticks fire inside the box's own message loop.
            Closer.Start();
            Layout.Field<Button>(Form, "CheckButton").PerformClick();
            Assert.Equal("The " + Missing + " folder doesn't exist", Message);
            // No worker thread is created when a folder is missing, and the check button stays
            // enabled for another try.
            Assert.Null(Layout.Field<System.Threading.Thread>(Form, "Worker"));
            Assert.True(Layout.Field<Button>(Form, "CheckButton").Enabled);
        }
    }

    [Fact]
    public void CheckLogsTheItemsThatTwoHoldersOwn() {
        string Root = Layout.ServerTree("userdata", "warehouse");
        // The potion is left out by the exclusion rule, so this file adds only Sword, Shield and
        // Ring.
        Layout.Write(Root, "userdata/0/Alice.dat", Layout.CharacterFile(
            Layout.CharacterEntry("Sword", 100, 7), Layout.CharacterEntry("Potion of life", 5, 9),
            Layout.CharacterEntry("Shield", 300, 11), Layout.CharacterEntry("Ring", 400, 13)));
        Layout.Write(Root, "userdata/17/Bob.dat", Layout.CharacterFile(
            Layout.CharacterEntry("Sword", 100, 7), Layout.CharacterEntry("Potion of life", 5, 9)));
        // Dated ten days back, this file falls before the scan date set to yesterday below, so its
        // Shield is not read and Shield keeps a single holder.
        string Old = Layout.Write(Root, "userdata/0/Old.dat", Layout.CharacterFile("Shield", 300, 11));
        File.SetLastWriteTime(Old, DateTime.Now.AddDays(-10));
        Layout.Write(Root, "warehouse/255/Carol.war", Layout.WarehouseFile(
            Layout.Item("Ring", 400, 13), Layout.Item("Axe", 500, 15)));
        // Logs go to the program's startup folder, so the ones already there are recorded to find
        // and delete only the new one.
        string[] Before = Directory.GetFiles(Application.StartupPath, "Dupe_*.log");
        using (new StoredFolder(Root))
        using (Dupe Form = new Dupe()) {
            Form.Show();
            Layout.Field<DateTimePicker>(Form, "ScanDate").Value = DateTime.Now.AddDays(-1);
            Layout.Field<Button>(Form, "CheckButton").PerformClick();
            TextBox LogBox = Layout.Field<TextBox>(Form, "LogBox");
            // The log text is the failure message, so a timeout shows how far the scan got.
            Assert.True(Layout.Pump(() => LogBox.Text.Contains("Done"), 120), LogBox.Text);
            Assert.Contains("Started", LogBox.Text);
            // Two of the three character files are counted, because the old one is skipped by
            // date.
            Assert.Equal("2", Layout.Field<TextBox>(Form, "CharactersBox").Text);
            Assert.Equal("1", Layout.Field<TextBox>(Form, "WarehousesBox").Text);
            // Four distinct items are collected: Sword, Shield, Ring and Axe; Bob's Sword adds a
            // holder, not an item.
            Assert.Equal("4", Layout.Field<TextBox>(Form, "ItemsBox").Text);
            // The progress ends at 256 even though only folder 255 exists.
            Assert.Equal(256, Layout.Field<ProgressBar>(Form, "WarehousesProgress").Value);
            Assert.True(Layout.Pump(() => Layout.Field<Button>(Form, "CheckButton").Enabled, 10));
        }
        string[] Written = Directory.GetFiles(Application.StartupPath, "Dupe_*.log").Except(Before).ToArray();
        try {
            Assert.Single(Written);
            // Lines are sorted because collection order is not fixed; only items with two holders
            // are logged, warehouse holders get the (WH) prefix, and fields are split by double
            // tabs.
            Assert.Equal(new[] {
                "Ring\t\t400\t\t13\t\tAlice, (WH)Carol",
                "Sword\t\t100\t\t7\t\tAlice, Bob" }, File.ReadAllLines(Written[0]).OrderBy(Line => Line));
        } finally {
            // The finally block removes the new log even when an assertion fails.
            foreach (string Log in Written) { File.Delete(Log); }
        }
    }

    [Fact]
    public void CheckKeepsTheLogLinesOfThreadsThatWriteAtOnce() {
        using (new StoredFolder(null))
        using (Dupe Form = new Dupe()) {
            Form.Show();
            TextBox LogBox = Layout.Field<TextBox>(Form, "LogBox");
            // Log.Update takes the box by ref, and each thread appends one text to it.
            System.Threading.Thread[] Writers = new[] { "First", "Second" }.Select(Text =>
                new System.Threading.Thread(() => Log.Update(ref LogBox, Text))).ToArray();
            foreach (System.Threading.Thread Writer in Writers) { Writer.Start(); }
            // The form's thread is busy until both writers wait on it.
            System.Threading.Thread.Sleep(1000);
            Assert.True(Layout.Pump(() => Writers.All(Writer => !Writer.IsAlive), 10));
            // Both texts must remain, so neither write replaced the other.
            Assert.Contains("First", LogBox.Text);
            Assert.Contains("Second", LogBox.Text);
        }
    }

    [Fact]
    public void StopEndsTheScan() {
        // Empty userdata and warehouse folders pass the folder check, so the scan starts.
        string Root = Layout.ServerTree("userdata", "warehouse");
        string[] Before = Directory.GetFiles(Application.StartupPath, "Dupe_*.log");
        using (new StoredFolder(Root))
        using (Dupe Form = new Dupe()) {
            Form.Show();
            Layout.Field<Button>(Form, "CheckButton").PerformClick();
            TextBox LogBox = Layout.Field<TextBox>(Form, "LogBox");
            // Waiting for this phase message makes sure Stop is clicked while the worker is
            // running.
            Assert.True(Layout.Pump(() => LogBox.Text.Contains("Collecting item IDs in character files"), 30));
            Button StopThread = Layout.Field<Button>(Form, "StopThread");
            Assert.True(StopThread.Enabled);
            StopThread.PerformClick();
            // The field still holds the stopped thread, so its end can be awaited.
            System.Threading.Thread Worker = Layout.Field<System.Threading.Thread>(Form, "Worker");
            Assert.True(Layout.Pump(() => !Worker.IsAlive, 10));
            // One more second of pumping lets the updates queued by the ending thread reach the
            // log box and the buttons.
            Layout.Pump(() => false, 1);
            Assert.True(LogBox.Text.TrimEnd().EndsWith("Aborted"), LogBox.Text);
            Assert.DoesNotContain("Done", LogBox.Text);
            Assert.True(Layout.Field<Button>(Form, "BrowseButton").Enabled);
            Assert.True(Layout.Field<Button>(Form, "CheckButton").Enabled);
            Assert.True(Layout.Field<DateTimePicker>(Form, "ScanDate").Enabled);
            Assert.False(StopThread.Enabled);
        }
        // An aborted scan writes no log file.
        Assert.Empty(Directory.GetFiles(Application.StartupPath, "Dupe_*.log").Except(Before));
    }

    [Fact]
    public void MinimizeHidesTheWindowAndTheTrayIconShowsIt() {
        using (new StoredFolder(null))
        using (Dupe Form = new Dupe()) {
            Form.Show();
            // Pumping once lets the window appear before it is minimized.
            Layout.Pump(() => false, 1);
            Form.WindowState = FormWindowState.Minimized;
            Assert.True(Layout.Pump(() => !Form.Visible, 10));
            Assert.False(Layout.OnScreen("^Dupe checker"));
            // The protected OnMouseDoubleClick is invoked by reflection to stand in for a
            // double-click on the tray icon.
            Layout.Call(Layout.Field<NotifyIcon>(Form, "TrayIcon"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            // Mono's Form.Visible stays false once the window is back, so X is asked what it shows.
            Assert.True(Layout.Pump(() => Form.WindowState == FormWindowState.Normal && Layout.OnScreen("^Dupe checker"), 10));
        }
    }
}

}
