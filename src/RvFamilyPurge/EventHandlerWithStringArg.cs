using Autodesk.Revit.UI;
using RevitCore;

namespace RvFamilyPurge
{
    /// <summary>
    /// FormWelcome raises "GrantTrialAccess" once the server created the trial: the session is
    /// then licensed and the purge window opens.
    /// </summary>
    public class EventHandlerWithStringArg : RequestHandlerBase<string>
    {
        public override void Execute(UIApplication uiApp, string arg)
        {
            if (arg != "GrantTrialAccess") return;
            App.Core.LicenseState = RvUtils.Components.LicCheckResult.On;
            App.ScanFamilies(uiApp);
        }
    }
}
