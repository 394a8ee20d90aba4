using System.IO;
using Autodesk.Revit.UI;
using RvFamilyPurge.Components;

namespace RevitCore
{
    /// <summary>
    /// Where the add-in keeps its settings and files, and its ribbon panel.
    /// </summary>
    public class AddinInfo
    {
        private readonly string _appName;
        private string _embeddedAddinPath;

        public AddinInfo(string appName)
        {
            _appName = appName;
        }

        /// <summary>
        /// The add-in's key under HKEY_CURRENT_USER.
        /// </summary>
        public string GetRegKeyName() => "Software\\" + _appName;

        /// <summary>
        /// The add-in's own folder under the temp folder; DeleteEmbeddedAddin removes it.
        /// </summary>
        public void BuildEmbeddedAddinPath() => _embeddedAddinPath = Path.Combine(Path.GetTempPath(), _appName);

        public void DeleteEmbeddedAddin()
        {
            if (_embeddedAddinPath != null && Directory.Exists(_embeddedAddinPath)) Directory.Delete(_embeddedAddinPath, true);
        }

        public RibbonPanel AddRibbonPanel(UIControlledApplication a) => Utils.GetRibbonPanel(a);
    }
}
