/*
 * Drives the main frame and its three capture forms on the shared UI thread from Ui. Device lists
 * reach the forms through a file whose path is put in STUB_DEVICES, and device-button presses
 * through writes to the file named by STUB_BUTTON. The constructor gives each test its own temp
 * directory and INI path and opens a fresh main frame, and Dispose closes every form and removes
 * the directory. Helpers open forms through the main menu, pick cameras, check the preview image
 * and count FrView photo windows under the main frame. Tests run one at a time because the
 * environment variables, FRMainFrame.iniPath and FRMainFrame.SelectIndex are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AltaVo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AltaVoTests : IDisposable
{
    /// <summary>
    /// Device lines are pipe-separated. Matching is a usb line whose instance path, up to the
    /// braced class GUID, equals Camera's, while Other's path differs. Tests that flip the final
    /// field of a usb line to false get no device button.
    /// </summary>
    const string Camera = @"camera|USB Endoscope|@device:pnp:\\?\usb#vid_0c45&pid_6366#1&2c3d&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
    const string Matching = @"usb|\\?\usb#vid_0c45&pid_6366#1&2c3d&0&0000#{a5dcbf10-6530-11d2-901f-00c04fb951ed}|USB Endoscope|Port_#0002.Hub_#0001|Sonix|true";
    const string Other = @"usb|\\?\usb#vid_046d&pid_c52b#6&3a1b&0&0003#{a5dcbf10-6530-11d2-901f-00c04fb951ed}|USB Receiver|Port_#0003.Hub_#0001|Logitech|true";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh directory named with a
    /// new GUID.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "altavo-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Any write to this file counts as one press of the device button; PressTakesPhoto writes it.
    /// </summary>
    readonly string button;
    /// <summary>
    /// Not readonly because the restart test replaces it with a second frame.
    /// </summary>
    FRMainFrame main;

    public AltaVoTests()
    {
        Directory.CreateDirectory(dir);
        button = Path.Combine(dir, "button");
        Environment.SetEnvironmentVariable("STUB_BUTTON", button);
        // Set before the frame is built so that the saved camera choice is read from and written
        // to this test's directory.
        FRMainFrame.iniPath = Path.Combine(dir, "AltaVo.ini");
        // The default list includes Matching, so the button loads without a prompt unless a test
        // calls Devices again before opening a form.
        Devices(Camera, Matching, Other);
        main = Ui.Do(() => { FRMainFrame f = new FRMainFrame(); f.Show(); return f; });
        // Drains any message boxes raised during start-up so that each test's assertions see only
        // its own.
        Ui.Messages();
    }

    public void Dispose()
    {
        // Forms are closed before the directory is deleted so the next test starts with only the
        // Ui host open.
        Ui.CloseAll();
        Directory.Delete(dir, true);
    }

    void Devices(params string[] lines)
    {
        string file = Path.Combine(dir, "devices.txt");
        // The list is rewritten as a whole, so the last call before a form is opened decides what
        // that form sees.
        File.WriteAllLines(file, lines);
        Environment.SetEnvironmentVariable("STUB_DEVICES", file);
    }

    /// <summary>Opens a capture form from the main frame's menu, as the user does.</summary>
    T Open<T>(int menuItem) where T : Form
    {
        // Menu positions used by the tests are 0 for FrmVideo, 1 for FrmVideoEM2800 and 2 for
        // FrmVideoGH701.
        Ui.Do(() => main.MainMenuStrip.Items[menuItem].PerformClick());
        return (T)Ui.OpenForms().Last(f => f is T);
    }

    /// <summary>
    /// The index is the position among the camera lines: with two camera lines the box holds two
    /// items.
    /// </summary>
    void Choose(Form form, int camera) { Ui.Do(() => Ui.Get<ComboBox>(form, "comboBox1").SelectedIndex = camera); }

    bool Previewing(Form form) { return Ui.Do(() => Ui.Get<PictureBox>(form, "pictureBoxShow").Image != null); }

    /// <summary>The capture form's device-button listener thread.</summary>
    static Thread ListenShotThread(Form form)
    {
        // Read by reflection before the form is closed, so the test can still Join the thread
        // afterwards.
        return (Thread)form.GetType().GetField("listenShotThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    /// <summary>
    /// Only FrView windows parented to the current main frame count; photos open asynchronously, so
    /// callers poll this through WaitFor.
    /// </summary>
    int Photos() { return Ui.OpenForms().Count(f => f is FrView && f.MdiParent == main); }

    /// <summary>A press of the stand-in device button, then a new preview within the wait.</summary>
    bool PressTakesPhoto(int ms = 10000)
    {
        // Returns false if no new photo appears within ms; a short wait is used where no photo is
        // expected.
        int before = Photos();
        File.WriteAllText(button, "");
        return Ui.WaitFor(() => Photos() > before, ms);
    }

    [Fact]
    public void MainFrameOpensEachCaptureForm()
    {
        // Photos open as MDI children, which needs a container frame.
        Assert.True(Ui.Do(() => main.IsMdiContainer));
        Open<FrmVideo>(0);
        Open<FrmVideoEM2800>(1);
        Open<FrmVideoGH701>(2);
        Assert.Empty(Ui.Messages());
    }

    [Fact]
    public void CameraChoiceIsSavedOnStartAndRestoredAfterRestart()
    {
        Devices(Camera, @"camera|EM2800|@device:pnp:\\?\usb#vid_eb1a&pid_2800#5&1f0c&0&0002#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global");
        FrmVideoEM2800 form = Open<FrmVideoEM2800>(1);
        Assert.Equal(2, Ui.Do(() => Ui.Get<ComboBox>(form, "comboBox1").Items.Count));
        Choose(form, 1);
        // Starting the preview is what saves the chosen index.
        Ui.Click(form, "userBtnLogin2");
        Ui.Do(() => form.Close());
        // Cleared so the assertion below proves that the new frame reloads the choice from the INI
        // file.
        FRMainFrame.SelectIndex = "";
        main = Ui.Do(() => { FRMainFrame f = new FRMainFrame(); f.Show(); return f; });
        Assert.Equal("1", FRMainFrame.SelectIndex);
        // A different capture form restores the same index, so the saved choice is shared among
        // the forms.
        FrmVideoGH701 again = Open<FrmVideoGH701>(2);
        Assert.Equal(1, Ui.Do(() => Ui.Get<ComboBox>(again, "comboBox1").SelectedIndex));
    }

    [Fact]
    public void StartNeedsACameraThenPreviewsStopsAndStartsAgain()
    {
        FrmVideoEM2800 form = Open<FrmVideoEM2800>(1);
        Ui.Click(form, "userBtnLogin2");
        // Starting without a camera only shows a message and does not begin the preview.
        Assert.Equal(new[] { "先选择内窥镜！" }, Ui.Messages());
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        Assert.True(Previewing(form));
        // The photo button becomes enabled once the preview runs.
        Assert.True(Ui.Do(() => form.userBtnLogin1.Enabled));
        Ui.Click(form, "userBtnLogin2");
        Assert.False(Previewing(form));
        Assert.Equal("开始", Ui.Do(() => Ui.Get<Button>(form, "userBtnLogin2").Text));
        Ui.Click(form, "userBtnLogin2");
        Assert.True(Previewing(form));
        Assert.True(Ui.Do(() => form.userBtnLogin1.Enabled));
        Assert.True(PressTakesPhoto());
        // Captured before Close so its end can be awaited afterwards.
        Thread listener = ListenShotThread(form);
        Ui.Do(() => form.Close());
        Assert.False(Previewing(form));
        // The listener must end within five seconds of the form closing.
        Assert.True(listener.Join(5000));
    }

    [Fact]
    public void PhotoSavesFirstFrameOnlyThenOpensNumberedPreviews()
    {
        FrmVideoGH701 form = Open<FrmVideoGH701>(2);
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        // Snapshot of the temp folder so the files saved by the two clicks can be told apart.
        string[] before = Directory.GetFiles(Path.GetTempPath());
        Ui.Do(() => form.userBtnLogin1.PerformClick());
        Assert.True(Ui.WaitFor(() => Photos() == 1));
        Ui.Do(() => form.userBtnLogin1.PerformClick());
        Assert.True(Ui.WaitFor(() => Photos() == 2));
        Assert.Equal(new[] { "图片预览【1】", "图片预览【2】" }, Ui.OpenForms().OfType<FrView>().Select(f => f.Text).OrderBy(t => t));
        string[] saved = Directory.GetFiles(Path.GetTempPath()).Except(before).ToArray();
        // Three new files after two photos: one ending in 0_f.jpg, written only once, and numbered
        // images for the previews.
        Assert.Equal(3, saved.Length);
        Assert.Single(saved, f => f.EndsWith("0_f.jpg"));
        Assert.Single(saved, f => f.EndsWith("1.jpg"));
    }

    [Fact]
    public void DeviceButtonOfMatchingUsbDeviceTakesPhotoUntilStop()
    {
        FrmVideo form = Open<FrmVideo>(0);
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        Assert.Empty(Ui.Messages());
        Assert.True(PressTakesPhoto());
        Ui.Click(form, "userBtnLogin2");
        Assert.Equal("开始", Ui.Do(() => Ui.Get<Button>(form, "userBtnLogin2").Text));
        // After the preview stops, a press no longer produces a photo; the two-second wait keeps
        // the test short.
        Assert.False(PressTakesPhoto(2000));
    }

    [Fact]
    public void WithoutExactMatchTheUserPicksTheDevice()
    {
        // Without Matching, the usb device for the button cannot be chosen automatically.
        Devices(Camera, Other);
        FrmVideo form = Open<FrmVideo>(0);
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        Assert.Equal(new[] { "加载设备按钮不确定，请仅连接使用内窥镜设备1-de！" }, Ui.Messages());
        Assert.True(Ui.Do(() => Ui.Get<ComboBox>(form, "comboBox2").Visible));
        // The start button changes its role to driver selection while comboBox2 is shown.
        Assert.Equal("选择驱动", Ui.Do(() => Ui.Get<Button>(form, "userBtnLogin2").Text));
        Ui.Click(form, "userBtnLogin2");
        Assert.Equal(new[] { "先选择驱动！" }, Ui.Messages());
        Assert.Equal("选择驱动", Ui.Do(() => Ui.Get<Button>(form, "userBtnLogin2").Text));
        // Picks Other, the only usb line; the chosen device then serves presses even though its
        // path does not match the camera's.
        Ui.Do(() => Ui.Get<ComboBox>(form, "comboBox2").SelectedIndex = 0);
        Ui.Click(form, "userBtnLogin2");
        Assert.True(PressTakesPhoto());
    }

    [Fact]
    public void NoDevicePresentLeavesTheButtonUnloadedAndStopStillWorks()
    {
        // Other is made absent, so no usb device is present at all.
        Devices(Camera, Other.Replace("|true", "|false"));
        FrmVideo form = Open<FrmVideo>(0);
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        Assert.Equal(new[] { "未能加载到设备按钮！" }, Ui.Messages());
        // The preview still runs without a device button.
        Assert.True(Previewing(form));
        Ui.Click(form, "userBtnLogin2");
        Assert.Equal("开始", Ui.Do(() => Ui.Get<Button>(form, "userBtnLogin2").Text));
    }

    [Fact]
    public void Gh701ClosesTheVmCapWindowAndClicksPhotoAfterARestart()
    {
        FrmVideoGH701 form = Open<FrmVideoGH701>(2);
        Choose(form, 0);
        Ui.Click(form, "userBtnLogin2");
        Ui.Click(form, "userBtnLogin2");
        // Start, stop and start again, so the later checks run after a restart.
        Ui.Click(form, "userBtnLogin2");
        Ui.Do(() => form.userBtnLogin1.PerformClick());
        Assert.True(Ui.WaitFor(() => Photos() == 1));
        // A separate process shows a window with this title. The form is expected to close it,
        // which lets the process exit, and to take a photo.
        using (System.Diagnostics.Process popup = System.Diagnostics.Process.Start("xmessage", "-title VMCap 拍照"))
        {
            Assert.True(Ui.WaitFor(() => Photos() == 2));
            Assert.True(popup.WaitForExit(5000));
        }
        // Setting the flag directly asks for a photo, as a device-button packet does in the
        // listener test; the longer wait allows for the restart.
        form.NeedSplash = true;
        Assert.True(Ui.WaitFor(() => Photos() == 3, 15000));
        Thread listener = ListenShotThread(form);
        Ui.Do(() => form.Close());
        Assert.True(listener.Join(5000));
    }

    [Fact]
    public void RefusedLicenceShowsMessageAndFormStillPhotographs()
    {
        // With this file beside the program, opening FrmVideo shows a message starting with the
        // text asserted below. The finally block deletes the file so that later tests are
        // unaffected.
        string licence = Path.Combine(Application.StartupPath, "BRIVAVEX.dll");
        File.WriteAllText(licence, "licence");
        try
        {
            FrmVideo form = Open<FrmVideo>(0);
            Assert.StartsWith("不能使用设备按钮", Ui.Messages().Single());
            Choose(form, 0);
            Ui.Click(form, "userBtnLogin2");
            Assert.True(Previewing(form));
            Ui.Do(() => form.userBtnLogin1.PerformClick());
            Assert.True(Ui.WaitFor(() => Photos() == 1));
        }
        finally
        {
            File.Delete(licence);
        }
    }

    [Fact]
    public void ListenerAsksForPhotoOnButtonPressOnly()
    {
        // The form is never shown; the Listener is attached to a fake monitor so packets can be
        // fed in directly.
        FrmVideo form = Ui.Do(() => new FrmVideo());
        FakeMonitoring monitoring = new FakeMonitoring();
        new Listener(form, monitoring);
        // Each of these packets differs from the press packet 2,1,0,1 in one byte or in its
        // length, and none sets NeedSplash.
        monitoring.Send(2, 1, 0, 0);
        monitoring.Send(1, 1, 0, 1);
        monitoring.Send(2, 1, 1, 1);
        monitoring.Send(2, 1);
        Assert.False(form.NeedSplash);
        monitoring.Send(2, 1, 0, 1);
        Assert.True(form.NeedSplash);
    }

    class FakeMonitoring : Interop.hhdusbmcLib.Monitoring
    {
        public event Interop.hhdusbmcLib._IMonitoringEvents_OnDataEventHandler OnData;
        /// <summary>
        /// Raises OnData synchronously on the test thread, so NeedSplash can be checked right
        /// after.
        /// </summary>
        public void Send(params byte[] data) { OnData(data); }
        public void Connect(Interop.hhdusbmcLib.Device device, bool exclusive) { }
        public void Disconnect() { }
    }
}
