/*
 * A Windows Forms window that checks that the server folders exist and then, on a background
 * thread, reads every character file and warehouse file changed on or after the picked date. Each
 * file is turned into a hex string and handed to Inventory.Parse or Warehouse.Parse. Both add into
 * one shared Collector dictionary and return a count that feeds the Items total. When both passes
 * end, Log.WriteItem writes the collected data under "Dupe". Since the scan runs off the UI
 * thread, every change to a control goes through the UI or Log helpers. Buttons and the date
 * picker are locked while a scan runs, and Stop or Work's end unlocks them.
 */
namespace Dupe {
using Quadaro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

public class Dupe : Form {

    /// <summary>
    /// The background thread running Work. A new one is made on each Check click, and Stop and
    /// Dispose abort it.
    /// </summary>
    private Thread Worker;
    private IContainer components;
    private GroupBox ConfigurationGroup;
    private Button BrowseButton;
    private TextBox PathBox;
    private Button CheckButton;
    private GroupBox ProgressGroup;
    private Label CharactersLabel;
    private TextBox CharactersBox;
    private Button StopThread;
    private Label DateLabel;
    private DateTimePicker ScanDate;
    private TextBox WarehousesBox;
    private Label WarehouseLabel;
    private Label ItemsLabel;
    private TextBox ItemsBox;
    private TextBox LogBox;
    private ProgressBar CharactersProgress;
    private ProgressBar WarehousesProgress;
    private ProgressBar WarehousesFolderProgress;
    private ProgressBar CharactersFolderProgress;
    private GroupBox ControlsGroup;
    private NotifyIcon TrayIcon;
    private Label LabelFolder;
    private Label LabelTotal;

    public Dupe() {
        InitializeComponent();
        Folder.RegistryOpen(ref PathBox);
    }

/* #####################################################
 * ---[ Controls ]--------------------------------------
 * ##################################################### */

    private void SelectFolder(object sender, EventArgs e) {
        Folder.Select(ref PathBox);
    }

    /// <summary>
    /// The folder checks run on the UI thread before any thread starts, so a missing folder only
    /// shows a message box. Browse, Check and the date picker are then locked so a second scan
    /// cannot start while this one runs.
    /// </summary>
    private void Run(object sender, EventArgs e) {
        if (CheckFolders()) {
            Worker = new Thread(Work);
            Worker.Start();
            UI.EnableButton(ref BrowseButton, false);
            UI.EnableButton(ref CheckButton, false);
            UI.EnableButton(ref StopThread, true);
            UI.EnablePicker(ref ScanDate, false);
        }
    }

    /// <summary>
    /// The controls are unlocked here because an aborted Work never reaches its own unlock steps.
    /// </summary>
    private void Stop(object sender, EventArgs e) {
        try {
            Worker.Abort();
        }
        catch { }
        UI.EnableButton(ref BrowseButton, true);
        UI.EnableButton(ref CheckButton, true);
        UI.EnableButton(ref StopThread, false);
        UI.EnablePicker(ref ScanDate, true);
        Log.Update(ref LogBox, "Aborted");
    }

/* #####################################################
 * ---[ Checker ]---------------------------------------
 * ##################################################### */

