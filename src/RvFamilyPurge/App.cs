/*
 * Revit add-in entry point that keeps the state shared by every window and command in static
 * fields: Core, the shared AppData, the event handlers, licence values and the open window.
 * OnStartup builds Core from assembly details and localized strings, creates the handlers and adds
 * a ribbon button bound to this assembly, and OnShutdown removes the embedded add-in.
 * ScanFamilies, called by EntryCommand, collects the document's families into Data while keeping
 * earlier check marks and cleaned flags. It opens a PurgeWindow unless one is already open.
 * Startup and shutdown errors are reported and returned as Result.Failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using App.Strings;
using RvFamilyPurge.Components;
using RvFamilyPurge.DataModels;
using RvFamilyPurge.CleanupExtensions;
using FamilyPurge;
using PurgeTypes;
using PurgeViews;
using RevitConversions;
using RevitCore;


namespace RvFamilyPurge
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class App : IExternalApplication
    {
        // Later uses
        public static AppData Data;

        // Variables
        public static RevitUtilities Core;

        public static FamilyPurgeExternalHandler Navigator;
        public static EventHandlerWithStringArg stringEventHandler;
        public static EventHandlerWithWpfArg wpfEventHandler;

        // Licence
        public static string subscrId;
        public static bool licBorrowed;
        public static bool licConnectFailed;
        public static string newHardwareId;
        public static string intendedVersion => Utils.GetIntendedRevitVersion();
        public static string productFamily => Core.AppName;
        /// <summary>
        /// Recomputed on each read by joining Core.AppName and intendedVersion with no separator.
        /// Like productFamily, it requires Core, which is set in OnStartup.
        /// </summary>
        public static string fullAppName => Core.AppName + intendedVersion;
        /// <summary>
        /// Each read goes through LicenceFolder, which creates the folder if it is missing;
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public static string licFilePath => Path.Combine(LicenceFolder, "license.txt");
        public static string licBorrowedFilePath => Path.Combine(LicenceFolder, "borrowed.txt");

        /// <summary>
        /// The add-in's folder under the user's application data, made when first asked for.
        /// </summary>
        private static string LicenceFolder => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Core.AppName)).FullName;

        // open view window
        public static PurgeWindow OpenWindow;
        /// <summary>
        /// Raised by PurgeWindow.MarkFamCheckAll during bulk check changes; the window's checkbox
        /// handlers return while it is set.
        /// </summary>
        public static bool SelectionSyncing;
        /// <summary>
        /// PurgeWindow sets this to Cancel when it sends a request, and on load shows a message
        /// when it is Wrong or Off.
        /// </summary>
        public static PendingAction Pending;
        
        // Executed on startup
        public Result OnStartup(UIControlledApplication a)
        {
            try
            {
                // Obtain Information
                string f = Assembly.GetExecutingAssembly().Location;
                string g = Path.GetFileNameWithoutExtension(f);
                string h = NameNormalizer.GetRibbonPanelPath(Assembly.GetExecutingAssembly());
                Version i = Assembly.GetExecutingAssembly().GetName().Version;
                string j = LocalizedStrings.GetString0();
                string k = LocalizedStrings.GetString1();
                string l = LocalizedStrings.GetString2();
                // RegKeyName, the embedded add-in path and the ribbon panel all come from Core, so
                // it must be created before them.
                Core = new RevitUtilities(h, g, i, j, k, l);
                Core.UiControlledApplication = a;
                Core.ControlledApplication = a.ControlledApplication;
                Core.RegKeyName = Core.Addin.GetRegKeyName();
                Core.Addin.BuildEmbeddedAddinPath();
                Navigator = new FamilyPurgeExternalHandler();
                stringEventHandler = new EventHandlerWithStringArg();
                wpfEventHandler = new EventHandlerWithWpfArg();
                
                // Set-up Ribbon display
                RibbonPanel rp = Core.Addin.AddRibbonPanel(a);
                // The button points at this assembly's file f, and the fourth argument names the
                // command class it runs.
                PushButtonData pbd = new PushButtonData(
                    LocalizedStrings.GetString3(),
                    LocalizedStrings.GetString3(),
                    f,
                    LocalizedStrings.GetString4());

                var pb = rp.AddItem(pbd) as PushButton;
                pb.ToolTip = LocalizedStrings.GetString5();
                Uri uriImage = new Uri(LocalizedStrings.GetString6());
                pb.LargeImage = new BitmapImage(uriImage);
                Uri uriImage2 = new Uri(LocalizedStrings.GetString7());
                pb.Image = new BitmapImage(uriImage2);
                
                ContextualHelp ch = new ContextualHelp(
                    ContextualHelpType.Url,
                    LocalizedStrings.GetString8());
                pb.SetContextualHelp(ch);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any startup failure is reported and Result.Failed is returned instead of letting
                // the exception reach Revit.
                DocumentCleanupExtensions.ReportError(ex);
                return Result.Failed;
            }
        }

        // Executed when closed
        public Result OnShutdown(UIControlledApplication a)
        {
            try
            {
                // Removes the embedded add-in whose path OnStartup built.
                Core.Addin.DeleteEmbeddedAddin();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                DocumentCleanupExtensions.ReportError(ex);
                return Result.Failed;
            }
        }

        /// <summary>
        /// A licence form calls this once the server accepted the key: the key is kept and the
        /// session is licensed, so that EntryCommand goes on to open the window.
        /// </summary>
        public static void GrantAccess(string key)
        {
            subscrId = key;
            Utils.LogSubscrId(key);
            Core.LicenseState = RvUtils.Components.LicCheckResult.On;
        }

        public static void ScanFamilies(UIApplication a)
        {
            // Revit & Document
            UIDocument u = a?.ActiveUIDocument;
            Document d = u?.Document;
            // With no active UI document or document there is nothing to scan, and no window is
            // opened.
            if (d == null) return;
            Core.ActiveDocument = d;

            // Data class
            Core.RevitApplication = a.Application;
            // With a window already open the scan stops here, after the active document and
            // application have been updated.
            if (OpenWindow != null) return;

            // Active document key
            var docKey = Core.ActiveDocument.PathName;

            // Remember existing checkbox state to restore it
            var cleanedSnapshot = Data?.CleanedFamItems;
            // Both snapshots are taken before Data is updated below, so the new list can carry
            // over check marks by family name and cleaned flags. On the first run Data is null, so
            // every family starts unchecked and not cleaned. Only editable families that have a
            // category are collected.
            var prevCheckedNames = Data?.FamModel.AllChecked.Select(f => f.Name).ToList();

            // A family counts as Cleaned when a recorded item for the same document path has the
            // family's legalized name as its LegalName.
            var allFamilies = new FilteredElementCollector(Core.ActiveDocument)
                .OfClass(typeof(Family))
                .Select(e => (Family)e)
                .Where(f => f.IsEditable && f.FamilyCategory != null)
                .Select(f => new FamInfo
                {
                    Name      = f.Name,
                    Cleaned   = cleanedSnapshot != null &&
                                cleanedSnapshot.Any(a => a.DocKey == docKey &&
                                                         a.LegalName != null &&
                                                         a.LegalName == FamilyPurgeHelper.ReplaceInvalidFileNameChars(f.Name)),
                    CatName   = f.FamilyCategory.Name,
                    IsChecked = prevCheckedNames != null && prevCheckedNames.Contains(f.Name),
                    IdInt     = ElementIdConverter.GetId(f.Id),
                    DocKey    = f.Document?.PathName
                })
                .ToList();

            // The first scan creates Data; later scans hand the new list to the existing Data
            // through Update.
            if (Data == null) Data = new AppData(allFamilies);
            else              Data.Update(allFamilies);

            Data.Executed = false;
            // Stored in OpenWindow before it is shown; PurgeWindow clears it again when it closes.
            OpenWindow = new PurgeWindow();
            Core.ShowWindow(OpenWindow, false);
        }
    }
}
