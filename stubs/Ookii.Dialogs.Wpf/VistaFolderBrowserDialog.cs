// Stand-in for the Ookii.Dialogs.Wpf package, which the registry here does not serve: hands on to WPF's own OpenFolderDialog.
namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        private Microsoft.Win32.OpenFolderDialog _dialog = new Microsoft.Win32.OpenFolderDialog();

        public bool? ShowDialog()
        {
            return _dialog.ShowDialog();
        }

        /// <summary>
        /// Read-only here; Ookii's can be set.
        /// </summary>
        public string SelectedPath
        {
            get { return _dialog.FolderName; }
        }
    }
}
