using CANtoRS232.Common;
using CANtoRS232.Common.COMSerial;
using System;
using System.Collections.Generic;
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
        private List<Port> _portList = new List<Port>();
        private Dictionary<SendHEXDataControl, DispatcherTimer> _timerList = new Dictionary<SendHEXDataControl, DispatcherTimer>();
        private LoggingPage _loggingPage = new LoggingPage();

        public MainWindow()
        {
            InitializeComponent();

            combo_port_name.ItemsSource = SerialPort.GetPortNames();
            combo_baudrate.ItemsSource = Const.ARRAY_RS232_BAUDRATE;
            combo_baudrate.SelectedItem = Const.DEFAULT_BUADRATE;
            frame_logging.Navigate(_loggingPage);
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
                timer.Tick += (s, ev) =>
                {
                    port.Send(args.Message);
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
    }
}
