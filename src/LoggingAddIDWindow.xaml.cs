/*
 * Modal dialog that collects one hexadecimal ID and a direction, rejecting an ID already
 * registered in the same direction. The constructor merges the logging and filtering lists it is
 * given into one private list, which is used only for the duplicate check. tbox_id_TextChanged
 * validates the text as it is typed, and btn_ok_Click parses and checks it again before setting
 * IsSave and closing. The caller reads IsSave, ID, IntID, IsReceive and IsTransmit after
 * ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Globalization;
using System.Text.RegularExpressions;

using CANtoRS232.Common;

namespace CANtoRS232
{
    /// <summary>
    /// LoggingAddIDWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoggingAddIDWindow : Window
    {
        /// <summary>
        /// Combined list, so that a single Find covers IDs from either list; the entries are the
        /// same LoggingIDInfo objects that are held in the caller's lists.
        /// </summary>
        private List<LoggingPage.LoggingIDInfo> _IDList;

        /// <summary>
        /// Result fields read by the caller once the dialog has closed; IsSave stays false unless
        /// the OK path passed every check.
        /// </summary>
        public bool IsSave;
        public string ID;
        public uint IntID;
        public bool IsReceive;
        public bool IsTransmit;

        public LoggingAddIDWindow(List<LoggingPage.LoggingIDInfo> loggingIDList, List<LoggingPage.LoggingIDInfo> filteringIDList)
        {
            InitializeComponent();

            _IDList = new List<LoggingPage.LoggingIDInfo>();
            foreach (LoggingPage.LoggingIDInfo obj in loggingIDList)
                _IDList.Add(obj);

            foreach (LoggingPage.LoggingIDInfo obj in filteringIDList)
                _IDList.Add(obj);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ID = tbox_id.Text;
            // AllowHexSpecifier takes digits without a 0x prefix, so "1A" gives an IntID of 26;
            // empty or non-hex text fails here and the dialog stays open.
            if (!uint.TryParse(ID, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out IntID))
            {
                MessageBox.Show("16진수만 입력 가능합니다", "오류");
                return;
            }
            IsReceive = radio_rx.IsChecked.Value;
            IsTransmit = radio_tx.IsChecked.Value;

            LoggingPage.LoggingIDInfo result = _IDList.Find(x => x.IntID.Equals(IntID));
            if (result != null)
            {
                // A match counts as a duplicate only when its direction equals the chosen one, so
                // 1A can be registered once as Rx and once as Tx.
                if ((IsReceive && result.Dir.Equals("Rx")) || (IsTransmit && result.Dir.Equals("Tx")))
                {
                    MessageBox.Show("이미 등록된 ID입니다", "오류", MessageBoxButton.OK);
                    return;
                }
            }

            IsSave = true;            
            this.Close();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            IsSave = false;
            this.Close();
        }

        private void tbox_id_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tBox = sender as TextBox;
            // Any character outside 0-9, a-f and A-F clears the box. Otherwise the bytes returned
            // for the text are read as a uint, and a value above 0x1FFFFFFF (the largest 29-bit
            // value) is replaced by that maximum.
            if (tBox.Text != string.Empty)
            {
                Regex regex = new Regex(@"[^0-9a-fA-F]");
                if (regex.IsMatch(tBox.Text))
                {
                    MessageBox.Show("16진수만 입력 가능합니다", "오류");
                    tBox.Text = string.Empty;
                }
                else
                {
                    byte[] data = RS232Converter.GetIDToByte(tBox.Text);
                    uint result = BitConverter.ToUInt32(data, 0);

                    if (result > 0x1FFFFFFF)
                        tBox.Text = "1FFFFFFF";
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Application app = Application.Current;
            Window mainwindow = app.MainWindow;
            // This runs on Loaded because ActualWidth and ActualHeight have been measured by then;
            // it centers the dialog over the main window.
            this.Left = mainwindow.Left + (mainwindow.Width - this.ActualWidth) / 2;
            this.Top = mainwindow.Top + (mainwindow.Height - this.ActualHeight) / 2;
        }
    }
}
