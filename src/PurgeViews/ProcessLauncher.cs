using System.Diagnostics;

namespace PurgeViews
{
    public static class ProcessLauncher
    {
        /// <summary>
        /// Opens a web address or a file with the program the shell has for it.
        /// </summary>
        public static void Open(string target)
        {
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }
}
