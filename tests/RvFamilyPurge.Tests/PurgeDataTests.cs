/*
 * Tests persisted-data handling: family rows in App.Data.FamModel pick up current element ids from
 * a project, and AppData.Load refuses a settings file whose AppName belongs to another add-in.
 */
using System.Collections.ObjectModel;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using FamilyPurge;
using RvFamilyPurge.DataModels;
using RvFamilyPurge.ViewModels;
using Xunit;

namespace RvFamilyPurge.Tests
{
    public class PurgeDataTests
    {
        public PurgeDataTests() => Families.StartApp();

        [Fact]
        public void RowsTakeTheIdsTheProjectNowHoldsByName()
        {
            Document project = new Document(new Application(), "Project", false);
            Family door = project.Add(new Family { Name = "Door" });
            FamInfo doorRow = new FamInfo { Name = "Door", IdInt = 99 };
            FamInfo goneRow = new FamInfo { Name = "Gone", IdInt = 98 };
            App.Data.FamModel = new FamViewModel { FamCollection = new ObservableCollection<FamInfo> { doorRow, goneRow } };

            // Rows are matched to project families by Name, so Door takes the project's id, and
            // Gone has no match and keeps 98.
            SelectedFamilyPurgeJob.RefreshFamilyIds(project);

            Assert.Equal(door.Id.Value, doorRow.IdInt);
            Assert.Equal(98, goneRow.IdInt);
        }

        [Fact]
        public void SettingsOfAnotherAddinAreRefused()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Settings><AppName>OtherAddin</AppName></Settings>");

            // Load returns null instead of a settings object.
            Assert.Null(AppData.Load(path));
            File.Delete(path);
        }
    }
}
