using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RvFamilyPurge.CleanupExtensions;
using System;
using RevitCore;
using App.Strings;

namespace FamilyPurge
{
    public class FamilyPurgeExternalHandler : RequestHandlerBase<string>
    {
        /// <summary>
        /// Routes the request string that the purge window raises to a job: its Families tab purges
        /// the ticked families, its Folders tab the family files of the chosen folders, and any
        /// other value does nothing.
        /// </summary>
        public override void Execute(UIApplication uiApp, string option)
        {
            try
            {
                UIDocument ui = uiApp.ActiveUIDocument;
                Document doc = ui.Document;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;

                if (option == LocalizedStrings.GetString14())
                {
                    SelectedFamilyPurgeJob.ExecuteSelected(doc, app, uiApp);
                }
                else if (option == LocalizedStrings.GetString16())
                {
                    FilePurgeJob.Execute(doc, app, uiApp);
                }
            }
            catch (Exception e)
            {
                // Any exception from a runner is reported here instead of propagating out of the
                // external event.
                DocumentCleanupExtensions.ReportError(e);
            }
        }
    }
}
