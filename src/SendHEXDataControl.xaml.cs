/*
 * A WPF user control that gathers one CAN frame from its inputs: the port, the ID, the DLC, up to
 * eight hex data bytes, a repeat count, an interval and an infinite flag. It checks each input as
 * it is typed and raises ButtonEvent to ask the host to start sending, stop sending or delete the
 * control. The Send/Stop button toggles on the private State property. When State is Stop, a click
 * builds a CANMessage and sets IsSendFinish to false. When State is Send, a click raises a Stop
 * request and sets IsSendFinish to true. The host supplies ports through SetPortList and can set
 * IsSendFinish to true when sending ends.
 */
using CANtoRS232.Common;
using CANtoRS232.Common.COMSerial;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CANtoRS232
{
    /// <summary>
    /// SendHEXDataControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SendHEXDataControl : UserControl
    {
        /// <summary>
        /// These values serve both as the request kind in ButtonEventArgs and as the value of
        /// State, where Stop means idle and Send means a transmission is running.
        /// </summary>
        public enum MessageButtonType
        {
            Send,
            Stop,
            Delete,
        }

        /// <summary>
        /// The payload passed through ButtonEvent. The one-argument constructor, used for Stop and
        /// Delete, leaves Message null, the numbers at zero and IsInfinite false. Only Send
        /// requests fill them.
        /// </summary>
        public class ButtonEventArgs : EventArgs
        { 
            public MessageButtonType Type;
            public CANMessage Message;
            public double Interval;
            public double Count;
            public bool IsInfinite;

            public ButtonEventArgs(MessageButtonType type)
            {
                this.Type = type;
            }

            public ButtonEventArgs(MessageButtonType type, CANMessage message, double count, double interval, bool isInfinite)
            {
                this.Type = type;
                this.Message = message;                
                this.Count = count;
                this.Interval = interval;
                this.IsInfinite = isInfinite;
            }
        }
                
        /// <summary>
        /// Declared as a plain EventHandler, so handlers must cast the EventArgs to ButtonEventArgs
        /// to read Type.
        /// </summary>
        public event EventHandler ButtonEvent = null;

        /// <summary>
        /// Starts as an empty list so that combo_send_port_DropDownOpened can read Count before
        /// SetPortList is called. SetPortList stores the host's reference, so changes the host
        /// makes later show up the next time the drop-down opens.
        /// </summary>
        List<Port> _portList = null;
        private string[] _ports = null;

        private MessageButtonType State
        { get; set; }

        /// <summary>
        /// The setter is write-only. Setting true re-enables the inputs and makes State Stop, so
        /// the next click sends. Setting false disables the inputs and makes State Send. Only the
        /// control changes are posted through the dispatcher; State is assigned at once on the
        /// calling thread.
        /// </summary>
        public bool IsSendFinish
        {
            set
            {
                ControlIsEnabled(value);
                if (value == true)
                    State = MessageButtonType.Stop;
                else
                    State = MessageButtonType.Send;
            }
        }

        /// <summary>
        /// Defaults are ID 1, count 1, interval 100 ms, DLC 8 and every data byte 00.
        /// </summary>
        public SendHEXDataControl()
        {
            InitializeComponent();
            _portList = new List<Port>();

            tbox_send_id.Text = "1";
            tbox_count.Text = "1";
            tbox_interval.Text = "100";
            tbox_send_dlc.Text = "8";
            tbox_send_data_0.Text = "00";
            tbox_send_data_1.Text = "00";
            tbox_send_data_2.Text = "00";
            tbox_send_data_3.Text = "00";
            tbox_send_data_4.Text = "00";
            tbox_send_data_5.Text = "00";
            tbox_send_data_6.Text = "00";
            tbox_send_data_7.Text = "00";

            State = MessageButtonType.Stop;
            this.DataContext = this;
        }

        /// <summary>
        /// Copies each port name into _ports and selects the first name. An empty list clears the
        /// combo's items; a null list would throw on Count.
        /// </summary>
        public void SetPortList(List<Port> list)
        {
            _portList = list;
            if (_portList.Count > 0)
            {             
                _ports = new string[_portList.Count];
                int i = 0;
                foreach (Port port in _portList)
                {
                    _ports[i++] = port.PortName;
                }                

                combo_send_port.ItemsSource = _ports;
                combo_send_port.SelectedValue = _ports[0];
            }
            else
            {
                combo_send_port.ItemsSource = null;
            }
        }

        /// <summary>
        /// Posted at Send priority. Every TextBox found among the visual descendants is switched,
        /// then the count box is switched again so that it stays disabled while infinite sending is
        /// checked.
        /// </summary>
        private void ControlIsEnabled(bool isEnable)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                foreach (var item in Const.FindVisualChildren<TextBox>(this))
                {
                    item.IsEnabled = isEnable;
                }
                tbox_count.IsEnabled = isEnable && !check_IsInfinite.IsChecked.Value;
                check_isExtended.IsEnabled = isEnable;
                check_IsInfinite.IsEnabled = isEnable;

                if (isEnable == true)
                    btn_send_message.Content = "SEND";
                else
                    btn_send_message.Content = "STOP";
            }));
        }

        /// <summary>
        /// A click does nothing except show a message when no port is shown or the ID box is empty.
        /// Otherwise it branches on State.
        /// </summary>
        private void btn_send_message_Click(object sender, RoutedEventArgs e)
        {
            if (combo_send_port.Text != string.Empty)
            {
                if (tbox_send_id.Text == string.Empty)
                    MessageBox.Show("ID 입력 오류\nID를 다시 확인 바랍니다", "오류");
                else
                {
                    bool isInfinite = check_IsInfinite.IsChecked.Value;
                    ButtonEventArgs type = null;
                    if (State.Equals(MessageButtonType.Stop))
                    {
                        double interval;
                        // Unparsable interval text falls back to 100 and is written back to the
                        // box.
                        if (!double.TryParse(tbox_interval.Text, out interval))
                        {
                            interval = 100;
                            tbox_interval.Text = interval.ToString();
                        }

                        // Answering No returns before State or the inputs change.
                        if (interval < 5 && MessageBox.Show("Interval이 5ms 이하일 경우 정상적으로 동작하지 않을 수 있습니다\n계속 진행하시겠습니까?", "알림", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return;                           

                        double count;
                        CANMessage cmes = new CANMessage();
                        cmes.PortName = combo_send_port.SelectedValue.ToString();
                        cmes.Dir = "Tx";
                        // The DLC is parsed straight into the message. A failure aborts before any
                        // state change. tbox_send_dlc_TextChanged caps the value at 8, which keeps
                        // the loop below within the eight data boxes.
                        if (!uint.TryParse(tbox_send_dlc.Text, out cmes.DLC))
                        {
                            MessageBox.Show("DLC 입력 오류\nDLC를 다시 확인 바랍니다", "오류");
                            return;
                        }
                        // Unparsable count text falls back to 1.
                        if (!double.TryParse(tbox_count.Text, out count))
                            count = 1;
                        cmes.ID = RS232Converter.GetIDToByte(tbox_send_id.Text);
                        cmes.IsExtended = check_isExtended.IsChecked.Value;

                        // The data boxes are read by position: child 0 of panel_data is skipped,
                        // so byte i comes from child i+1. For DLC 3, children 1, 2 and 3 are read.
                        // A child that is not a TextBox leaves its byte at the array default of 0.
                        // An empty box gives 0, and "1F" gives 31.
                        UIElementCollection tboxList = panel_data.Children;
                        cmes.Data = new byte[cmes.DLC];
                        for (int index = 0; index < cmes.DLC; index++)
                        {
                            if (tboxList[index+1].GetType().Equals(typeof(TextBox)))
                            {
                                TextBox tbox = tboxList[index+1] as TextBox;                                
                                if (tbox.Text.Equals(string.Empty)) cmes.Data[index] = 0;
                                else cmes.Data[index] = Convert.ToByte(tbox.Text, 16);
                            }
                        }
                        // Switches to the sending state and disables the inputs before the Send
                        // request is raised.
                        this.IsSendFinish = false;                       
                        type = new ButtonEventArgs(MessageButtonType.Send, cmes, count, interval, isInfinite);
                    }
                    else if (State.Equals(MessageButtonType.Send))
                    {
                        type = new ButtonEventArgs(MessageButtonType.Stop);         
                        this.IsSendFinish = true;
                    }
                    // The event is raised only when a request was built and there is a subscriber.
                    if (ButtonEvent != null && type != null)
                        ButtonEvent(this, type);
                }
            }
            else
                MessageBox.Show("선택된 포트가 없습니다", "오류");
        }

        /// <summary>
        /// Asks the host to remove this control; the control does not remove itself.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            ButtonEventArgs arg = new ButtonEventArgs(MessageButtonType.Delete);
            if (ButtonEvent != null)
                ButtonEvent(this, arg);
        }

        /// <summary>
        /// Rebuilds the names on every open and resets the selection to the first port. An empty
        /// list leaves the previous items in place.
        /// </summary>
        private void combo_send_port_DropDownOpened(object sender, EventArgs e)
        {
            if (_portList.Count > 0)
            {
                _ports = new string[_portList.Count];
                int i = 0;
                foreach (Port port in _portList)
                {
                    _ports[i++] = port.PortName;
                }

                combo_send_port.ItemsSource = _ports;
                combo_send_port.SelectedValue = _ports[0];
            }
        }

        /// <summary>
        /// If any character of the composed text is not a digit, the whole input chunk is rejected.
        /// </summary>
        private void tbox_NumberOnly_Check(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            string str = e.Text;
            for (int i = 0; i < str.Length; i++)
            {
                char temp = str[i];
                if (!Char.IsDigit(temp))
                {
                    e.Handled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A value above 8 is reset to "8". Unparsable text leaves val at 0 and the text unchanged.
        /// </summary>
        private void tbox_send_dlc_TextChanged(object sender, TextChangedEventArgs e)
        {
            uint val = 0;
            TextBox tbox = sender as TextBox;
            uint.TryParse(tbox.Text, out val);
            if (val > 8)
                tbox.Text = "8";
        }

        /// <summary>
        /// Each data box must parse as a single hex byte. "FF" passes, but "100" overflows and "G1"
        /// fails, and either clears the box after a message. An empty box is allowed and is sent as
        /// 0.
        /// </summary>
        private void tbox_send_data_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (tbox.Text != string.Empty)
            {
                try
                {
                    Convert.ToByte(tbox.Text, 16);
                }
                catch
                {
                    MessageBox.Show("16진수만 입력 가능합니다", "오류");
                    tbox.Text = string.Empty;
                }
            }
        }

        private void tbox_send_id_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (tbox.Text != string.Empty)
            {
                // Any character outside the hex digits matches the pattern, so the text is
                // cleared.
                Regex expression = new Regex(@"[^0-9a-fA-F]"); // not 0~9, A~F or a~f                   
                if (expression.IsMatch(tbox.Text))
                {
                    MessageBox.Show("16진수만 입력 가능합니다", "오류");
                    tbox.Text = string.Empty;
                }
                else
                {
                    uint maxVal, val;
                    // The ID is limited to 29 bits (0x1FFFFFFF) when Extended is checked and to 11
                    // bits (0x7FF) otherwise. The value is read from the first four bytes that
                    // RS232Converter.GetIDToByte returns, in machine byte order.
                    if (check_isExtended.IsChecked.Value)
                    {
                        maxVal = 0x1FFFFFFF;                        
                        byte[] arr = RS232Converter.GetIDToByte(tbox.Text);
                        val = BitConverter.ToUInt32(arr, 0);
                        if (val > maxVal)
                            tbox.Text = "1FFFFFFF";

                    }
                    else
                    {
                        maxVal = 0x7FF;
                        byte[] arr = RS232Converter.GetIDToByte(tbox.Text);
                        val = BitConverter.ToUInt32(arr, 0);
                        if (val > maxVal)
                            tbox.Text = "7FF";
                    }
                }
            }
        }

        /// <summary>
        /// Selects all the text so that a new value replaces the old one.
        /// </summary>
        private void tbox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            tbox.SelectAll();
        }

        /// <summary>
        /// On the first click into an unfocused, non-empty box, the mouse-down is swallowed and
        /// focus is set instead. This keeps the click from placing a caret that would undo the
        /// selection made in tbox_GotFocus.
        /// </summary>
        private void tbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (tbox.Text != string.Empty)
            {
                if (!tbox.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tbox.Focus();
                }
            }
        }

        /// <summary>
        /// Values below 5 ms are raised to 5. Unparsable text leaves val at 0, so it also becomes
        /// 5. Empty text is left alone so the user can retype.
        /// </summary>
        private void tbox_interval_TextChanged(object sender, TextChangedEventArgs e)
        {
            double val = 0;
            TextBox tbox = sender as TextBox;
            if (!tbox.Text.Equals(string.Empty))
            {
                double.TryParse(tbox.Text, out val);
                if (val < 5)
                    tbox.Text = "5";
            }
        }

        /// <summary>
        /// Values below 1, and unparsable text, are replaced with "1".
        /// </summary>
        private void tbox_count_TextChanged(object sender, TextChangedEventArgs e)
        {
            double val = 0;
            TextBox tbox = sender as TextBox;
            if (!tbox.Text.Equals(string.Empty))
            {
                double.TryParse(tbox.Text, out val);
                if (val < 1)
                    tbox.Text = "1";
            }
        }

        /// <summary>
        /// The queued action reads IsChecked when it runs, so the count box is disabled while the
        /// box is checked and enabled when the action finds it unchecked.
        /// </summary>
        private void check_IsInfinite_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            tbox_count.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                tbox_count.IsEnabled = !checkbox.IsChecked.Value;
            }));
        }
    }
}
