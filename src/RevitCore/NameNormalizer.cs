using System.Reflection;

namespace RevitCore
{
    public static class NameNormalizer
    {
        /// <summary>
        /// The ribbon panel path of the add-in: its assembly's name.
        /// </summary>
        public static string GetRibbonPanelPath(Assembly assembly) => assembly.GetName().Name;
    }
}
