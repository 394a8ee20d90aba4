using Autodesk.Revit.UI;
using FamilyPurge;
using RevitCore;

namespace RvFamilyPurge
{
    /// <summary>
    /// MainWindow raises itself with its action; "Purge" runs the job of the ticked families.
    /// </summary>
    public class EventHandlerWithWpfArg : RequestHandlerBase<MainWindow>
    {
        public override void Execute(UIApplication uiApp, MainWindow window)
        {
            if (window.action != "Purge") return;
            SelectedFamilyPurgeJob.ExecuteSelected(uiApp.ActiveUIDocument.Document, uiApp.Application, uiApp);
        }
    }
}