    private bool CheckFolders() {
        // The checks run in this order, and the first one that fails shows its message and returns
        // false.
        if (!Quadaro.Folder.Server()) {
            MessageBox.Show("The server folder doesn't exist", "Error !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        if (!Quadaro.Folder.Dataserver()) {
            MessageBox.Show("The dataserver folder doesn't exist", "Error !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        if (!Quadaro.Folder.Dataserver("userdata")) {
            MessageBox.Show("The userdata folder doesn't exist", "Error !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        if (!Quadaro.Folder.Dataserver("warehouse")) {
            MessageBox.Show("The warehouse folder doesn't exist", "Error !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs on Worker. The three counters are reset to "0" first because each pass seeds its Total
    /// from the ItemsBox text. Characters must run before Warehouses so the Items count adds up
    /// across both. For example, 120 items from characters plus 30 from warehouses shows 150.
    /// </summary>
    private void Work() {
        Log.Update(ref LogBox, "Started");
        Dictionary<string, ArrayList> Collector = new Dictionary<string, ArrayList>();
        UI.UpdateText(ref CharactersBox, "0");
        UI.UpdateText(ref ItemsBox, "0");
        UI.UpdateText(ref WarehousesBox, "0");
        Characters(ref Collector);
        Warehouses(ref Collector);
        Log.Update(ref LogBox, "Writing dupe log");
        Log.WriteItem("Dupe", ref Collector);
        Log.Update(ref LogBox, "Done");
        UI.EnableButton(ref BrowseButton, true);
        UI.EnableButton(ref CheckButton, true);
        UI.EnableButton(ref StopThread, false);
        UI.EnablePicker(ref ScanDate, true);
    }

    private void Characters(ref Dictionary<string, ArrayList> Collector) {
        Log.Update(ref LogBox, "Collecting item IDs in character files");
        DateTime ScanLimitDate = ScanDate.Value;
        String[] Files;
        String Hex, Character;
        int i = 0, f = 0, Total = Int32.Parse(ItemsBox.Text);
        // Walks subfolders numbered 0 to 255. A missing one is skipped but still moves the overall
        // bar, whose Maximum is 256.
        while (i < 256) {
            if (Folder.Dataserver("userdata", i)) {
                Files = Folder.Characters(i);
                // The per-folder bar is rescaled to this folder's file count.
                Progress.Maximum(ref CharactersFolderProgress, Files.Length);
                int j = 0;
                foreach (String Filename in Files) {
                    try {
                        // Files last written before the picked date are skipped but still advance
                        // j. Only parsed files raise f.
                        if (File.GetLastWriteTime(Filename) >= ScanLimitDate) {
                            Hex = FileReader.OpenBinary(Filename);
                            Character = Path.GetFileNameWithoutExtension(Filename);
                            Total += Inventory.Parse(Character, Hex, ref Collector);
                            f++;
                        }
                    } catch (Exception e) when (!(e is ThreadAbortException)) {
                        Log.Update(ref LogBox, Filename + ": " + e.Message);
                    }
                    j++;
                    UI.UpdateText(ref CharactersBox, f.ToString());
                    UI.UpdateText(ref ItemsBox, Total.ToString());
                    Progress.Update(ref CharactersFolderProgress, j);
                }
            }
            i++;
            Progress.Update(ref CharactersProgress, i);
        }
    }

    /// <summary>
    /// Same walk as Characters over the warehouse folders. It keeps its own file count f, and its
    /// Total carries on from the Items count that Characters left.
    /// </summary>
    private void Warehouses(ref Dictionary<string, ArrayList> Collector) {
        Log.Update(ref LogBox, "Collecting item IDs in warehouses files");
        DateTime ScanLimitDate = ScanDate.Value;
        String[] Files;
        String Hex, WH;
        int i = 0, f = 0, Total = Int32.Parse(ItemsBox.Text);
        while (i < 256) {
            if (Folder.Dataserver("warehouse", i)) {
                Files = Folder.Warehouses(i);
                Progress.Maximum(ref WarehousesFolderProgress, Files.Length);
                int j = 0;
                foreach (String Filename in Files) {
                    try {
                        if (File.GetLastWriteTime(Filename) >= ScanLimitDate) {
                            Hex = FileReader.OpenBinary(Filename);
                            WH = Path.GetFileNameWithoutExtension(Filename);
                            Total += Warehouse.Parse(WH, Hex, ref Collector);
                            f++;
                        }
                    } catch (Exception e) when (!(e is ThreadAbortException)) {
                        Log.Update(ref LogBox, Filename + ": " + e.Message);
                    }
                    j++;
                    UI.UpdateText(ref WarehousesBox, f.ToString());
                    UI.UpdateText(ref ItemsBox, Total.ToString());
                    Progress.Update(ref WarehousesFolderProgress, j);
                }
            }
            i++;
            Progress.Update(ref WarehousesProgress, i);
        }
    }

/* #####################################################
 * ---[ Ecran ]------------------------------------------
 * ##################################################### */

    private void TrayRestore(object sender, MouseEventArgs e) {
        // Brings the window back from the tray when the tray icon is double-clicked.
        this.Show();
        WindowState = FormWindowState.Normal;
    }

    /// <summary>
    /// On minimize the window is hidden, leaving only the tray icon to restore it.
    /// </summary>
    private void TrayMinimize(object sender, EventArgs e) {
        if (FormWindowState.Minimized == this.WindowState) {
            this.Hide();
        }
    }

/* #####################################################
 * ---[ Design ]----------------------------------------
 * ##################################################### */

#region Form init

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        // A scan still running ends with the window, so it writes to no closed control.
        if (disposing && (Worker != null)) {
            Worker.Abort();
            Worker.Join();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout and wires the events. Browse calls SelectFolder, Check calls Run, Stop
    /// calls Stop, a tray double-click calls TrayRestore and Resize calls TrayMinimize. All four
    /// bars start with Maximum 256, and the folder bars are rescaled during a scan.
    /// </summary>
    private void InitializeComponent() {
        components = new Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dupe));
        ConfigurationGroup = new GroupBox();
        DateLabel = new Label();
        ScanDate = new DateTimePicker();
        BrowseButton = new Button();
        PathBox = new TextBox();
        StopThread = new Button();
        CheckButton = new Button();
        ProgressGroup = new GroupBox();
        LabelFolder = new Label();
        LabelTotal = new Label();
        WarehousesFolderProgress = new ProgressBar();
        CharactersFolderProgress = new ProgressBar();
        WarehousesProgress = new ProgressBar();
        CharactersProgress = new ProgressBar();
        ItemsBox = new TextBox();
        ItemsLabel = new Label();
        WarehousesBox = new TextBox();
        WarehouseLabel = new Label();
        CharactersLabel = new Label();
        CharactersBox = new TextBox();
        LogBox = new TextBox();
        ControlsGroup = new GroupBox();
        TrayIcon = new NotifyIcon(this.components);
        ConfigurationGroup.SuspendLayout();
        ProgressGroup.SuspendLayout();
        ControlsGroup.SuspendLayout();
        this.SuspendLayout();
        ConfigurationGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        ConfigurationGroup.Controls.Add(DateLabel);
        ConfigurationGroup.Controls.Add(ScanDate);
        ConfigurationGroup.Controls.Add(BrowseButton);
        ConfigurationGroup.Controls.Add(PathBox);
        ConfigurationGroup.Location = new Point(1, 1);
        ConfigurationGroup.Name = "ConfigurationGroup";
        ConfigurationGroup.Size = new Size(291, 84);
        ConfigurationGroup.TabIndex = 0;
        ConfigurationGroup.TabStop = false;
        ConfigurationGroup.Text = "Configuration";
        DateLabel.AutoSize = true;
        DateLabel.Location = new Point(3, 42);
        DateLabel.Name = "DateLabel";
        DateLabel.Size = new Size(246, 13);
        DateLabel.TabIndex = 6;
        DateLabel.Text = "Last scan (all files modified before will be excluded)";
        ScanDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        ScanDate.Location = new Point(5, 58);
        ScanDate.Name = "ScanDate";
        ScanDate.Size = new Size(280, 20);
        ScanDate.TabIndex = 5;
        BrowseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        BrowseButton.Location = new Point(204, 19);
        BrowseButton.Name = "BrowseButton";
        BrowseButton.Size = new Size(81, 20);
        BrowseButton.TabIndex = 0;
        BrowseButton.Text = "Browse";
        BrowseButton.UseVisualStyleBackColor = true;
        BrowseButton.Click += new EventHandler(this.SelectFolder);
        PathBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        PathBox.BorderStyle = BorderStyle.FixedSingle;
        PathBox.Location = new Point(6, 19);
        PathBox.Name = "PathBox";
        PathBox.ReadOnly = true;
        PathBox.Size = new Size(191, 20);
        PathBox.TabIndex = 0;
        PathBox.Text = "Select the server folder";
        PathBox.WordWrap = false;
        StopThread.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        StopThread.Enabled = false;
        StopThread.Location = new Point(204, 19);
        StopThread.Name = "StopThread";
        StopThread.Size = new Size(81, 34);
        StopThread.TabIndex = 3;
        StopThread.Text = "Stop";
        StopThread.UseVisualStyleBackColor = true;
        StopThread.Click += new EventHandler(this.Stop);
        CheckButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        CheckButton.Location = new Point(6, 19);
        CheckButton.Name = "CheckButton";
        CheckButton.Size = new Size(191, 35);
        CheckButton.TabIndex = 2;
        CheckButton.Text = "Check";
        CheckButton.UseVisualStyleBackColor = true;
        CheckButton.Click += new EventHandler(this.Run);
        ProgressGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        ProgressGroup.Controls.Add(LabelFolder);
        ProgressGroup.Controls.Add(LabelTotal);
        ProgressGroup.Controls.Add(WarehousesFolderProgress);
        ProgressGroup.Controls.Add(CharactersFolderProgress);
        ProgressGroup.Controls.Add(WarehousesProgress);
        ProgressGroup.Controls.Add(CharactersProgress);
        ProgressGroup.Controls.Add(ItemsBox);
        ProgressGroup.Controls.Add(ItemsLabel);
        ProgressGroup.Controls.Add(WarehousesBox);
        ProgressGroup.Controls.Add(WarehouseLabel);
        ProgressGroup.Controls.Add(CharactersLabel);
        ProgressGroup.Controls.Add(CharactersBox);
        ProgressGroup.Location = new Point(1, 160);
        ProgressGroup.Name = "ProgressGroup";
        ProgressGroup.Size = new Size(291, 106);
        ProgressGroup.TabIndex = 2;
        ProgressGroup.TabStop = false;
        ProgressGroup.Text = "Progress";
        LabelFolder.Location = new Point(193, 12);
        LabelFolder.Name = "LabelFolder";
        LabelFolder.Size = new Size(43, 16);
        LabelFolder.TabIndex = 11;
        LabelFolder.Text = "Folder";
        LabelFolder.TextAlign = ContentAlignment.MiddleCenter;
        LabelTotal.Location = new Point(242, 12);
        LabelTotal.Name = "LabelTotal";
        LabelTotal.Size = new Size(43, 16);
        LabelTotal.TabIndex = 10;
        LabelTotal.Text = "Total";
        LabelTotal.TextAlign = ContentAlignment.MiddleCenter;
        WarehousesFolderProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        WarehousesFolderProgress.Location = new Point(191, 56);
        WarehousesFolderProgress.Maximum = 256;
        WarehousesFolderProgress.Name = "WarehousesFolderProgress";
        WarehousesFolderProgress.Size = new Size(45, 20);
        WarehousesFolderProgress.Style = ProgressBarStyle.Continuous;
        WarehousesFolderProgress.TabIndex = 9;
        CharactersFolderProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        CharactersFolderProgress.Location = new Point(191, 31);
        CharactersFolderProgress.Maximum = 256;
        CharactersFolderProgress.Name = "CharactersFolderProgress";
        CharactersFolderProgress.Size = new Size(45, 20);
        CharactersFolderProgress.Style = ProgressBarStyle.Continuous;
        CharactersFolderProgress.TabIndex = 8;
        WarehousesProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        WarehousesProgress.Location = new Point(242, 56);
        WarehousesProgress.Maximum = 256;
        WarehousesProgress.Name = "WarehousesProgress";
        WarehousesProgress.Size = new Size(43, 20);
        WarehousesProgress.Style = ProgressBarStyle.Continuous;
        WarehousesProgress.TabIndex = 7;
        CharactersProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        CharactersProgress.Location = new Point(242, 31);
        CharactersProgress.Maximum = 256;
        CharactersProgress.Name = "CharactersProgress";
        CharactersProgress.Size = new Size(43, 20);
        CharactersProgress.Style = ProgressBarStyle.Continuous;
        CharactersProgress.TabIndex = 6;
        ItemsBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        ItemsBox.BorderStyle = BorderStyle.FixedSingle;
        ItemsBox.Location = new Point(85, 81);
        ItemsBox.Name = "ItemsBox";
        ItemsBox.ReadOnly = true;
        ItemsBox.Size = new Size(200, 20);
        ItemsBox.TabIndex = 5;
        ItemsLabel.AutoSize = true;
        ItemsLabel.Location = new Point(7, 86);
        ItemsLabel.Name = "ItemsLabel";
        ItemsLabel.Size = new Size(32, 13);
        ItemsLabel.TabIndex = 4;
        ItemsLabel.Text = "Items";
        WarehousesBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        WarehousesBox.BorderStyle = BorderStyle.FixedSingle;
        WarehousesBox.Location = new Point(85, 56);
        WarehousesBox.Name = "WarehousesBox";
        WarehousesBox.ReadOnly = true;
        WarehousesBox.Size = new Size(100, 20);
        WarehousesBox.TabIndex = 3;
        WarehouseLabel.AutoSize = true;
        WarehouseLabel.Location = new Point(7, 59);
        WarehouseLabel.Name = "WarehouseLabel";
        WarehouseLabel.Size = new Size(67, 13);
        WarehouseLabel.TabIndex = 2;
        WarehouseLabel.Text = "Warehouses";
        CharactersLabel.AutoSize = true;
        CharactersLabel.Location = new Point(7, 34);
        CharactersLabel.Name = "CharactersLabel";
        CharactersLabel.Size = new Size(58, 13);
        CharactersLabel.TabIndex = 1;
        CharactersLabel.Text = "Characters";
        CharactersBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        CharactersBox.BorderStyle = BorderStyle.FixedSingle;
        CharactersBox.Location = new Point(85, 31);
        CharactersBox.Name = "CharactersBox";
        CharactersBox.ReadOnly = true;
        CharactersBox.Size = new Size(100, 20);
        CharactersBox.TabIndex = 0;
        LogBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        LogBox.Location = new Point(1, 272);
        LogBox.Multiline = true;
        LogBox.Name = "LogBox";
        LogBox.ReadOnly = true;
        LogBox.ScrollBars = ScrollBars.Both;
        LogBox.Size = new Size(291, 104);
        LogBox.TabIndex = 3;
        ControlsGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        ControlsGroup.Controls.Add(CheckButton);
        ControlsGroup.Controls.Add(StopThread);
        ControlsGroup.Location = new Point(1, 91);
        ControlsGroup.Name = "ControlsGroup";
        ControlsGroup.Size = new Size(291, 63);
        ControlsGroup.TabIndex = 4;
        ControlsGroup.TabStop = false;
        ControlsGroup.Text = "Controls";
        TrayIcon.Icon = ((Icon)(resources.GetObject("TrayIcon.Icon")));
        TrayIcon.Text = "Dupe checker";
        TrayIcon.Visible = true;
        TrayIcon.MouseDoubleClick += new MouseEventHandler(this.TrayRestore);
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = SystemColors.Control;
        this.ClientSize = new Size(292, 378);
        this.Controls.Add(ControlsGroup);
        this.Controls.Add(LogBox);
        this.Controls.Add(ProgressGroup);
        this.Controls.Add(ConfigurationGroup);
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.Name = "Dupe";
        this.Text = "Dupe checker 1.0.1 - by Quadaro :)";
        this.Resize += new EventHandler(this.TrayMinimize);
        ConfigurationGroup.ResumeLayout(false);
        ConfigurationGroup.PerformLayout();
        ProgressGroup.ResumeLayout(false);
        ProgressGroup.PerformLayout();
        ControlsGroup.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

#endregion

}

}
