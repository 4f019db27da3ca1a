/*
 * Page holding the logging settings and two ID lists: one of IDs to log and one of IDs filtered
 * out. The settings are plain properties that raise PropertyChanged, so XAML bindings made through
 * DataContext = this follow them; PropertyInitialize sets their defaults in the constructor. New
 * IDs come in through LoggingAddIDWindow via AddID, which puts each entry in the list that matches
 * the pressed button. The filter buttons move selected entries between the two lists. The lists
 * are plain List<T>, so every change is followed by ListViewItemSorting and ListViewRefresh, which
 * make the ListViews show the new contents in ascending IntID order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using Ookii.Dialogs.Wpf;
using CANtoRS232.Common;

namespace CANtoRS232
{
    /// <summary>
    /// LoggingPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoggingPage : Page, INotifyPropertyChanged
    {
        #region Class Declare        
        /// <summary>
        /// One ID entry: the raw hex text, its numeric value used for sorting and duplicate checks,
        /// and a direction string, which AddID sets to "Rx", "Tx" or empty.
        /// </summary>
        public class LoggingIDInfo
        {
            private string pID;

            public LoggingIDInfo()
            { }

            public LoggingIDInfo(string id, string dir, uint intID)
            {
                pID = id;
                Dir = dir;
                IntID = intID;
            }

            public string ID
            {
                // The getter decorates the value for display while the setter stores raw text, so
                // setting "1A" with Dir "Rx" reads back as "0x1A(Rx)" and not as the value that
                // was set.
                get { return "0x" + pID + "(" + Dir + ")"; }
                set { pID = value; }
            }

            public uint IntID { get; set; }
            
            public string Dir { get; set; }
        }
        #endregion


        #region Member Variables     
        /// <summary>
        /// Public lists bound as ItemsSource. List&lt;T&gt; raises no change notifications, so any
        /// code that edits these lists has to refresh the views afterwards.
        /// </summary>
        public List<LoggingIDInfo> _loggingIDlist;
        public List<LoggingIDInfo> _filteringIDlist;

        private string pPath;
        private uint pLoggingTime;
        private uint pLoggingInterval;
        private bool pIsStopManual;
        private string pIDFilterStart;
        private string pIDFIlterEnd;
        private bool pIsSaveRealTime;
        private bool pIsSaveTimeStamp;
        private bool pIsSaveID;
        private bool pIsSaveDir;
        private bool pIsSaveDLC;
        private bool pIsSaveData;

        public enum IDMaskingType
        { Select, Masking };
        #endregion


        public LoggingPage()
        {
            InitializeComponent();            
            
            PropertyInitialize();

            _loggingIDlist = new List<LoggingIDInfo>();
            _filteringIDlist = new List<LoggingIDInfo>();

            listview_logging_id.ItemsSource = _loggingIDlist;
            listview_filtering_id.ItemsSource = _filteringIDlist;
            

            // Makes the page its own binding source, so that the property names below resolve in
            // XAML.
            this.DataContext = this;
        }


        #region INotifyProprettyChanged Member
        public event PropertyChangedEventHandler PropertyChanged;

        // 멤버 변수의 setter(set)에 위치
        protected void OnPropertyChanged(string propertyName)
        {
            // 이벤트 핸들러
            PropertyChangedEventHandler handler = PropertyChanged;
            if( handler != null)
            {
                handler(this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        // 프로퍼티
        public string Path
        {
            get { return pPath; }
            set
            {
                pPath = value;
                OnPropertyChanged("Path");
            }
        }

        public uint LoggingTime
        {
            get { return pLoggingTime; }
            set
            {
                pLoggingTime = value;
                OnPropertyChanged("LoggingTime");
            }
        }

        public uint LoggingInterval
        {
            get { return pLoggingInterval; }
            set
            {
                pLoggingInterval = value;
                OnPropertyChanged("LoggingInterval");
            }
        }

        public bool IsStopManual
        {
            get { return pIsStopManual; }
            set
            {
                pIsStopManual = value;
                OnPropertyChanged("IsStopManual");
            }
        }

        public string IDFilterStart
        {
            get { return pIDFilterStart; }
            set
            {
                pIDFilterStart = value;
                OnPropertyChanged("IDFilterStart");
            }
        }

        /// <summary>
        /// The name keeps its capital I ("IDFIlterEnd"), and XAML bindings and the
        /// OnPropertyChanged string have to use exactly that spelling.
        /// </summary>
        public string IDFIlterEnd
        {
            get { return pIDFIlterEnd; }
            set
            {
                pIDFIlterEnd = value;
                OnPropertyChanged("IDFIlterEnd");
            }
        }

        public bool IsSaveRealTime
        {
            get { return pIsSaveRealTime; }
            set
            {
                pIsSaveRealTime = value;
                OnPropertyChanged("IsSaveRealTime");
            }
        }

        public bool IsSaveTimeStamp
        {
            get { return pIsSaveTimeStamp; }
            set
            {
                pIsSaveTimeStamp = value;
                OnPropertyChanged("IsSaveTimeStamp");
            }
        }

        public bool IsSaveID
        {
            get { return pIsSaveID; }
            set
            {
                pIsSaveID = value;
                OnPropertyChanged("IsSaveID");
            }
        }

        public bool IsSaveDir
        {
            get { return pIsSaveDir; }
            set
            {
                pIsSaveDir = value;
                OnPropertyChanged("IsSaveDir");
            }
        }

        public bool IsSaveDLC
        {
            get { return pIsSaveDLC; }
            set
            {
                pIsSaveDLC = value;
                OnPropertyChanged("IsSaveDLC");
            }
        }

        public bool IsSaveData
        {
            get { return pIsSaveData; }
            set
            {
                pIsSaveData = value;
                OnPropertyChanged("IsSaveData");
            }
        }       
        
        #endregion


        #region Public Method

        /// <summary>
        /// Defaults are a logging time of 1, manual stop on, every save column on, and an ID filter
        /// range of 1 to 1FFFFFFF; Path and LoggingInterval keep their field defaults of null and
        /// 0.
        /// </summary>
        private void PropertyInitialize()
        {
            this.LoggingTime = 1;
            this.IsStopManual = true;
            this.IsSaveRealTime = true;
            this.IsSaveTimeStamp = true;
            this.IsSaveID = true;
            this.IsSaveDir = true;
            this.IsSaveDLC = true;
            this.IsSaveData = true;
            this.IDFilterStart = "1";
            this.IDFIlterEnd = "1FFFFFFF";
        }

        /// <summary>
        /// Shows the dialog modally and passes it both lists, so duplicates are checked across
        /// both; nothing happens if the dialog closed without OK.
        /// </summary>
        private void AddID(Button sender)
        {
            LoggingAddIDWindow window = new LoggingAddIDWindow(_loggingIDlist, _filteringIDlist);
            window.ShowDialog();

            if (window.IsSave)
            {
                string id = window.ID;
                string dir = string.Empty;
                if (window.IsReceive)
                    dir = "Rx";
                else if (window.IsTransmit)
                    dir = "Tx";

                // The same text already passed the dialog's hex TryParse, so this Parse sees
                // validated input; "1FFFFFFF", for example, gives 536870911.
                uint intID = uint.Parse(id, NumberStyles.AllowHexSpecifier);

                LoggingIDInfo idInfo = new LoggingIDInfo(id, dir, intID);

                // The identity of the button decides the destination list. Both views are
                // refreshed, but only the destination view is re-sorted.
                if (sender.Equals(btn_add_logging_id))
                {
                    _loggingIDlist.Add(idInfo);
                    ListViewItemSorting(listview_logging_id);
                    ListViewRefresh(listview_logging_id);
                    ListViewRefresh(listview_filtering_id);
                }
                else if (sender.Equals(btn_add_filtering_id))
                {
                    _filteringIDlist.Add(idInfo);
                    ListViewItemSorting(listview_filtering_id);
                    ListViewRefresh(listview_filtering_id);
                    ListViewRefresh(listview_logging_id);
                }
            }
        }

        public void ListViewItemSorting(ListView view)
        {
            // Invoke runs synchronously on the ListView's dispatcher thread. A single ascending
            // IntID sort orders items by numeric value, so 0xA comes before 0x1F even though "1F"
            // sorts first as text.
            view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    CollectionView dataView = (CollectionView)CollectionViewSource.GetDefaultView(view.ItemsSource);
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new SortDescription("IntID", ListSortDirection.Ascending));
                }));
        }

        public void ListViewRefresh(ListView view)
        {
            view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    // Refresh re-reads the underlying List<T>. This is how additions and removals
                    // become visible, because the list raises no events of its own.
                    ICollectionView dataView = CollectionViewSource.GetDefaultView(view.ItemsSource);
                    dataView.Refresh();
                }));
        }

        #endregion


        #region User Control Event
        private void btn_folder_browse_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog browseDialog = new VistaFolderBrowserDialog();
            browseDialog.ShowDialog();

            string folderName = browseDialog.SelectedPath;
            
            // BeginInvoke queues the textbox update instead of waiting for it, and Path is set
            // right after, so the property and the textbox both end up holding the selected path.
            btn_folder_browse.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    tbox_logfile_path.Text = folderName;
                }));

            this.Path = folderName;
        }
        #endregion

        private void btn_add_logging_id_Click(object sender, RoutedEventArgs e)
        {
            // Both add buttons pass the button itself to AddID, which compares it with the named
            // buttons to choose a list.
            Button button = sender as Button;

            AddID(button);
        }

        private void btn_add_filtering_id_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            AddID(button);
        }

        private void tbox_loggingtime_TextChanged(object sender, TextChangedEventArgs e)
        {
            uint number = 0;

            TextBox tBox = sender as TextBox;
            
            // Only a parsed zero is corrected, to 1, which keeps the logging time at least 1;
            // empty or non-numeric text leaves LoggingTime untouched by this handler.
            if( uint.TryParse(tBox.Text, out number))
            {
                if (number == 0)
                    this.LoggingTime = 1;
            }
        }      

        #region TextBox Number Only        
        /// <summary>
        /// Setting Handled on any non-digit cancels the whole composed text, so input such as "1a"
        /// is dropped entirely rather than trimmed.
        /// </summary>
        private void tbox_NumberOnly_Check(object sender, TextCompositionEventArgs e)
        {
            string text = e.Text;

            for (int i = 0; i < text.Length; i++)//모든글자를 하나씩 체크
            {
                char ch = text[i]; //체크할 글자
                if (!char.IsDigit(ch))//숫자가 아닌 다른 글자 라면
                {
                    e.Handled = true;//취소
                    break;
                }
            }
        }

        private void tbox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;            
            tBox.SelectAll();
        }

        /// <summary>
        /// When an unfocused, non-empty box is clicked, the click is swallowed and focus is set
        /// directly. The click therefore does not place the caret, and any select-all done on focus
        /// stays in effect.
        /// </summary>
        private void tbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            if (tBox.Text != string.Empty && !tBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tBox.Focus();
            }
        }

        #endregion


        /// <summary>
        /// Same rule as in the add-ID dialog: a non-hex character clears the box, and a value above
        /// 0x1FFFFFFF is replaced by "1FFFFFFF", which keeps both ends of the filter range within
        /// 29 bits.
        /// </summary>
        private void tbox_idfilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tBox = sender as TextBox;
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
                    uint maximum = 0x1FFFFFFF;

                    byte[] data = RS232Converter.GetIDToByte(tBox.Text);
                    uint result = BitConverter.ToUInt32(data, 0);
                    if (result > maximum)
                        tBox.Text = "1FFFFFFF";
                }
            }
        }

        /// <summary>
        /// Moves the selected logging IDs over to the filtering list, and shows an error if nothing
        /// is selected.
        /// </summary>
        private void btn_filter_add_id_Click(object sender, RoutedEventArgs e)
        {
            if (listview_logging_id.SelectedItems.Count > 0)
            {
                // Selecting every logging entry is refused, so this action never empties the
                // logging list; with three entries, moving two is allowed but moving all three is
                // not.
                if (listview_logging_id.SelectedItems.Count.Equals(_loggingIDlist.Count))
                {
                    MessageBox.Show("Logging할 ID의 갯수를 0으로 설정할 수 없습니다", "오류");
                }
                else
                {
                    // The same LoggingIDInfo objects are added to the filtering list and removed
                    // from the logging list by reference, so entries are moved and not copied.
                    for (int i = 0; i < listview_logging_id.SelectedItems.Count; i++)
                    {
                        _filteringIDlist.Add(listview_logging_id.SelectedItems[i] as LoggingIDInfo);
                        _loggingIDlist.Remove(listview_logging_id.SelectedItems[i] as LoggingIDInfo);
                    }

                    ListViewItemSorting(listview_filtering_id);
                    ListViewRefresh(listview_filtering_id);
                    ListViewRefresh(listview_logging_id);
                }
            }
            else
                MessageBox.Show("선택된 ID가 없습니다", "오류");

        }

        /// <summary>
        /// Works in reverse of btn_filter_add_id_Click but has no minimum-count rule, so the
        /// filtering list may be emptied completely.
        /// </summary>
        private void btn_filter_remove_id_Click(object sender, RoutedEventArgs e)
        {
            if (listview_filtering_id.SelectedItems.Count > 0)
            {
                for (int i = 0; i < listview_filtering_id.SelectedItems.Count; i++)
                {
                    _loggingIDlist.Add(listview_filtering_id.SelectedItems[i] as LoggingIDInfo);
                    _filteringIDlist.Remove(listview_filtering_id.SelectedItems[i] as LoggingIDInfo);
                }

                // Only the list that received entries is re-sorted, and both views are refreshed
                // so the removals show as well.
                ListViewItemSorting(listview_logging_id);
                ListViewRefresh(listview_logging_id);
                ListViewRefresh(listview_filtering_id);
            }
            else
            {
                MessageBox.Show("선택된 ID가 없습니다", "오류");
            }
        }        
    }
}
