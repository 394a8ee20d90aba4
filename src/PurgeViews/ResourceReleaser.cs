using Microsoft.Win32;

namespace PurgeViews
{
    public static class ResourceReleaser
    {
        /// <summary>
        /// Writes the add-in's registry key, where the window stored its placement, to disk.
        /// </summary>
        public static void Release(string regKeyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKeyName, true))
            {
                key?.Flush();
            }
        }
    }
}
