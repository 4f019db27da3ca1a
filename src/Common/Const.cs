/*
 * Holds shared read-only values: numeric defaults and limits, arrays of serial options (bit rates,
 * baud rates, data bits, StopBits and Parity values), strings for a settings file dialog and for
 * setting attribute names, plus a generic search of a WPF visual tree. All fields are static
 * readonly, so callers can read them but cannot reassign them.
 */
namespace CANtoRS232.Common
{
    using System.IO.Ports;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal static class Const
    {
        public static readonly int DEFAULT_BAUDRATE = 115200;

        public static readonly int DEFAULT_TIMER_INTERVAL = 250;

        public static readonly int MAX_COLLAPSELIST_COUNT = 2000;

        public static readonly int LOGGING_FILE_SPLIT_HOUR = 6;

        public static readonly int LOGGING_FILE_MAX_SIZE = 10;

        public static readonly int[] ARRAY_RS232_BITRATE = new int[] { 50, 125, 250, 500, 1000 };

        public static readonly int[] ARRAY_RS232_BAUDRATE = new int[] { 9600, 19200, 38400, 57600, 115200, 230400, 256000, 460800 };

        public static readonly int[] ARRAY_DATABITS = new int[] { 5, 6, 7, 8 };

        public static readonly StopBits[] ARRAY_STOPBITS = new StopBits[] { StopBits.None, StopBits.One, StopBits.OnePointFive, StopBits.Two };

        public static readonly Parity[] ARRAY_PARITY = new Parity[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space };

        /// <summary>
        /// Uses the file-dialog filter format, which alternates display text and a wildcard pattern
        /// separated by '|'; this string holds two such pairs.
        /// </summary>
        public static readonly string SETTING_SAVE_FILE_FILTER = "Viewer setting files (*.dvls)|*.dvls|All files (*.*)|*.*";

        /// <summary>
        /// Includes the leading dot and matches the first pattern in the filter above.
        /// </summary>
        public static readonly string SETTING_SAVE_FILE_TYPE = ".dvls";

        public static readonly string SETTING_ATTRIBUTE_NAME_CONTROL_COUNT = "CONTROLCOUNT";

        public static readonly string SETTING_ATTRIBUTE_NAME_ID = "ID";

        public static readonly string SETTING_ATTRIBUTE_NAME_DLC = "DLC";

        public static readonly string SETTING_ATTRIBUTE_NAME_DATA = "DATA";

        public static readonly string SETTING_ATTRIBUTE_NAME_INTERVAL = "INTERVAL";

        public static readonly string SETTING_ATTRIBUTE_NAME_COUNT = "COUNT";

        public static readonly string SETTING_ATTRIBUTE_NAME_INFINITY = "INFINITY";

        public static readonly string SETTING_ATTRIBUTE_NAME_LIST = "LIST";

        /// <summary>
        /// Lazily yields every descendant of depObj that is a T, in depth-first pre-order: a
        /// matching child comes before its own descendants, and those come before the next sibling.
        /// A null root gives an empty sequence. Each level of the tree adds a nested iterator, so
        /// each element of a deep tree passes back through several iterators.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recurses even when child is not a T, so matches nested inside non-matching
                    // containers are still found.
                    foreach (T childOfChild in Const.FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
