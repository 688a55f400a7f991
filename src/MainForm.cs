/*
 * Drives a J2534 pass-thru adapter from a Windows Forms window to talk to the DIM over CAN. It
 * reads the VIN and an ID block, finds which of two CAN channels the DIM answers on, reads
 * mileage, service distance and engine hours, sets the clock, resets the service reminder and
 * starts a DIM test. Button handlers start Connect, Disconnect, SetClock, ResetService and TestDim
 * on pool threads through delegate BeginInvoke, and those methods marshal control updates back
 * with Invoke. Connect must run first: it opens the device and both channels and sets dimChannel,
 * which the other operations need and return early without. Timers poll battery voltage to detect
 * a lost link and check for a newer version.
 */
using SAE.J2534;
using Message = SAE.J2534.Message;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using static DIMTool.ServiceIntervals;

namespace DIMTool
{
    public class MainForm : Form
    {
        // J2534-2 connect flags used for the second CAN channel
        private const ConnectFlag LowSpeedConnectFlags = (ConnectFlag)0x20000000;
        /// <summary>
        /// Used only while SetClock has the second channel open as raw CAN without pin switching;
        /// LowSpeedConnectFlags serves the ISO 15765 form of that same channel.
        /// </summary>
        private const ConnectFlag ClockConnectFlags = (ConnectFlag)0x30000800;

        /// <summary>
        /// ID of the running periodic tester-present message, or -1 when none runs; ResetService
        /// and TestDim stop any old one before starting theirs and set it back to -1 once they stop
        /// it.
        /// </summary>
        private int testerPresentMsgId = -1;
        /// <summary>
        /// Stays kilometres until the ID block read in Connect names a miles interval; it picks the
        /// unit label and whether ConvertDistance divides.
        /// </summary>
        private DistanceUnit distanceUnit = DistanceUnit.Kilometers;

        // time of the last successful voltage reading, used to detect a lost connection

        private DateTime lastVoltageTime = DateTime.Today;

        /// <summary>
        /// Set in Connect once the high-speed channel is open, before anything is read from the
        /// vehicle, and cleared only inside Disconnect's Invoke; btnConnect_Click uses it to choose
        /// between connecting and disconnecting.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Decided from the selected API's name in Connect; when set, the second channel uses the
        /// pin-switched protocols with J1962_PINS configured instead of connect flags, and a zero
        /// battery reading counts as a lost connection.
        /// </summary>
        private bool usePinSwitch;

        private Device device;
        private Channel highSpeedChannel;
        private Channel lowSpeedChannel;
        private int highSpeedFilterId;
        private int lowSpeedFilterId;
        /// <summary>
        /// Refers to whichever of highSpeedChannel or lowSpeedChannel answered the probe in
        /// Connect, not a channel of its own, and stays null when neither did; every DIM operation
        /// returns at once while it is null. Disposing the channel it refers to leaves it stale
        /// unless it is reassigned, as SetClock does.
        /// </summary>
        private Channel dimChannel;
        /// <summary>
        /// Used as the progress bar maximum; it starts at 0 and keeps its last value when the ID
        /// block is missing or its codes are unknown.
        /// </summary>
        private int serviceInterval;

        private System.ComponentModel.IContainer components;
        private Button btnConnect;
        private ComboBox cbDeviceList;
        private Label lblDevice;
        private StatusStrip statusBar;
        private ToolStripStatusLabel lblStatus;
        private Label lblTotalDistance;
        private Label lblTotalDistanceValue;
        private Label lblLastService;
        private Label lblLastServiceValue;
        private Button btnResetService;
        private Button btnSetClock;
        private ProgressBar pbService;
        private System.Windows.Forms.Timer timerUpdateVoltage;
        private Label lblMotorHours;
        private Label lblServiceIntervalValue;
        private System.Windows.Forms.Timer timerCheckForUpdates;
        private System.Windows.Forms.Timer timerDelayAfterStart;
        private Button btnTestDIM;
        private Label lblMotorHoursValue;
        private Panel panel1;
        private Label lblVinValue;
        private Label lblVin;
        private Panel panel2;
        private Label lblVoltage;
        private Label lblBattery;
        private Label labelAuthor;
        private ToolTip toolTip;

        /// <summary>
        /// With a flow-control filter, Pattern is the incoming CAN ID that is received (0x72E) and
        /// FlowControl the ID flow-control frames go to (0x726); the all-ones mask makes both exact
        /// four-byte matches. Connect uses it for the requests sent to 0x726 and then replaces it.
        /// </summary>
        private MessageFilter idFilter = new MessageFilter() //filter for the VIN and ID block requests
        {
            FilterType = Filter.FLOW_CONTROL_FILTER,
            Mask = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF },
            Pattern = new byte[] { 0x00, 0x00, 0x07, 0x2E },
            FlowControl = new byte[] { 0x00, 0x00, 0x07, 0x26 },
            TxFlags = TxFlag.ISO15765_FRAME_PAD
        };

