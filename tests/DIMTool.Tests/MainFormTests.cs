/*
 * Exercises MainForm end to end on the UI thread. Each test writes a vehicle file and a registry
 * naming it, points J2534_DEVICES at the registry and opens a fresh window, then clicks buttons
 * and polls control texts while pumping the message queue. Private fields are read by reflection,
 * message boxes are answered by a timer armed before the click, and the vehicle's printed lines
 * are captured from Console. Parallel runs are disabled because the environment variable,
 * Console.Out and the vehicle cache belong to the whole process.
 */
using SAE.J2534;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DIMTool.Tests
{
    /// <summary>
    /// Drives the main window through its controls, with the J2534 stand-in on a vehicle file that
    /// each test writes. What the vehicle does, it prints on standard output.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Code 2 at 0x35 gives a 15000 km interval, so 8000 km since the last service fills the
        /// bar to 8000/15000, shown as 53 %; 12450 mV appears as 12.45 V.
        /// </summary>
        private const string HighSpeedVehicle = "dim_bus = high\nvin = YV1MW38A0K1234567\nmileage = 123456\nservice_distance = 8000\nengine_hours = 2469\nbattery_mv = 12450\nid_block_35 = 2\n";
        /// <summary>
        /// Worked in miles: 200000 km / 1.609344 = 124274.2, shown as 124274; 12000 km gives
        /// 7456.45, shown as 7456; the expected 74 % for 7456/10000 shows the percentage is cut
        /// down, not rounded.
        /// </summary>
        private const string LowSpeedVehicle = "dim_bus = low\nvin = YV1SW61R4J2654321\nmileage = 200000\nservice_distance = 12000\nengine_hours = 3800\nbattery_mv = 13100\nid_block_35 = 1\nid_block_e5 = 2\n";
        /// <summary>
        /// Tests that use this name expect the window to reach the low-speed bus through pin
        /// switching, so the f_.s_ suffix is what selects that path.
        /// </summary>
        private static readonly string PinSwitchInterface = "Stand-in " + f_.s_;

        /// <summary>
        /// Vehicles are cached by full path for the life of the process, so a new folder per test
        /// gives each test a vehicle with its service distance and session reset.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dimtool-test-" + Guid.NewGuid());
        private readonly StringWriter vehicleOutput = new StringWriter();
        private readonly TextWriter consoleOut = Console.Out;
        private readonly List<string> dialogCaptions = new List<string>();
        private MainForm window;

        public MainFormTests()
        {
            Directory.CreateDirectory(folder);
            // The vehicle prints from the window's worker threads and timers, so the captured
            // writer is wrapped to take lines from several threads at once.
            Console.SetOut(TextWriter.Synchronized(vehicleOutput));
        }

        public void Dispose()
        {
            // Closing the window disconnects and releases the device; window is null when a test
            // never opened one.
            window?.Close();
            Console.SetOut(consoleOut);
            Directory.Delete(folder, true);
        }

        // Writes a registry whose interfaces all reach the given vehicle, and opens the window.
        private void Open(string vehicle, params string[] interfaces)
        {
            string registry = Path.Combine(folder, "devices.txt");
            File.WriteAllText(Path.Combine(folder, "vehicle.txt"), vehicle);
            // With no names given, one interface is written; its relative file name is resolved
            // against the registry's folder.
            File.WriteAllLines(registry, (interfaces.Length > 0 ? interfaces : new[] { "Stand-in" }).Select(name => name + " = vehicle.txt"));
            // Set before the window is created, since the interface-list test checks the combo box
            // right after Show.
            Environment.SetEnvironmentVariable("J2534_DEVICES", registry);
            // Reopening in the same test reaches the same cached vehicle, whose device can be open
            // only once, so the previous window must release it first.
            window?.Close();
            window = new MainForm();
            window.Show();
        }

        private void Connect(string vehicle, string name = "Stand-in")
        {
            Open(vehicle, name);
            ClickConnect();
        }

        // Clicks Connect and waits until the odometer has been read.
        private void ClickConnect()
        {
            Click("btnConnect");
            // Waiting for the engine-hours label to leave its placeholder as well as for the
            // status keeps the value assertions from racing the read.
            WaitFor(() => Status == f_.MN_() && Text("lblMotorHoursValue") != f_.dD_ + f_.FC_());
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls too; Single throws when the name is missing or found twice.
            return (T)window.Controls.Find(name, true).Single();
        }

        private T Field<T>(string name)
        {
            // GetField gives null for an unknown name, so a renamed field fails here with a
            // NullReferenceException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        private string Text(string name)
        {
            return Find<Control>(name).Text;
        }

        private bool Enabled(string name)
        {
            return Find<Control>(name).Enabled;
        }

        private string Status
        {
            // Tool strip items are not controls, so Find cannot reach the status label and it is
            // looked up in the strip's items.
            get { return Find<StatusStrip>("statusBar").Items["lblStatus"].Text; }
        }

        private void Click(string name)
        {
            Find<Button>(name).PerformClick();
        }

        private void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, and DoEvents lets invoked updates and
            // form timers run between checks; otherwise nothing the window does in the background
            // would appear.
            while(!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void Pump(int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            // Used where nothing visible marks the end, such as a declined confirmation.
            WaitFor(() => DateTime.Now > until);
        }

        // Answers the next message box with the given result and keeps its caption.
        private void Answer(DialogResult result)
        {
            // A message box runs a modal loop that blocks Click until it closes, so this must be
            // armed before the click; form timer ticks still fire inside that loop.
            var timer = new System.Windows.Forms.Timer() { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The list is copied because setting DialogResult closes the dialog and changes
                // OpenForms during the loop.
                foreach(Form dialog in Application.OpenForms.Cast<Form>().Where(form => form != window).ToList())
                {
                    timer.Dispose();
                    dialogCaptions.Add(dialog.Text);
                    dialog.DialogResult = result;
                }
            };
            timer.Start();
        }

        private bool VehicleSaid(string line)
        {
            // The output only grows during a test, so once a line has been printed this stays
            // true.
            return vehicleOutput.ToString().Contains("vehicle: " + line);
        }

        [Fact]
        public void Start_ListsTheInterfaces_AndPreselectsTheOnlyOne()
        {
            Open(HighSpeedVehicle, "First", "Second");
            var devices = Find<ComboBox>("cbDeviceList");
            Assert.Equal(new[] { "First", "Second" }, devices.Items.Cast<string>());
            // With two interfaces nothing is preselected, and Connect stays disabled until one is
            // chosen.
            Assert.Equal(-1, devices.SelectedIndex);
            Assert.False(Enabled("btnConnect"));
            devices.SelectedIndex = 1;
            Assert.True(Enabled("btnConnect"));

            Open(HighSpeedVehicle);
            // A single interface is preselected, so Connect is enabled at once.
            Assert.Equal(0, Find<ComboBox>("cbDeviceList").SelectedIndex);
            Assert.True(Enabled("btnConnect"));
        }

        [Fact]
        public void Connect_ShowsTheVehiclesValues_InKilometres()
        {
            Connect(HighSpeedVehicle);
            Assert.Equal("YV1MW38A0K1234567", Text("lblVinValue"));
            Assert.Equal("123456 " + f_.i_(), Text("lblTotalDistanceValue"));
            Assert.Equal("8000 " + f_.i_(), Text("lblLastServiceValue"));
            Assert.Equal("2469 " + f_.FC_(), Text("lblMotorHoursValue"));
            Assert.Equal("15000 " + f_.i_(), Text("lblServiceIntervalValue"));
            var bar = Find<ProgressBar>("pbService");
            Assert.Equal(new[] { 8000, 15000 }, new[] { bar.Value, bar.Maximum });
            Assert.Equal("8000 " + f_.i_() + ", 53 %", Field<ToolTip>("toolTip").GetToolTip(bar));
            Assert.Equal(f_.lH_(), Text("btnConnect"));
            Assert.True(Enabled("btnResetService") && Enabled("btnSetClock") && Enabled("btnTestDIM"));
            Assert.False(Enabled("cbDeviceList"));
        }

        [Fact]
        public void Connect_ThroughPinSwitching_FindsTheDimOnTheLowSpeedBus_InMiles()
        {
            // the code at 0xE5 (10000 miles) overrides the one at 0x35 (10000 km)
            Connect(LowSpeedVehicle, PinSwitchInterface);
            Assert.Equal("124274 " + f_.cV_(), Text("lblTotalDistanceValue"));
            Assert.Equal("7456 " + f_.cV_(), Text("lblLastServiceValue"));
            Assert.Equal("10000 " + f_.cV_(), Text("lblServiceIntervalValue"));
            var bar = Find<ProgressBar>("pbService");
            Assert.Equal(new[] { 7456, 10000 }, new[] { bar.Value, bar.Maximum });
            Assert.Equal("7456 " + f_.cV_() + ", 74 %", Field<ToolTip>("toolTip").GetToolTip(bar));
        }

        [Fact]
        public void Connect_ToADimThatAnswersOnNoBus_SaysSo()
        {
            // With dim_bus none the DIM answers on neither bus, so the connect ends only after its
            // requests go unanswered, hence the longer wait; the window stays connected but shows
            // C_ for the distances and keeps the DIM actions disabled.
            Open(HighSpeedVehicle.Replace("dim_bus = high", "dim_bus = none"));
            Click("btnConnect");
            WaitFor(() => Text("btnConnect") == f_.lH_() && Enabled("btnConnect"), 30);
            Assert.Equal(f_.C_(), Text("lblTotalDistanceValue"));
            Assert.Equal(f_.C_(), Text("lblLastServiceValue"));
            Assert.False(Enabled("btnResetService") || Enabled("btnSetClock") || Enabled("btnTestDIM"));
        }

        [Fact]
        public void Connect_WithoutAVin_SaysSo()
        {
            // Without a vin the central module does not answer that read; T_ is shown and the
            // other values are still read.
            Connect(HighSpeedVehicle.Replace("vin = YV1MW38A0K1234567\n", ""));
            Assert.Equal(f_.T_(), Text("lblVinValue"));
            Assert.Equal("123456 " + f_.i_(), Text("lblTotalDistanceValue"));
        }

        [Fact]
        public void Connect_ThatFailsOnTheHighSpeedChannel_ClosesTheDevice_ForTheNextTry()
        {
            // The interface offers no ISO15765, so opening the channel fails with
            // ERR_INVALID_PROTOCOL_ID.
            Open(HighSpeedVehicle + "protocols = CAN, CAN_PS\n");
            var status = Find<StatusStrip>("statusBar").Items["lblStatus"];
            for(int attempt = 0; attempt < 2; attempt++)
            {
                // Cleared so the wait sees this attempt's message; the second attempt shows the
                // same error only if the first closed the device, otherwise reopening fails with
                // ERR_DEVICE_IN_USE.
                status.Text = "";
                Click("btnConnect");
                WaitFor(() => status.Text.StartsWith(f_.u_("")));
                Assert.Equal(f_.u_(ErrorCode.ERR_INVALID_PROTOCOL_ID.ToString()), status.Text);
            }
        }

        [Fact]
        public void Disconnect_ClosesTheDevice_AndResetsTheDisplay()
        {
            Connect(HighSpeedVehicle);
            // Taken before disconnecting, because once the channel is disposed any call on it
            // throws ObjectDisposedException.
            var channel = Field<Channel>("highSpeedChannel");
            Click("btnConnect");
            WaitFor(() => Text("btnConnect") == f_.h_());
            Assert.Throws<ObjectDisposedException>(() => channel.MeasureBatteryVoltage());
            Assert.Equal(f_.YS_(), Status);
            Assert.Equal(f_.lY_, Text("lblVinValue"));
            Assert.Equal(f_.p_, Text("lblVoltage"));
            Assert.Equal(f_.dD_ + f_.i_(), Text("lblTotalDistanceValue"));
            Assert.True(Enabled("cbDeviceList") && Enabled("btnConnect"));
            Assert.False(Enabled("btnResetService") || Enabled("btnSetClock") || Enabled("btnTestDIM"));

            // closing the window disconnects too
            ClickConnect();
            channel = Field<Channel>("highSpeedChannel");
            window.Close();
            Assert.Throws<ObjectDisposedException>(() => channel.MeasureBatteryVoltage());
        }

        [Fact]
        public void Battery_ShowsTheVoltage_WhileConnected()
        {
            Connect(HighSpeedVehicle);
            // Formatted with the current culture so the decimal separator matches the label.
            WaitFor(() => Text("lblVoltage") == (12.45).ToString("0.00") + " V", 10);
        }

        [Fact]
        public void Battery_AtZeroVoltsThroughPinSwitching_Disconnects()
        {
            // At 0 mV the window is expected to report u_(mK_()) and fall back to the disconnected
            // button text h_.
            Connect(HighSpeedVehicle.Replace("battery_mv = 12450", "battery_mv = 0"), PinSwitchInterface);
            WaitFor(() => Status == f_.u_(f_.mK_()), 10);
            Assert.Equal(f_.h_(), Text("btnConnect"));
        }

        [Fact]
        public void SetClock_SendsTheTimeOnTheLowSpeedBus_AndRebuildsTheChannel()
        {
            Connect(LowSpeedVehicle, PinSwitchInterface);
            Click("btnSetClock");
            WaitFor(() => VehicleSaid("clock set to ") && Enabled("btnSetClock"));
            string line = vehicleOutput.ToString().Split('\n').First(text => text.StartsWith("vehicle: clock set to "));
            // The prefix "vehicle: clock set to " is 22 characters; Trim drops a trailing carriage
            // return.
            DateTime clock = DateTime.ParseExact(line.Substring(22).Trim(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            // The vehicle prints only minutes, so the time set is at or up to two minutes before
            // now.
            Assert.InRange((DateTime.Now - clock).TotalMinutes, 0, 2);
            Assert.Equal(f_.MN_(), Status);

            // the DIM answers on the rebuilt channel
            Click("btnTestDIM");
            WaitFor(() => VehicleSaid("DIM test started"));
        }

        [Fact]
        public void ResetSri_AfterConfirmation_ResetsTheServiceDistance()
        {
            Connect(HighSpeedVehicle);
            // Escape closes the box under Mono with Cancel
            foreach(var answer in new[] { DialogResult.No, DialogResult.Cancel })
            {
                // No and Cancel both decline: each box carries the caption R_ and the routine
                // never runs.
                Answer(answer);
                Click("btnResetService");
                Pump(500);
            }
            Assert.Equal(new[] { f_.R_(), f_.R_() }, dialogCaptions);
            Assert.False(VehicleSaid("service reminder reset"));

            // The routine runs only in the extended session, so the vehicle printing the reset
            // shows the window entered it first; the service distance then reads 0.
            Answer(DialogResult.Yes);
            Click("btnResetService");
            WaitFor(() => Text("lblLastServiceValue") == "0 " + f_.i_() && Enabled("btnResetService"));
            Assert.True(VehicleSaid("service reminder reset"));
            Assert.Equal(0, Find<ProgressBar>("pbService").Value);
            Assert.Equal(f_.MN_(), Status);
        }

        [Fact]
        public void DimTest_StartsTheDimsTestRoutine()
        {
            Connect(HighSpeedVehicle);
            Click("btnTestDIM");
            WaitFor(() => VehicleSaid("DIM test started") && Enabled("btnTestDIM"));
            Assert.Equal(f_.MN_(), Status);
        }

        [Fact]
        public void UpdateCheck_AsksOnlyWhenThePublishedVersionDiffers()
        {
            using(var site = new HttpListener())
            {
                site.Prefixes.Add(f_.j_);
                site.Start();
                // The equal text h0_ must leave the check timer running without asking, the
                // differing one asks once (caption eW_), is declined and stops the timer; one
                // caption in all proves the first round asked nothing.
                foreach(string published in new[] { f_.h0_, f_.h0_ + "1" })
                {
                    Open(HighSpeedVehicle);
                    Answer(DialogResult.No);
                    string asked = null;
                    Task.Run(() =>
                    {
                        // Serves one request per window, which asks for f_.TO_ on opening; asked
                        // is set only after the reply is sent.
                        var context = site.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(published);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                        asked = context.Request.Url.ToString();
                    });
                    WaitFor(() => asked != null, 10);
                    Assert.Equal(f_.TO_, asked);
                    Pump(1000);
                    Assert.Equal(published == f_.h0_, Field<System.Windows.Forms.Timer>("timerCheckForUpdates").Enabled);
                }
                Assert.Equal(new[] { f_.eW_() }, dialogCaptions);
            }
        }

        [Fact]
        public void Website_OpensOnDoubleClickingTheAuthor()
        {
            Open(HighSpeedVehicle);
            // OnDoubleClick is protected, so it is invoked by reflection, which wraps any
            // exception in TargetInvocationException.
            var doubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Mono has no handler that opens an address, so opening j_ ends in a Win32Exception here.
            var e = Assert.Throws<TargetInvocationException>(() => doubleClick.Invoke(Find<Label>("labelAuthor"), new object[] { EventArgs.Empty }));
            Assert.IsType<Win32Exception>(e.InnerException);
        }
    }
}
