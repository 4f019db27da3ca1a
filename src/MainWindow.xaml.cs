/*
 * Drives the main window: it opens serial Ports, runs periodic sends for each SendHEXDataControl
 * on its own DispatcherTimer, and writes sent and received CANMessages to a tab-separated log
 * file. Both paths meet in LogMessage, which does nothing unless logging has been started and
 * which filters by the logging page's ID list, hex ID range and per-ID interval. Received messages
 * are moved onto the UI thread first, so all state here is touched only from that thread.
 */
using CANtoRS232.Common;
using CANtoRS232.Common.COMSerial;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;

namespace CANtoRS232
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared with every send control by reference through SetPortList, and a port is added
        /// only after it has opened.
        /// </summary>
        private List<Port> _portList = new List<Port>();
        /// <summary>
        /// Holds at most one running timer per control, because any button press on a control first
        /// stops and removes that control's entry.
        /// </summary>
        private Dictionary<SendHEXDataControl, DispatcherTimer> _timerList = new Dictionary<SendHEXDataControl, DispatcherTimer>();
        private LoggingPage _loggingPage = new LoggingPage();
        private DispatcherTimer _loggingStopTimer = new DispatcherTimer();
        /// <summary>
        /// Time at which each logged ID and Dir was last written, used for the LoggingInterval
        /// throttle.
        /// </summary>
        private Dictionary<LoggingPage.LoggingIDInfo, DateTime> _lastLoggedTime = new Dictionary<LoggingPage.LoggingIDInfo, DateTime>();
        private string _logFilePath = null;

        public MainWindow()
        {
            InitializeComponent();

            combo_port_name.ItemsSource = SerialPort.GetPortNames();
            combo_baudrate.ItemsSource = Const.ARRAY_RS232_BAUDRATE;
            combo_baudrate.SelectedItem = Const.DEFAULT_BAUDRATE;
            frame_logging.Navigate(_loggingPage);
            _loggingStopTimer.Tick += (s, e) => StopLogging();
        }

        private void btn_port_open_Click(object sender, RoutedEventArgs e)
        {
            Port port;
            try
            {
                port = new Port(combo_port_name.Text, (int)combo_baudrate.SelectedItem);
                port.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("포트를 열 수 없습니다\n" + ex.Message, "오류");
                return;
            }

            port.MessageReceived += Port_MessageReceived;
            _portList.Add(port);
            foreach (SendHEXDataControl control in panel_send_message.Children)
                control.SetPortList(_portList);
        }

        private void btn_add_message_Click(object sender, RoutedEventArgs e)
        {
            SendHEXDataControl control = new SendHEXDataControl();
            control.ButtonEvent += SendHEXDataControl_ButtonEvent;
            control.SetPortList(_portList);
            panel_send_message.Children.Add(control);
        }

        private void SendHEXDataControl_ButtonEvent(object sender, EventArgs e)
        {
            SendHEXDataControl control = sender as SendHEXDataControl;
            SendHEXDataControl.ButtonEventArgs args = e as SendHEXDataControl.ButtonEventArgs;

            DispatcherTimer timer;
            // Stopping here first means Send restarts a send that is already running, and Delete
            // never leaves a timer ticking for a removed control.
            if (_timerList.TryGetValue(control, out timer))
            {
                timer.Stop();
                _timerList.Remove(control);
            }

            if (args.Type == SendHEXDataControl.MessageButtonType.Send)
            {
                Port port = _portList.Find(x => x.PortName.Equals(args.Message.PortName));
                int count = 0;
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(args.Interval);
                // The first send happens one Interval after Start, not at once.
                timer.Tick += (s, ev) =>
                {
                    port.Send(args.Message);
                    LogMessage(args.Message);
                    // With Count 3, ticks one to three each send, and the third tick stops the
                    // timer and marks the control finished.
                    if (!args.IsInfinite && ++count >= args.Count)
                    {
                        timer.Stop();
                        _timerList.Remove(control);
                        control.IsSendFinish = true;
                    }
                };
                _timerList.Add(control, timer);
                timer.Start();
            }
            else if (args.Type == SendHEXDataControl.MessageButtonType.Delete)
            {
                panel_send_message.Children.Remove(control);
            }
        }

        private void Port_MessageReceived(object sender, CANMessage message)
        {
            // DataReceived runs on a worker thread, and BeginInvoke queues the logging onto the UI
            // thread without blocking the serial reader.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    LogMessage(message);
                }));
        }

        private void btn_logging_Click(object sender, RoutedEventArgs e)
        {
            if (_logFilePath != null)
                StopLogging();
            else if (string.IsNullOrEmpty(_loggingPage.Path))
                MessageBox.Show("로그 파일 경로가 선택되지 않았습니다", "오류");
            else
            {
                _logFilePath = Path.Combine(_loggingPage.Path, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
                File.WriteAllText(_logFilePath, string.Empty);
                // Cleared so the first message of each ID is logged at once in the new file.
                _lastLoggedTime.Clear();
                if (!_loggingPage.IsStopManual)
                {
                    _loggingStopTimer.Interval = TimeSpan.FromMinutes(_loggingPage.LoggingTime);
                    _loggingStopTimer.Start();
                }
                btn_logging.Content = "Logging STOP";
            }
        }

        private void StopLogging()
        {
            _loggingStopTimer.Stop();
            _logFilePath = null;
            btn_logging.Content = "Logging START";
        }

        private void LogMessage(CANMessage message)
        {
            if (_logFilePath == null)
                return;

            // Reads the four ID bytes in machine byte order, so on little-endian Windows the bytes
            // FF 07 00 00 give 0x7FF.
            uint id = BitConverter.ToUInt32(message.ID, 0);
            uint start, end;
            uint.TryParse(_loggingPage.IDFilterStart, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out start);
            // A bound that fails to parse becomes 0, so an empty end bound lets only ID 0 through.
            uint.TryParse(_loggingPage.IDFIlterEnd, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out end);
            // Only IDs listed on the logging page with the same Dir are logged.
            LoggingPage.LoggingIDInfo info = _loggingPage._loggingIDlist.Find(x => x.IntID == id && x.Dir == message.Dir);
            DateTime now = DateTime.Now;
            DateTime last;
            // With LoggingInterval 100 and messages at 0, 60 and 120 ms, the first is logged, the
            // second is dropped and the third is logged, measured from the last logged message.
            if (info == null || id < start || id > end
                || (_lastLoggedTime.TryGetValue(info, out last) && (now - last).TotalMilliseconds < _loggingPage.LoggingInterval))
                return;

            _lastLoggedTime[info] = now;
            // Each line holds the time to the millisecond, the hex ID, Dir, DLC and data bytes
            // written like "01 AB", separated by tabs.
            File.AppendAllText(_logFilePath, string.Join("\t", now.ToString("HH:mm:ss.fff"), id.ToString("X"), message.Dir,
                message.DLC, BitConverter.ToString(message.Data).Replace("-", " ")) + Environment.NewLine);
        }
    }
}
