/*
 * Runs EntryCommand with Revit version number 2023. It expects one task dialog and a Failed
 * result, with the licence state still Unchecked, so the version check must come before any
 * licence check.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Strings;
using RvUtils.Components;
using Xunit;

namespace RvFamilyPurge.Tests
{
    public class EntryCommandTests
    {
        [Fact]
        public void AnotherRevitVersionFailsBeforeTheLicenceCheck()
        {
            Families.StartApp();
            Application app = new Application { VersionNumber = "2023" };
            UIApplication uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(new Document(app, "Project", false)) };
            string message = null;
            // Shown is static and shared between tests, so it is cleared first, letting
            // Assert.Single see only this command's dialog.
            TaskDialog.Shown.Clear();

            Result result = new EntryCommand().Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet());

            Assert.Equal(Result.Failed, result);
            Assert.Equal((LocalizedStrings.GetString9(), LocalizedStrings.GetString10()), Assert.Single(TaskDialog.Shown));
            Assert.Equal(LicCheckResult.Unchecked, App.Core.LicenseState);
        }
    }
}
