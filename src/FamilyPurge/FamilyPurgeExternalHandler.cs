using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RvFamilyPurge.CleanupExtensions;
using System;
using x2b6cd9a69e21460b;
using static RvFamilyPurge.Resource.LangResource;

namespace FamilyPurge
{
    public class FamilyPurgeExternalHandler : RequestHandlerBase<string>
    {
        /// <summary>
        /// Routes the request string to a runner; "Overwrite" purges families, "New Folder" purges
        /// materials, and any other value does nothing.
        /// </summary>
        public override void Execute(UIApplication uiApp, string option)
        {
            try
            {
                UIDocument ui = uiApp.ActiveUIDocument;
                Document doc = ui.Document;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;

                if (option == _("Overwrite"))
                {
                    FamilyPurgeRunner.Processing(doc, app, uiApp);
                }
                else if (option == _("New Folder"))
                {
                    MaterialPurgeRunner.Processing(doc, app, uiApp);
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
