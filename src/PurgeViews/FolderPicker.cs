using System.Windows.Forms;

namespace PurgeViews
{
    public static class FolderPicker
    {
        /// <summary>
        /// The folder the user chose, or null when the dialog was cancelled.
        /// </summary>
        public static string Pick(string description)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = description })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
