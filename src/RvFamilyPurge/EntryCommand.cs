/*
 * Ribbon command that records the current Revit application and document in App.Core and refuses
 * to run when the running Revit version differs from Core.RevitVersion. It checks the licence when
 * its state is not yet decided, then lets App.ScanFamilies open the purge window. Any exception is
 * reported and ends the command with Result.Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Strings;
using RvUtils.Components;
using System;
using System.Reflection;
using RvFamilyPurge.CleanupExtensions;


namespace RvFamilyPurge
{
    [Transaction(TransactionMode.Manual), Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class EntryCommand : IExternalCommand
    {
        public virtual Result Execute(ExternalCommandData a, ref string b, ElementSet c)
        {
            try
            {
                // Revit UI
                UIApplication ua = a.Application;
                App.Core.UiApplication = ua;

                // Revit & Document
                App.Core.RevitApplication = ua.Application;
                // With no active document, ActiveUIDocument is null, and the resulting exception
                // is caught below and reported.
                App.Core.ActiveDocument = ua.ActiveUIDocument.Document;
                App.Core.UiDocument = new UIDocument(App.Core.ActiveDocument);

                // Version Check
                if (App.Core.RevitVersion != App.Core.RevitApplication.VersionNumber.Trim())
                {
                    TaskDialog.Show(LocalizedStrings.GetString9(), LocalizedStrings.GetString10());
                    return Result.Failed;
                }

                // The licence is checked only while its state is neither On nor Invalid, so a
                // settled state is not checked again.
                if (App.Core.LicenseState != LicCheckResult.On && App.Core.LicenseState != LicCheckResult.Invalid)
                {
                    App.Core.CheckLicense();
                }

                // Both On and Invalid let the scan run; any other state after CheckLicense ends
                // with Succeeded and no window.
                if (App.Core.LicenseState == LicCheckResult.On || App.Core.LicenseState == LicCheckResult.Invalid)
                {
                    App.ScanFamilies(ua);
                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                DocumentCleanupExtensions.ReportError(ex);
                return Result.Failed;
            }
        }
    }
}
