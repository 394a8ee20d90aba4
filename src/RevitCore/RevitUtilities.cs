using System;
using System.Globalization;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using PurgeTypes;
using RvFamilyPurge;
using RvFamilyPurge.Components;
using RvFamilyPurge.Windows;
using PurgeViews;
using LicenseState = RvUtils.Components.LicCheckResult;

namespace RevitCore
{
    /// <summary>
    /// OnStartup creates this once; EntryCommand and the jobs keep Revit's current application and
    /// document on it.
    /// </summary>
    public class RevitUtilities
    {
        private static ProgressDialog _progress;

        /// <summary>
        /// The panel path, the version and the three hidden strings are taken as OnStartup gives
        /// them; nothing reads them here.
        /// </summary>
        public RevitUtilities(string panelPath, string appName, Version version, string a, string b, string c)
        {
            AppName = appName;
            RevitVersion = Utils.GetIntendedRevitVersion();
            Addin = new AddinInfo(appName);
            ErrorReporter = new ErrorReporter(this);
        }

        public UIControlledApplication UiControlledApplication { get; set; }
        public ControlledApplication ControlledApplication { get; set; }
        public UIApplication UiApplication { get; set; }
        public UIDocument UiDocument { get; set; }
        public Autodesk.Revit.ApplicationServices.Application RevitApplication { get; set; }
        public Document ActiveDocument { get; set; }
        public string AppName { get; }
        public string RegKeyName { get; set; }
        /// <summary>
        /// The Revit version the add-in is built for; EntryCommand compares it with Revit's.
        /// </summary>
        public string RevitVersion { get; }
        public LicenseState LicenseState { get; set; }
        public WorkflowState WorkflowState { get; set; }
        public AddinInfo Addin { get; }
        public ErrorReporter ErrorReporter { get; }

        /// <summary>
        /// The one shared progress dialog; a new one is made once the last one was closed.
        /// </summary>
        public static ProgressDialog GetProgressDialog()
        {
            if (_progress == null || _progress.IsClosed) _progress = new ProgressDialog();
            return _progress;
        }

        public void ShowWindow(Window window, bool modal)
        {
            if (modal) window.ShowDialog();
            else window.Show();
        }

        /// <summary>
        /// Stores the window's position and size under RegKeyName, by window type.
        /// </summary>
        public void SaveWindowPlacement(Window window)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyName + "\\" + window.GetType().Name))
            {
                key.SetValue(nameof(window.Left), window.Left.ToString(CultureInfo.InvariantCulture));
                key.SetValue(nameof(window.Top), window.Top.ToString(CultureInfo.InvariantCulture));
                key.SetValue(nameof(window.Width), window.Width.ToString(CultureInfo.InvariantCulture));
                key.SetValue(nameof(window.Height), window.Height.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Puts the window where SaveWindowPlacement left it; nothing happens when none is stored.
        /// </summary>
        public void RestoreWindowPlacement(Window window)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyName + "\\" + window.GetType().Name))
            {
                if (key == null) return;
                window.Left = double.Parse((string)key.GetValue(nameof(window.Left)), CultureInfo.InvariantCulture);
                window.Top = double.Parse((string)key.GetValue(nameof(window.Top)), CultureInfo.InvariantCulture);
                window.Width = double.Parse((string)key.GetValue(nameof(window.Width)), CultureInfo.InvariantCulture);
                window.Height = double.Parse((string)key.GetValue(nameof(window.Height)), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Asks the licence server. Only its yes sets the state to On here; a first run shows the
        /// welcome form and any other answer the activation form, and both grant access through
        /// App.GrantAccess or the trial event once the server accepted.
        /// </summary>
        public void CheckLicense()
        {
            LicCheckResult result = WebLicenceCheck.Verify(RvFamilyPurge.App.intendedVersion);
            if (result == LicCheckResult.Valid) LicenseState = LicenseState.On;
            else if (result == LicCheckResult.FirstRun) ShowWindow(new FormWelcome(UiApplication), true);
            else ShowWindow(new FormActivation(UiApplication, result), true);
        }
    }
}