        /// <summary>
        /// Same scheme for the DIM: replies from 0x728 are received, flow control goes to 0x720.
        /// Connect installs it on both channels after the ID block read, and SetClock installs it
        /// again on the rebuilt low-speed channel.
        /// </summary>
        private MessageFilter dimFilter = new MessageFilter() // filter for the DIM requests
        {
            FilterType = Filter.FLOW_CONTROL_FILTER,
            Mask = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF },
            Pattern = new byte[] { 0x00, 0x00, 0x07, 0x28 },
            FlowControl = new byte[] { 0x00, 0x00, 0x07, 0x20 },
            TxFlags = TxFlag.ISO15765_FRAME_PAD
        };

        /// <summary>
        /// The designer texts are replaced here by values from f_ after InitializeComponent, so
        /// changing the designer texts alone does not change what is shown; lblMotorHours is
        /// assigned twice and the second value is the one that stays.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // add the version number to the form header
            this.Text = this.Text + " v" + f_.h0_;

            lblBattery.Text = f_.l_();
            lblTotalDistance.Text = f_.A_();
            lblLastService.Text = f_.E_();
            lblMotorHours.Text = f_.M_();
            btnConnect.Text = f_.h_();
            lblDevice.Text = f_.S_();
            lblStatus.Text = f_.YS_();
            btnSetClock.Text = f_.g_();
            btnResetService.Text = f_.m_();
            btnTestDIM.Text = f_.q_();
            lblMotorHours.Text = f_.vZ_();
        }

        /// <summary>
        /// Puts every reading back to its empty state and removes the bar tooltip; called from
        /// Form_Load and at the end of Disconnect, so it must run on the UI thread.
        /// </summary>
        private void ResetDisplay()
        {
            lblVoltage.Text = f_.p_;
            lblVinValue.Text = f_.lY_;
            lblLastServiceValue.Text = f_.dD_ + f_.i_();
            lblTotalDistanceValue.Text = f_.dD_ + f_.i_();
            lblServiceIntervalValue.Text = f_.dD_ + f_.i_();
            lblMotorHoursValue.Text = f_.dD_ + f_.FC_();
            pbService.Value = 0;
            toolTip.SetToolTip(pbService, null);
        }

        /// <summary>
        /// Values from the DIM are taken as kilometres and only divided when the unit is miles; the
        /// (int) cast truncates, so any fraction of a mile is dropped.
        /// </summary>
        private int ConvertDistance(int distance)
        {
            if(distanceUnit == DistanceUnit.Miles)
                distance = (int)(distance / KilometersPerMile); // Convert kilometers to miles if necessary
            return distance;
        }

        private string FormatDistanceValue(int distance)
        {
            return ConvertDistance(distance).ToString();
        }

        private String FormatDistance(int distance)
        {
            string units = (distanceUnit == DistanceUnit.Miles ? f_.cV_() : f_.i_());
            return FormatDistanceValue(distance) + ' ' + units;
        }

        /// <summary>
        /// Runs on worker threads, called from Connect and ResetService, so every label change goes
        /// through Invoke. It sends two ReadDataByIdentifier requests (0x22) and accepts only the
        /// matching positive reply (0x62 followed by the same identifier), retrying each up to five
        /// times with a 3 s listening window, so a silent DIM costs about 15.5 s per request.
        /// Failures reach the caller only through status.
        /// </summary>
        private void ReadOdometer(ref string status)
        {
            if(dimChannel == null)
                return;

            this.Invoke((MethodInvoker)delegate ()
            {
                lblStatus.Text = f_.lM_();
            });

            // Get total mileage
            // ---------------------------

            int totalDistance = 0; int serviceDistance = 0; int engineHours = 0;
            try
            {
                bool responseReceived = false;
                // A total of zero is treated as no answer, so a DIM that reports zero is asked all
                // five times.
                for(int attempt = 0; attempt < 5; attempt++)
                {
                    dimChannel.ClearRxBuffer();
                    // The first four bytes of each ISO 15765 message are the CAN ID (0x720 here),
                    // then the payload; replies use the same layout, so reply payload starts at
                    // index 4.
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x22, 0xDD, 0x01 });
                    Thread.Sleep(100);
                    var startTime = DateTime.Now;
                    // Polls for up to 3 s; messages that do not match are skipped and reading goes
                    // on.
                    while((DateTime.Now - startTime).TotalMilliseconds < 3000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            // Only the first message of each read is checked.
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 10 && msg.Data[4] == 0x62 && msg.Data[5] == 0xDD && msg.Data[6] == 0x01)
                            {
                                // Bytes 7 to 9 form a 24-bit big-endian value, e.g. 0x01 0x86 0xA0
                                // gives 65536 + 34304 + 160 = 100000.
                                totalDistance = msg.Data[7] << 16;
                                totalDistance += msg.Data[8] << 8;
                                totalDistance += msg.Data[9];
                                break;
                            }
                        }
                    }
                    if(totalDistance != 0)
                        break;
                }

                responseReceived = false;
                for(int attempt = 0; attempt < 5; attempt++)
                {
                    dimChannel.ClearRxBuffer();
                    // Read the same way as the total, but a matching reply ends the retries even
                    // when every value in it is 0.
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x22, 0x63, 0x0E });
                    Thread.Sleep(100);
                    var startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 3000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 9 && msg.Data[4] == 0x62 && msg.Data[5] == 0x63 && msg.Data[6] == 0x0E)
                            {
                                responseReceived = true;
                                // Service distance is the 16-bit big-endian value in bytes 7 and
                                // 8; engine hours come from bytes 11 and 12 only when the reply is
                                // at least 13 bytes long, otherwise they stay 0.
                                serviceDistance = msg.Data[7] << 8;
                                serviceDistance += msg.Data[8];
                                if(msg.Data.Length >= 13)
                                {
                                    engineHours = msg.Data[11] << 8;
                                    engineHours += msg.Data[12];
                                }
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }
            }
            catch(Exception ex)
            {
                // An exception ends both loops; whatever was read before it is still displayed
                // below.
                status = f_.u_(ex.Message);
            }

            this.Invoke((MethodInvoker)delegate ()
            {
                lblMotorHoursValue.Text = String.Format("{0} {1}", engineHours.ToString(), f_.FC_());
                // The total label keeps its previous text when no total arrived, while the service
                // and engine-hour labels are overwritten even with 0.
                if(totalDistance != 0)
                    lblTotalDistanceValue.Text = FormatDistance(totalDistance);
                lblLastServiceValue.Text = FormatDistance(serviceDistance);
                int val = ConvertDistance(serviceDistance);
                // Clamped to Maximum, which Connect set to serviceInterval, because ProgressBar
                // throws on a Value above its Maximum.
                pbService.Value = (val > pbService.Maximum ? pbService.Maximum : val);
                // Integer percentage from the unclamped value, e.g. 7500 of 15000 gives 50 %, and
                // an overdue 18000 gives 120 %; a Maximum of 0 shows 0 %.
                toolTip.SetToolTip(pbService, String.Format("{0}, {1} %", lblLastServiceValue.Text, (pbService.Maximum > 0 ? val * 100 / pbService.Maximum : 0).ToString()));
            });
        }

        /// <summary>
        /// Runs on a worker thread started by btnConnect_Click. Order matters: the high-speed
        /// channel opens with idFilter to read the VIN and ID block, then its filter is swapped to
        /// dimFilter, the low-speed channel opens, and both are probed to find the DIM; the ID
        /// block then sets the service interval, and last the odometer is read. An exception skips
        /// the remaining steps, but the closing UI update always runs.
        /// </summary>
        private void Connect(int deviceIndex)
        {
            string status = f_.MN_();
            String vin = f_.lY_;

            // Cleared first so the probe below can use null to mean not found yet.
            dimChannel = null;

            try
            {
                APIInfo apiInfo = APIFactory.GetAPIinfo().ElementAt(deviceIndex);
                // The API name decides how the second channel is opened for the rest of the
                // session, here and in SetClock.
                usePinSwitch = apiInfo.Name.Contains(f_.s_);
                API api = APIFactory.GetAPI(apiInfo.Filename);

                device = api.GetDevice();
                highSpeedChannel = device.GetChannel(Protocol.ISO15765, Baud.CAN, ConnectFlag.NONE);
                highSpeedFilterId = highSpeedChannel.StartMsgFilter(idFilter);
                // Loopback off keeps the adapter's own transmissions out of the receive buffer, so
                // GetMessage returns only replies.
                highSpeedChannel.SetConfig(Parameter.LOOP_BACK, 0);
                highSpeedChannel.DefaultTxFlag = TxFlag.ISO15765_FRAME_PAD;

                this.Invoke((MethodInvoker)delegate ()
                {
                    lblStatus.Text = f_.e_();
                    btnConnect.Enabled = false;
                    cbDeviceList.Enabled = false;
                    timerUpdateVoltage.Enabled = true;
                });
                // Set before any request, so a failure from here on leaves the session open for
                // the user to disconnect, while a failure above it is cleaned up in the catch.
                isConnected = true;

                // Get VIN
                // ---------------------------

                highSpeedChannel.ClearRxBuffer();
                // Session control (0x10 0x01) to 0x726 before the VIN read; its reply is discarded
                // by the next ClearRxBuffer.
                highSpeedChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x26, 0x10, 0x01 });
                Thread.Sleep(100);
                highSpeedChannel.ClearRxBuffer();
                // ReadDataByIdentifier 0xF190; a positive reply starts with 0x62 0xF1 0x90 before
                // the VIN characters.
                highSpeedChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x26, 0x22, 0xF1, 0x90 });

                // Payload bytes of every received message are appended as characters, each message
                // stopping at its first zero byte, until 20 characters are collected or 2 s pass.
                string vinResponse = "";
                DateTime startTime = DateTime.Now;
                while((DateTime.Now - startTime).TotalMilliseconds < 2000)
                {
                    var result = highSpeedChannel.GetMessage();
                    if(result.Result == ErrorCode.NONE)
                    {
                        var message = result.Messages.First();
                        for(int i = 4; i < message.Data.Length; i++)
                        {
                            if(message.Data[i] == 0x00)
                                break;
                            vinResponse += (Char)message.Data[i];
                        }
                        if(vinResponse.Length == 20)
                            break;
                    }
                }
                // 20 characters are the three reply header bytes plus 17 VIN characters; 'b' is
                // the character for 0x62, so Substring(3) leaves the 17 VIN characters. Any other
                // reply shows f_.T_() instead.
                if(vinResponse.Length == 20 && vinResponse[0] == 'b')
                {
                    vin = vinResponse.Substring(3);
                }
                else
                {
                    vin = f_.T_();
                }

                this.Invoke((MethodInvoker)delegate ()
                {
                    lblVinValue.Text = vin;
                });

                // Get ID block
                // ---------------------------

                highSpeedChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x26, 0x22, 0xF1, 0x06 });
                // ReadDataByIdentifier 0xF106: payload bytes from all messages are collected for
                // up to 3 s, stopping early at 257, the three header bytes plus a 254-byte block.
                startTime = DateTime.Now;
                var data = new List<byte>();
                while((DateTime.Now - startTime).TotalMilliseconds < 3000)
                {
                    var result = highSpeedChannel.GetMessage();
                    if(result.Result == ErrorCode.NONE)
                    {
                        var message = result.Messages.First();
                        for(int i = 4; i < message.Data.Length; i++)
                        {
                            data.Add(message.Data[i]);
                        }
                    }
                    if(data.Count == 257)
                        break;
                }
                // The header is stripped only when the first byte is 0x62; any length other than
                // 254 afterwards empties the list, which skips the service-interval lookup, e.g. a
                // reply cut to 200 bytes by the timeout is dropped.
                if(data.Count > 3 && data.First() == 0x62)
                    data = data.GetRange(3, data.Count - 3);
                if(data.Count != 254)
                    data.Clear();

                // The old filter must be stopped before adding dimFilter, otherwise replies from
                // 0x72E would still pass; from here on the high-speed channel receives DIM
                // replies.
                highSpeedChannel.StopAllMsgFilters();
                highSpeedFilterId = highSpeedChannel.StartMsgFilter(dimFilter);

                // Second channel at 125 kbit/s: with pin switching it uses ISO15765_PS and selects
                // pins through J1962_PINS, otherwise plain ISO15765 with LowSpeedConnectFlags.
                lowSpeedChannel = device.GetChannel(usePinSwitch ? Protocol.ISO15765_PS : Protocol.ISO15765, Baud.CAN_125000, usePinSwitch ? ConnectFlag.NONE : LowSpeedConnectFlags);
                if(usePinSwitch) lowSpeedChannel.SetConfig(Parameter.J1962_PINS, 0x030B);
                lowSpeedChannel.SetConfig(Parameter.LOOP_BACK, 0);
                lowSpeedChannel.DefaultTxFlag = TxFlag.ISO15765_FRAME_PAD;

                lowSpeedFilterId = lowSpeedChannel.StartMsgFilter(dimFilter);

                // Find the channel the DIM answers on
                // ---------------------------

                int tmpLowSpeedRxTimeout = lowSpeedChannel.DefaultRxTimeout;
                // A 10 ms receive timeout lets the probe loops send and poll many times within
                // each 1 s window; the saved timeouts are put back afterwards.
                lowSpeedChannel.DefaultRxTimeout = 10;
                int tmpRxTimeout = highSpeedChannel.DefaultRxTimeout;
                highSpeedChannel.DefaultRxTimeout = 10;

                // Up to five rounds, each trying the high-speed channel for 1 s and then the
                // low-speed one for 1 s, so a missing DIM takes about 10 s. Any reply with payload
                // past the 4-byte CAN ID counts, whatever its content, and the first channel to
                // answer becomes dimChannel.
                for(int attempt = 0; attempt < 5; attempt++)
                {
                    highSpeedChannel.ClearRxBuffer();
                    
                    startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 1000)
                    {
                        // The request is resent on every poll, not once per window.
                        highSpeedChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x22, 0xD1, 0x00 });
                        var rc = highSpeedChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            if(rc.Messages.Count() > 0)
                            {
                                var msg = rc.Messages.First();
                                if(msg.Data.Length > 4)
                                {
                                    dimChannel = highSpeedChannel;
                                    break;
                                }
                            }
                        }
                    }
                    if(dimChannel != null)
                        break;

                    lowSpeedChannel.ClearRxBuffer();
                    startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 1000)
                    {
                        lowSpeedChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x22, 0xD1, 0x00 });
                        var rc = lowSpeedChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            if(rc.Messages.Count() > 0)
                            {
                                var msg = rc.Messages.First();
                                if(msg.Data.Length > 4)
                                {
                                    dimChannel = lowSpeedChannel;
                                    break;
                                }
                            }
                        }
                    }
                    if(dimChannel != null)
                        break;
                }
                // Without a DIM the distance labels show f_.C_() and the DIM buttons stay disabled
                // below.
                if(dimChannel == null)
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        lblLastServiceValue.Text = lblTotalDistanceValue.Text = f_.C_();
                    });
                }

                // Restored so later operations on either channel wait with their normal receive
                // timeouts.
                highSpeedChannel.DefaultRxTimeout = tmpRxTimeout;
                lowSpeedChannel.DefaultRxTimeout = tmpLowSpeedRxTimeout;

                // Both buffers are cleared so probe requests and replies still queued are not
                // picked up by the next reader.
                highSpeedChannel.ClearTxBuffer(); highSpeedChannel.ClearRxBuffer();
                lowSpeedChannel.ClearTxBuffer(); lowSpeedChannel.ClearRxBuffer();

                // Get service interval
                // ---------------------------

                if(data.Count != 0)
                {
                    // Offset 0x35 of the 254-byte block holds a code that is looked up in ByCode. An
                    // unknown code keeps the previous interval and unit.
                    int intervalCode = data[0x35];
                    if(ServiceIntervals.ByCode.ContainsKey(intervalCode))
                    {
                        ServiceIntervals.ServiceInterval interval = ServiceIntervals.ByCode[intervalCode];
                        serviceInterval = interval.Distance;
                        distanceUnit = interval.Unit;
                    }
                    // A non-zero code at offset 0xE5 found in ByOverrideCode overrides the one from 0x35.
                    intervalCode = data[0xE5];
                    if(intervalCode > 0 && ServiceIntervals.ByOverrideCode.ContainsKey(intervalCode))
                    {
                        ServiceIntervals.ServiceInterval interval = ServiceIntervals.ByOverrideCode[intervalCode];
                        serviceInterval = interval.Distance;
                        distanceUnit = interval.Unit;
                    }
                }
                this.Invoke((MethodInvoker)delegate ()
                {
                    // The interval is shown as stored, with the label for distanceUnit, and
                    // becomes the bar maximum; ReadOdometer passes the service distance through
                    // ConvertDistance before comparing it with this maximum.
                    lblServiceIntervalValue.Text = serviceInterval.ToString() + ' ' + (distanceUnit == DistanceUnit.Miles ? f_.cV_() : f_.i_());
                    pbService.Maximum = serviceInterval;
                });
            }
            catch(Exception ex)
            {
                status = f_.u_(ex.Message);
                // A failure before the connected flag is set offers no disconnect, so what was
                // opened is closed here.
                if(!isConnected && device != null)
                    Disconnect();
            }

            // Runs whether or not an exception occurred: the connect button is enabled again and
            // relabelled when connected, and the DIM buttons are enabled only when a DIM channel
            // was found.
            this.Invoke((MethodInvoker)delegate ()
            {
                btnConnect.Enabled = true;
                lblStatus.Text = status;
                if(isConnected)
                {
                    btnConnect.Text = f_.lH_();
                    if(dimChannel != null)
                    {
                        btnResetService.Enabled = true;
                        btnSetClock.Enabled = true;
                        btnTestDIM.Enabled = true;
                    }
                }
                cbDeviceList.Enabled = !isConnected;
            });
            // Without a DIM no odometer read happens and the status set above stays.
            if(dimChannel == null)
                return;

            // ReadOdometer may replace status with an error text, which the last Invoke shows.
            Thread.Sleep(500);
            ReadOdometer(ref status);
            this.Invoke((MethodInvoker)delegate ()
            {
                lblStatus.Text = status;

            });
        }

        /// <summary>
        /// Called from the connect button on a worker thread, and from the voltage timer and
        /// FormClosing on the UI thread, where the closing Invoke runs at once. Channels are
        /// disposed before the device and the API is released last; dimChannel only refers to one
        /// of them and is simply cleared. isConnected is cleared inside the Invoke, so it changes
        /// even when disposal threw.
        /// </summary>
        private void Disconnect()
        {
            String status = f_.YS_();

            // Stopped first so no further voltage ticks run against channels being disposed.
            timerUpdateVoltage.Enabled = false;

            try
            {
                if(highSpeedChannel != null)
                {
                    highSpeedChannel.Dispose();
                    highSpeedChannel = null;
                }
                if(lowSpeedChannel != null)
                {
                    lowSpeedChannel.Dispose();
                    lowSpeedChannel = null;
                }
                device.Dispose();
                device = null;
                dimChannel = null;
                APIFactory.StaticDispose();
            }
            catch(Exception ex)
            {
                status = f_.u_(ex.Message);
            }

            this.Invoke((MethodInvoker)delegate ()
            {
                lblStatus.Text = status;
                ResetDisplay();
                cbDeviceList.Enabled = true;
                btnConnect.Text = f_.h_();
                btnConnect.Enabled = true;
                isConnected = false;
                btnResetService.Enabled = false;
                btnSetClock.Enabled = false;
                btnTestDIM.Enabled = false;
            });
        }

        /// <summary>
        /// Both paths run on a pool thread through the delegate's BeginInvoke so the window stays
        /// responsive; the selected index is read here on the UI thread and passed in.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {

            if(!isConnected)
            {
                new Action<int>(Connect).BeginInvoke(cbDeviceList.SelectedIndex, null, null);
            }
            else
            {
                new Action(Disconnect).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Connect stays disabled until a device is chosen; with exactly one installed API it is
        /// selected here, which raises SelectedIndexChanged and enables the button.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            btnConnect.Enabled = false;
            btnResetService.Enabled = false;
            btnSetClock.Enabled = false;
            btnTestDIM.Enabled = false;

            // List connected devices
            var apiInfos = APIFactory.GetAPIinfo();
            foreach(APIInfo info in apiInfos)
            {
                cbDeviceList.Items.Add(info.Name);
            }
            if(cbDeviceList.Items.Count == 1)
            {
                cbDeviceList.SelectedIndex = 0;
            }
            ResetDisplay();
        }

        private void cbDeviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnConnect.Enabled = true;
        }
        /// <summary>
        /// Enabled states and status text captured by LockControls and put back by RestoreControls.
        /// </summary>
        private struct ControlState
        {
            public bool DeviceListEnabled;
            public bool ConnectEnabled;
            public bool ResetServiceEnabled;
            public bool SetClockEnabled;
            public bool TestDimEnabled;
            public String StatusText;
        }
        /// <summary>
        /// Only one snapshot exists, so a second LockControls before RestoreControls would
        /// overwrite it with the locked state.
        /// </summary>
        private ControlState savedState;
        /// <summary>
        /// Must run on the UI thread; worker operations call it through Invoke before they start
        /// and call RestoreControls when they end. A null statusText leaves the status unchanged.
        /// </summary>
        private void LockControls(string statusText = null)
        {
            savedState.DeviceListEnabled = cbDeviceList.Enabled;
            savedState.ConnectEnabled = btnConnect.Enabled;
            savedState.ResetServiceEnabled = btnResetService.Enabled;
            savedState.SetClockEnabled = btnSetClock.Enabled;
            savedState.TestDimEnabled = btnTestDIM.Enabled;
            savedState.StatusText = lblStatus.Text;

            cbDeviceList.Enabled = false;
            btnConnect.Enabled = false;
            btnResetService.Enabled = false;
            btnSetClock.Enabled = false;
            btnTestDIM.Enabled = false;
            if(statusText != null) lblStatus.Text = statusText;
        }

        /// <summary>
        /// A null statusText brings back the text saved by LockControls; operations pass their
        /// error text, or null on success.
        /// </summary>
        private void RestoreControls(string statusText = null)
        {
            cbDeviceList.Enabled = savedState.DeviceListEnabled;
            btnConnect.Enabled = savedState.ConnectEnabled;
            btnResetService.Enabled = savedState.ResetServiceEnabled;
            btnSetClock.Enabled = savedState.SetClockEnabled;
            btnTestDIM.Enabled = savedState.TestDimEnabled;
            lblStatus.Text = (statusText == null ? savedState.StatusText : statusText);
        }

        // Set clock
        // ---------------------------

        private void SetClock()
        {
            // Works on the low-speed bus whichever channel the DIM answered on: the ISO 15765
            // channel is closed, raw CAN is opened to send the time frames, and then the ISO 15765
            // channel is rebuilt with dimFilter.
            if(dimChannel == null)
                return;

            // Recorded before the old channel is disposed, because dimChannel must point to the
            // new low-speed channel afterwards if it pointed to the old one.
            bool needSwitch = lowSpeedChannel == dimChannel;
            this.Invoke((MethodInvoker)delegate ()
            {
                LockControls(f_.D_());
            });

            String status = null;
            try
            {
                lowSpeedChannel.Dispose();
                // Raw CAN instead of ISO 15765; with pin switching ConnectFlag.CAN_ID_BOTH is
                // used, otherwise ClockConnectFlags.
                lowSpeedChannel = device.GetChannel(usePinSwitch ? Protocol.CAN_PS : Protocol.CAN, Baud.CAN_125000, usePinSwitch ? ConnectFlag.CAN_ID_BOTH : ClockConnectFlags);
                if(usePinSwitch) lowSpeedChannel.SetConfig(Parameter.J1962_PINS, 0x030B);
                lowSpeedChannel.SetConfig(Parameter.LOOP_BACK, 0);

                int hh = DateTime.Now.Hour;
                int mi = DateTime.Now.Minute;
                int dd = DateTime.Now.Day;
                int mm = DateTime.Now.Month;
                // Two-digit year in one byte, e.g. 2024 gives 24.
                int yy = DateTime.Now.Year - 2000;

                // Each raw frame is a 4-byte CAN ID and 8 data bytes: msg0 goes to 0x201 carrying
                // minute and hour, msg1 to msg3 go to 0x325 carrying minute, hour, day, month and
                // year and differ only in byte 5 (1, 2, 3).
                byte[] msg0 = new byte[] { 0, 0, 0x02, 0x01, 0x00, 0x01, 0x34, (byte)mi, (byte)hh, 0, 0, 0 };
                byte[] msg1 = new byte[] { 0, 0, 0x03, 0x25, 0x00, 0x01, 0x00, (byte)mi, (byte)hh, (byte)dd, (byte)mm, (byte)yy };
                byte[] msg2 = new byte[] { 0, 0, 0x03, 0x25, 0x00, 0x02, 0x00, (byte)mi, (byte)hh, (byte)dd, (byte)mm, (byte)yy };
                byte[] msg3 = new byte[] { 0, 0, 0x03, 0x25, 0x00, 0x03, 0x00, (byte)mi, (byte)hh, (byte)dd, (byte)mm, (byte)yy };
                // Each frame is sent three times in a row, 100 ms apart, from msg0 to msg3, about
                // 1.2 s in total.
                byte[][] messages = new byte[][] { msg0, msg0, msg0, msg1, msg1, msg1, msg2, msg2, msg2, msg3, msg3, msg3 };
                foreach(var payload in messages)
                {
                    var msg = new Message(payload, TxFlag.NONE);
                    lowSpeedChannel.SendMessage(msg);
                    Thread.Sleep(100);
                }

                // switch back channel
                lowSpeedChannel.Dispose();
                // Same setup as in Connect, so the channel again receives only DIM replies.
                lowSpeedChannel = device.GetChannel(usePinSwitch ? Protocol.ISO15765_PS : Protocol.ISO15765, Baud.CAN_125000, usePinSwitch ? ConnectFlag.NONE : LowSpeedConnectFlags);
                if(usePinSwitch) lowSpeedChannel.SetConfig(Parameter.J1962_PINS, 0x030B);
                lowSpeedFilterId = lowSpeedChannel.StartMsgFilter(dimFilter);
                lowSpeedChannel.SetConfig(Parameter.LOOP_BACK, 0);
                lowSpeedChannel.DefaultTxFlag = TxFlag.ISO15765_FRAME_PAD;
                // When the DIM was on the high-speed channel, dimChannel keeps referring to it
                // untouched.
                if(needSwitch)
                    dimChannel = lowSpeedChannel;
            }
            catch(Exception ex)
            {
                status = f_.u_(ex.Message);
            }
            // On success RestoreControls(null) brings back the status shown before the clock was
            // set.
            this.Invoke((MethodInvoker)delegate ()
            {
                RestoreControls(status);
            });
        }

        private void btnSetClock_Click(object sender, EventArgs e)
        {
            new Action(SetClock).BeginInvoke(null, null);
        }

        // Service reminder reset
        // ---------------------------

        private void ResetService()
        {
            // Sequence on dimChannel: start tester present, enter the extended session (0x10 0x03,
            // expecting 0x50 0x03), start routine 0xF001 (0x31 0x01), request its results (0x31
            // 0x03), re-read the odometer, and return to the default session (0x10 0x01). Only a
            // missing session reply aborts early; the reset counts as done if either routine step
            // gets its positive 0x71 reply, otherwise an exception follows the default-session
            // request.
            if(dimChannel == null)
                return;

            this.Invoke((MethodInvoker)delegate ()
            {
                LockControls(f_.W__());
            });

            String status = null;
            try
            {
                if(testerPresentMsgId >= 0)
                    dimChannel.StopPeriodicMsg(testerPresentMsgId);
                // Tester present (0x3E 0x80) every 2000 ms to 0x7DF; 0x80 asks for no positive
                // reply, so these messages do not show up among the replies being polled.
                testerPresentMsgId = dimChannel.StartPeriodicMessage(new PeriodicMessage(2000, new byte[] { 0, 0, 0x07, 0xDF, 0x3E, 0x80 }, TxFlag.ISO15765_FRAME_PAD));
                bool responseReceived = false;

                // enable extended diagnostic session
                for(int attempt = 0; attempt < 10; attempt++)
                {
                    // Up to ten attempts with a 2 s window each, about 21 s at worst.
                    dimChannel.ClearRxBuffer();
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x10, 0x03 });
                    Thread.Sleep(100);
                    DateTime startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 2000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 6 && msg.Data[4] == 0x50 && msg.Data[5] == 0x03)
                            {
                                responseReceived = true;
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }
                if(!responseReceived)
                    throw new Exception(f_.d_());

                responseReceived = false;
                bool resetSent = false;

                // send reset command
                for(int attempt = 0; attempt < 10; attempt++)
                {
                    // A negative reply (0x7F) also ends the retries but leaves resetSent false;
                    // the results request below is sent either way.
                    dimChannel.ClearRxBuffer();
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x31, 0x01, 0xF0, 0x01 });
                    Thread.Sleep(100);
                    var startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 2000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 8 && msg.Data[4] == 0x71 && msg.Data[5] == 0x01 && msg.Data[6] == 0xF0 && msg.Data[7] == 0x01)
                            {
                                resetSent = true;
                                responseReceived = true;
                                break;
                            }
                            else if(msg.Data.Length >= 5 && msg.Data[4] == 0x7F)
                            {
                                responseReceived = true;
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }

                // check result
                responseReceived = false;
                // Requesting the routine results can still set resetSent when the start reply was
                // missed or negative.
                for(int attempt = 0; attempt < 10; attempt++)
                {
                    dimChannel.ClearRxBuffer();
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x31, 0x03, 0xF0, 0x01 });
                    Thread.Sleep(100);
                    var startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 2000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 8 && msg.Data[4] == 0x71 && msg.Data[5] == 0x03 && msg.Data[6] == 0xF0 && msg.Data[7] == 0x01)
                            {
                                resetSent = true;
                                responseReceived = true;
                                break;
                            }
                            else if(msg.Data.Length >= 5 && msg.Data[4] == 0x7F)
                            {
                                responseReceived = true;
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }

                // update odometer
                ReadOdometer(ref status);

                // revert to default session
                dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x10, 0x01 });
                // The default-session request is not awaited; a reset without a positive reply is
                // reported only after it has been sent.
                Thread.Sleep(100);
                if(!resetSent)
                    throw new Exception(f_.P_());
            }
            catch(Exception ex)
            {
                status = f_.u_(ex.Message);
            }
            try
            {
                // Outside the main try so tester present ends even when a step threw; if
                // StopPeriodicMsg throws, testerPresentMsgId keeps its value.
                dimChannel.StopPeriodicMsg(testerPresentMsgId);
                testerPresentMsgId = -1;
            }
            catch(Exception)
            {
                // ignore exception when does not exist
            }
            this.Invoke((MethodInvoker)delegate ()
            {
                RestoreControls(status);
            });
        }

        /// <summary>
        /// Confirmation is asked on the UI thread before the reset starts on a worker thread; any
        /// answer but Yes cancels.
        /// </summary>
        private void btnResetService_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show(f_.r_(), f_.R_(),
                             MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            new Action(ResetService).BeginInvoke(null, null);
        }

        /// <summary>
        /// Disconnect runs synchronously here on the UI thread, so the device is released before
        /// the form closes.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(isConnected) Disconnect();
        }

        /// <summary>
        /// Runs on the UI thread every 2 s while connected. MeasureBatteryVoltage gives millivolts,
        /// shown with two decimals, e.g. 12650 becomes 12.65 V. A successful reading refreshes
        /// lastVoltageTime; with pin switching a zero reading sets hadError. That, or more than 10
        /// s since the last success, disconnects.
        /// </summary>
        private void timerUpdateVoltage_Tick(object sender, EventArgs e)
        {
            bool hadError = false;
            try
            {
                if(usePinSwitch)
                {
                    hadError = (highSpeedChannel.MeasureBatteryVoltage() == 0);
                }
                lblVoltage.Text = String.Format("{0} V", (highSpeedChannel.MeasureBatteryVoltage() / 1000d).ToString("0.00"));
                lastVoltageTime = DateTime.Now;
            }
            catch(Exception)
            {
            }

            // On the first tick lastVoltageTime still holds a time from before this connection, at
            // first midnight of the current day, so a failed first reading disconnects at once.
            if((DateTime.Now - lastVoltageTime).TotalMilliseconds > 10000 || hadError)
            {
                Disconnect();
                // Written after Disconnect, replacing the status text Disconnect set.
                lblStatus.Text = f_.u_(f_.mK_());
            }
        }
        /// <summary>
        /// Called once from timerDelayAfterStart and every 10 minutes from timerCheckForUpdates, on
        /// the UI thread, so the web request blocks the window while it runs. The whole response
        /// text is compared, so trailing whitespace or a newline makes the strings differ. Errors
        /// are ignored and the periodic timer keeps running.
        /// </summary>
        private void CheckForUpdates(object sender, EventArgs e)
        {
            try
            {
                using(var response = WebRequest.Create(f_.TO_).GetResponse())
                {
                    using(var stream = response.GetResponseStream())
                    {
                        using(var txt = new StreamReader(stream))
                        {
                            string onlineVersion = txt.ReadToEnd();
                            string localVersion = f_.h0_;

                            // if there's any difference we assume that the online is more recent
                            // even if the local version is the most recent :)
                            if(onlineVersion != localVersion)
                            {
                                // The periodic check is turned off before the prompt, so the
                                // question comes at most once per run whether the user accepts or
                                // declines.
                                timerCheckForUpdates.Enabled = false;
                                if(MessageBox.Show(f_.x_(), f_.eW_(), MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                                {
                                    Process.Start(f_.j_);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                //ignore silent fail
            }
        }

        /// <summary>
        /// Disables itself first so this 2 s start-up delay fires once, then runs the first update
        /// check.
        /// </summary>
        private void timerDelayAfterStart_Tick(object sender, EventArgs e)
        {
            timerDelayAfterStart.Enabled = false;
            CheckForUpdates(sender, e);
        }

        private void btnTestDIM_Click(object sender, EventArgs e)
        {
            new Action(TestDim).BeginInvoke(null, null);
        }

        /// <summary>
        /// Follows the ResetService pattern: tester present, extended session, then routine start
        /// 0x31 0x01 0x02 0x02, accepted on any reply beginning 0x71 0x01. Each step gets up to ten
        /// 5 s windows, so a silent DIM keeps the controls locked for about 51 s per step, and a
        /// missing reply to either step is reported as an error.
        /// </summary>
        private void TestDim()
        {
            if(dimChannel == null)
                return;

            this.Invoke((MethodInvoker)delegate ()
            {
                LockControls(f_.B_());
            });

            String status = null;
            try
            {
                // Start tester present messages with address func
                if(testerPresentMsgId >= 0)
                    dimChannel.StopPeriodicMsg(testerPresentMsgId);
                testerPresentMsgId = dimChannel.StartPeriodicMessage(new PeriodicMessage(2000, new byte[] { 0, 0, 0x07, 0xDF, 0x3E, 0x80 }, TxFlag.ISO15765_FRAME_PAD));
                bool responseReceived = false;

                // start diagnostic session
                for(int attempt = 0; attempt < 10; attempt++)
                {
                    dimChannel.ClearRxBuffer();
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x10, 0x03 });
                    Thread.Sleep(100);
                    DateTime startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 5000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 6 && msg.Data[4] == 0x50 && msg.Data[5] == 0x03)
                            {
                                responseReceived = true;
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }
                if(!responseReceived)
                    throw new Exception(f_.d_());

                responseReceived = false;
                for(int attempt = 0; attempt < 10; attempt++)
                {
                    // start DIM test
                    dimChannel.ClearRxBuffer();
                    dimChannel.SendMessage(new byte[] { 0, 0, 0x07, 0x20, 0x31, 0x01, 0x02, 0x02 });
                    Thread.Sleep(100);
                    var startTime = DateTime.Now;
                    while((DateTime.Now - startTime).TotalMilliseconds < 5000)
                    {
                        var rc = dimChannel.GetMessage();
                        if(rc.Result == ErrorCode.NONE)
                        {
                            var msg = rc.Messages.First();
                            if(msg.Data.Length >= 6 && msg.Data[4] == 0x71 && msg.Data[5] == 0x01)
                            {
                                responseReceived = true;
                                break;
                            }
                        }
                    }
                    if(responseReceived)
                        break;
                }
                if(!responseReceived)
                    throw new Exception(f_.d_());
            }
            catch(Exception ex)
            {
                status = f_.u_(ex.Message);
            }
            try
            {
                dimChannel.StopPeriodicMsg(testerPresentMsgId);
                testerPresentMsgId = -1;
            }
            catch(Exception)
            {
                // ignore exception when does not exist
            }
            this.Invoke((MethodInvoker)delegate ()
            {
                RestoreControls(status);
            });
        }

        /// <summary>
        /// Opens the same target as a Yes to the update prompt, through Process.Start.
        /// </summary>
        private void labelAuthor_DoubleClick(object sender, EventArgs e)
        {
            Process.Start(f_.j_);
        }

        /// <summary>
        /// Disposes the designer container, which owns the three timers and the tooltip; the device
        /// and channels are released by Disconnect, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Of the timers, only timerCheckForUpdates (600000 ms, 10 minutes) and
        /// timerDelayAfterStart (2000 ms) start enabled; timerUpdateVoltage (2000 ms) is enabled by
        /// Connect. The constructor replaces most of the texts set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.btnConnect = new System.Windows.Forms.Button();
            this.cbDeviceList = new System.Windows.Forms.ComboBox();
            this.lblDevice = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblTotalDistance = new System.Windows.Forms.Label();
            this.lblTotalDistanceValue = new System.Windows.Forms.Label();
            this.lblLastService = new System.Windows.Forms.Label();
            this.lblLastServiceValue = new System.Windows.Forms.Label();
            this.btnResetService = new System.Windows.Forms.Button();
            this.btnSetClock = new System.Windows.Forms.Button();
            this.pbService = new System.Windows.Forms.ProgressBar();
            this.timerUpdateVoltage = new System.Windows.Forms.Timer(this.components);
            this.lblMotorHours = new System.Windows.Forms.Label();
            this.lblServiceIntervalValue = new System.Windows.Forms.Label();
            this.timerCheckForUpdates = new System.Windows.Forms.Timer(this.components);
            this.timerDelayAfterStart = new System.Windows.Forms.Timer(this.components);
            this.btnTestDIM = new System.Windows.Forms.Button();
            this.lblMotorHoursValue = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblVinValue = new System.Windows.Forms.Label();
            this.lblVin = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblVoltage = new System.Windows.Forms.Label();
            this.lblBattery = new System.Windows.Forms.Label();
            this.labelAuthor = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.statusBar.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(236, 6);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(98, 23);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // cbDeviceList
            // 
            this.cbDeviceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDeviceList.FormattingEnabled = true;
            this.cbDeviceList.Location = new System.Drawing.Point(62, 6);
            this.cbDeviceList.Name = "cbDeviceList";
            this.cbDeviceList.Size = new System.Drawing.Size(156, 21);
            this.cbDeviceList.TabIndex = 1;
            this.cbDeviceList.SelectedIndexChanged += new System.EventHandler(this.cbDeviceList_SelectedIndexChanged);
            // 
            // lblDevice
            // 
            this.lblDevice.AutoSize = true;
            this.lblDevice.Location = new System.Drawing.Point(12, 9);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(41, 13);
            this.lblDevice.TabIndex = 2;
            this.lblDevice.Text = "Device";
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusBar.Location = new System.Drawing.Point(0, 189);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(347, 22);
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 3;
            this.statusBar.Text = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(79, 17);
            this.lblStatus.Text = "Disconnected";
            // 
            // lblTotalDistance
            // 
            this.lblTotalDistance.AutoSize = true;
            this.lblTotalDistance.Location = new System.Drawing.Point(12, 87);
            this.lblTotalDistance.Name = "lblTotalDistance";
            this.lblTotalDistance.Size = new System.Drawing.Size(44, 13);
            this.lblTotalDistance.TabIndex = 6;
            this.lblTotalDistance.Text = "Mileage";
            // 
            // lblTotalDistanceValue
            // 
            this.lblTotalDistanceValue.AutoSize = true;
            this.lblTotalDistanceValue.Location = new System.Drawing.Point(153, 87);
            this.lblTotalDistanceValue.Name = "lblTotalDistanceValue";
            this.lblTotalDistanceValue.Size = new System.Drawing.Size(30, 13);
            this.lblTotalDistanceValue.TabIndex = 7;
            this.lblTotalDistanceValue.Text = "0 km";
            // 
            // lblLastService
            // 
            this.lblLastService.AutoSize = true;
            this.lblLastService.Location = new System.Drawing.Point(12, 112);
            this.lblLastService.Name = "lblLastService";
            this.lblLastService.Size = new System.Drawing.Size(133, 13);
            this.lblLastService.TabIndex = 8;
            this.lblLastService.Text = "Distance since last service";
            // 
            // lblLastServiceValue
            // 
            this.lblLastServiceValue.AutoSize = true;
            this.lblLastServiceValue.Location = new System.Drawing.Point(153, 112);
            this.lblLastServiceValue.Name = "lblLastServiceValue";
            this.lblLastServiceValue.Size = new System.Drawing.Size(30, 13);
            this.lblLastServiceValue.TabIndex = 9;
            this.lblLastServiceValue.Text = "0 km";
            // 
            // btnResetService
            // 
            this.btnResetService.Location = new System.Drawing.Point(235, 156);
            this.btnResetService.Name = "btnResetService";
            this.btnResetService.Size = new System.Drawing.Size(99, 23);
            this.btnResetService.TabIndex = 10;
            this.btnResetService.Text = "Reset SRI";
            this.btnResetService.UseVisualStyleBackColor = true;
            this.btnResetService.Click += new System.EventHandler(this.btnResetService_Click);
            // 
            // btnSetClock
            // 
            this.btnSetClock.Location = new System.Drawing.Point(236, 122);
            this.btnSetClock.Name = "btnSetClock";
            this.btnSetClock.Size = new System.Drawing.Size(98, 23);
            this.btnSetClock.TabIndex = 11;
            this.btnSetClock.Text = "Set clock";
            this.btnSetClock.UseVisualStyleBackColor = true;
            this.btnSetClock.Click += new System.EventHandler(this.btnSetClock_Click);
            // 
            // pbService
            // 
            this.pbService.Enabled = false;
            this.pbService.Location = new System.Drawing.Point(12, 161);
            this.pbService.Name = "pbService";
            this.pbService.Size = new System.Drawing.Size(129, 16);
            this.pbService.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbService.TabIndex = 14;
            // 
            // timerUpdateVoltage
            // 
            this.timerUpdateVoltage.Interval = 2000;
            this.timerUpdateVoltage.Tick += new System.EventHandler(this.timerUpdateVoltage_Tick);
            // 
            // lblMotorHours
            // 
            this.lblMotorHours.AutoSize = true;
            this.lblMotorHours.Location = new System.Drawing.Point(12, 137);
            this.lblMotorHours.Name = "lblMotorHours";
            this.lblMotorHours.Size = new System.Drawing.Size(69, 13);
            this.lblMotorHours.TabIndex = 15;
            this.lblMotorHours.Text = "Engine hours";
            // 
            // lblServiceIntervalValue
            // 
            this.lblServiceIntervalValue.AutoSize = true;
            this.lblServiceIntervalValue.Location = new System.Drawing.Point(153, 162);
            this.lblServiceIntervalValue.Name = "lblServiceIntervalValue";
            this.lblServiceIntervalValue.Size = new System.Drawing.Size(30, 13);
            this.lblServiceIntervalValue.TabIndex = 16;
            this.lblServiceIntervalValue.Text = "0 km";
            // 
            // timerCheckForUpdates
            // 
            this.timerCheckForUpdates.Enabled = true;
            this.timerCheckForUpdates.Interval = 600000;
            this.timerCheckForUpdates.Tick += new System.EventHandler(this.CheckForUpdates);
            // 
            // timerDelayAfterStart
            // 
            this.timerDelayAfterStart.Enabled = true;
            this.timerDelayAfterStart.Interval = 2000;
            this.timerDelayAfterStart.Tick += new System.EventHandler(this.timerDelayAfterStart_Tick);
            // 
            // btnTestDIM
            // 
            this.btnTestDIM.Location = new System.Drawing.Point(235, 88);
            this.btnTestDIM.Name = "btnTestDIM";
            this.btnTestDIM.Size = new System.Drawing.Size(98, 23);
            this.btnTestDIM.TabIndex = 18;
            this.btnTestDIM.Text = "DIM Test";
            this.btnTestDIM.UseVisualStyleBackColor = true;
            this.btnTestDIM.Click += new System.EventHandler(this.btnTestDIM_Click);
            // 
            // lblMotorHoursValue
            // 
            this.lblMotorHoursValue.AutoSize = true;
            this.lblMotorHoursValue.Location = new System.Drawing.Point(153, 137);
            this.lblMotorHoursValue.Name = "lblMotorHoursValue";
            this.lblMotorHoursValue.Size = new System.Drawing.Size(22, 13);
            this.lblMotorHoursValue.TabIndex = 19;
            this.lblMotorHoursValue.Text = "0 h";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblVinValue);
            this.panel1.Controls.Add(this.lblVin);
            this.panel1.Location = new System.Drawing.Point(12, 36);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(214, 20);
            this.panel1.TabIndex = 20;
            // 
            // lblVinValue
            // 
            this.lblVinValue.AutoSize = true;
            this.lblVinValue.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblVinValue.Location = new System.Drawing.Point(25, 0);
            this.lblVinValue.Name = "lblVinValue";
            this.lblVinValue.Size = new System.Drawing.Size(10, 13);
            this.lblVinValue.TabIndex = 6;
            this.lblVinValue.Text = "-";
            // 
            // lblVin
            // 
            this.lblVin.AutoSize = true;
            this.lblVin.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblVin.Location = new System.Drawing.Point(0, 0);
            this.lblVin.Name = "lblVin";
            this.lblVin.Size = new System.Drawing.Size(25, 13);
            this.lblVin.TabIndex = 5;
            this.lblVin.Text = "VIN";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblVoltage);
            this.panel2.Controls.Add(this.lblBattery);
            this.panel2.Location = new System.Drawing.Point(12, 60);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(215, 21);
            this.panel2.TabIndex = 21;
            // 
            // lblVoltage
            // 
            this.lblVoltage.AutoSize = true;
            this.lblVoltage.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblVoltage.Location = new System.Drawing.Point(40, 0);
            this.lblVoltage.Name = "lblVoltage";
            this.lblVoltage.Size = new System.Drawing.Size(19, 17);
            this.lblVoltage.TabIndex = 15;
            this.lblVoltage.Text = "- V";
            this.lblVoltage.UseCompatibleTextRendering = true;
            // 
            // lblBattery
            // 
            this.lblBattery.AutoSize = true;
            this.lblBattery.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblBattery.Location = new System.Drawing.Point(0, 0);
            this.lblBattery.Name = "lblBattery";
            this.lblBattery.Size = new System.Drawing.Size(40, 13);
            this.lblBattery.TabIndex = 14;
            this.lblBattery.Text = "Battery";
            // 
            // labelAuthor
            // 
            this.labelAuthor.AutoSize = true;
            this.labelAuthor.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelAuthor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labelAuthor.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelAuthor.Location = new System.Drawing.Point(240, 51);
            this.labelAuthor.Name = "labelAuthor";
            this.labelAuthor.Size = new System.Drawing.Size(88, 13);
            this.labelAuthor.TabIndex = 22;
            this.labelAuthor.Text = "© 2023, jdoe";
            this.labelAuthor.DoubleClick += new System.EventHandler(this.labelAuthor_DoubleClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(347, 211);
            this.Controls.Add(this.labelAuthor);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblMotorHoursValue);
            this.Controls.Add(this.btnTestDIM);
            this.Controls.Add(this.lblServiceIntervalValue);
            this.Controls.Add(this.lblMotorHours);
            this.Controls.Add(this.pbService);
            this.Controls.Add(this.btnSetClock);
            this.Controls.Add(this.btnResetService);
            this.Controls.Add(this.lblLastServiceValue);
            this.Controls.Add(this.lblLastService);
            this.Controls.Add(this.lblTotalDistanceValue);
            this.Controls.Add(this.lblTotalDistance);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.lblDevice);
            this.Controls.Add(this.cbDeviceList);
            this.Controls.Add(this.btnConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DIMTool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            this.Load += new System.EventHandler(this.Form_Load);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
