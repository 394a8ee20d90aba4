/*
 * Holds the settings and family list that are written to an XML file with root element Settings,
 * along with the view models the UI binds to. The data constructor builds a FamViewModel from the
 * family list and a default MainViewModel, then marks which families are cleaned. Save copies the
 * view's sort keys and each row's check and selection flags back into FamData before serializing.
 * Load returns null unless the file's first element holds the current AppName.
 */
using FamilyPurge;
using RvFamilyPurge.ViewModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace RvFamilyPurge.DataModels
{
    // Save user settings
    [Obfuscation(Exclude = true), XmlRoot("Settings")]
    public class AppData
    {
        public string AppName { get; set; }
        public bool Executed { get; set; }
        public FamViewModel FamModel { get; set; }
        public MainViewModel MainModel { get; set; }
        public List<FamInfo> FamData { get; set; }
        public List<CleanedFamItem> CleanedFamItems { get; set; }
        /// <summary>
        /// Default sort is by category name, then family name; Save overwrites both from the view.
        /// </summary>
        public string SortProperty1 { get; set; } = nameof(FamInfo.CatName);
        public string SortProperty2 { get; set; } = nameof(FamInfo.Name);
        public AppData(List<FamInfo> data)
        {
            AppName = App.Core.AppName;
            FamData = data;
            FamModel = new FamViewModel(data, SortProperty1, SortProperty2);
            MainModel = new MainViewModel();
            CleanedFamItems = new List<CleanedFamItem>();
            // CleanedFamItems is still empty here, so every family starts with Cleaned set to
            // false.
            RefreshFromImport();
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor and fills the properties from the
        /// file afterwards.
        /// </summary>
        public AppData() { }

        public void RefreshFromImport()
        {
            // Needs an active document, since its path is the key for matching cleaned entries.
            string docKey = App.Core.ActiveDocument.PathName;
            // A family counts as cleaned when an entry for the current document path has as its
            // LegalName the family name after invalid file-name characters are replaced.
            FamData.ForEach(f => f.Cleaned = CleanedFamItems.Where(x => x.DocKey == docKey && x.LegalName == FamilyPurgeHelper.ReplaceInvalidFileNameChars(f.Name)).Any());
            // Rebuilt so the view shows the new Cleaned flags under the stored sort order.
            FamModel = new FamViewModel(FamData, SortProperty1, SortProperty2);
        }
        public void Update(List<FamInfo> data)
        {
            FamModel = new FamViewModel(data, SortProperty1, SortProperty2);
        }

        public void Save(string filename)
        {
            // First() throws when the view has no sort descriptions; with only one, both
            // properties get the same name.
            SortProperty1 = FamModel.FamView.SortDescriptions.First().PropertyName;
            SortProperty2 = FamModel.FamView.SortDescriptions.Last().PropertyName;
            // Get dirty
            foreach (FamInfo fam1 in FamData)
            {
                // Rows are matched by DocKey and Name; the first match wins, and unmatched entries
                // keep their flags.
                foreach (FamInfo fam2 in FamModel.FamCollection)
                {
                    if (fam2.DocKey == fam1.DocKey && fam2.Name == fam1.Name)
                    {
                        fam1.IsChecked = fam2.IsChecked;
                        fam1.IsSelected = fam2.IsSelected;
                        break;
                    }
                }
            }
            // Serialize
            using (StreamWriter outputFile = new StreamWriter(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppData));
                serializer.Serialize(outputFile, this);
            }
        }
        public static AppData Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNode node = doc.SelectSingleNode("//Settings");
            if (node == null) return null;
            XmlNode child = node.FirstChild;
            if (child == null) return null;
            // Files whose first element carries a different app name are rejected before
            // deserializing.
            if (child.InnerText != App.Core.AppName) return null;
            using (StreamReader streamReader = new StreamReader(filename))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppData));
                return serializer.Deserialize(streamReader) as AppData;
            }
        }
    }
}
