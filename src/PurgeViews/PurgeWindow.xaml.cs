/*
 * Main add-in window that binds to the shared App.Data models and lets the user check families or
 * list folders. It then either hands a request string to App.Navigator and closes, or saves and
 * loads the data through a file. Bulk check changes go through MarkFamCheckAll, which raises
 * App.SelectionSyncing so that the checkbox handlers ignore events raised during its own loop. On
 * close it releases the resource keyed by Core.RegKeyName, stores sorting and placement, and
 * clears App.OpenWindow so that another window can be opened. On load it shows a message for the
 * outcome recorded in App.Pending.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using App.Strings;
using Microsoft.Win32;
using FamilyPurge;
using PurgeTypes;
using RvFamilyPurge.DataModels;


namespace PurgeViews
{
    public partial class PurgeWindow : Window
    {
        public PurgeWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it assigns a DataContext to FamilyGrid, a
            // control that InitializeComponent creates.
            RefreshDataContext();
        }

        private void Btn_Execute_Click(object a, RoutedEventArgs b)
        {
            // check if no Elements are selected
            int count = RvFamilyPurge.App.Data.FamModel.AllChecked.Count;
            // With nothing checked there is nothing to send, so the user is told and the window
            // stays open.
            if (count == 0)
            {
                string r_message = LocalizedStrings.GetString11();
                MessageBox.Show(r_message, LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // give advise when more than 50 cleanings
            if (count > 50)
            {
                // Above 50 checked families the user must confirm with Yes, and No leaves the
                // window open with the selection unchanged. Exactly 50 passes without asking.
                string r_message = LocalizedStrings.GetString13();
                MessageBoxResult mbResult = MessageBox.Show(r_message, LocalizedStrings.GetString12(),
                    MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (mbResult == MessageBoxResult.No) return;
            }

            // Resets the pending outcome, hands a request string to Navigator, clears Executed and
            // records tab 0. The folder purge handler below does the same with its own string and
            // tab 1.
            RvFamilyPurge.App.Pending = PendingAction.Cancel;
            RvFamilyPurge.App.Navigator.Raise(LocalizedStrings.GetString14());
            RvFamilyPurge.App.Data.Executed = false;
            RvFamilyPurge.App.Data.MainModel.ActiveTabIndex = 0;
            Close();
        }

        private void Btn_Purge_Click(object a, RoutedEventArgs b)
        {
            // The folder purge needs at least one entry in FoldersToPurge; an empty list only
            // shows a message.
            if (!RvFamilyPurge.App.Data.MainModel.FoldersToPurge.Any())
            {
                string r_message = LocalizedStrings.GetString15();
                MessageBox.Show(r_message, LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            RvFamilyPurge.App.Pending = PendingAction.Cancel;
            RvFamilyPurge.App.Navigator.Raise(LocalizedStrings.GetString16());
            RvFamilyPurge.App.Data.Executed = false;
            RvFamilyPurge.App.Data.MainModel.ActiveTabIndex = 1;
            Close();
        }

        // Event functions allFamsSelected
        private void Selected_Checked(object a, RoutedEventArgs b)
        {
            // Returns while MarkFamCheckAll is looping, so that events raised during one bulk
            // update do not start another.
            if (RvFamilyPurge.App.SelectionSyncing) return;
            MarkFamCheckAll(RvFamilyPurge.App.Data.FamModel.FamCollection, true);
        }

        private void Selected_Unchecked(object a, RoutedEventArgs b)
        {
            if (RvFamilyPurge.App.SelectionSyncing) return;
            MarkFamCheckAll(RvFamilyPurge.App.Data.FamModel.FamCollection, false);
        }

        private void export_data_Click(object a, RoutedEventArgs b)
        {
            // Uses the same default name and filter as the import dialog below, so an exported
            // file is offered again on import.
            SaveFileDialog sfd = new SaveFileDialog
            {
                FileName = LocalizedStrings.GetString17(), Filter = LocalizedStrings.GetString18()
            };
            // ShowDialog returns a nullable bool, and only true means a file was chosen, so
            // cancelling does nothing.
            if (sfd.ShowDialog() == true)
            {
                RvFamilyPurge.App.Data.Save(sfd.FileName);
            }
        }

        private void Import_export_data_Click(object a, RoutedEventArgs b)
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                FileName = LocalizedStrings.GetString17(), Filter = LocalizedStrings.GetString18()
            };
            if (ofd.ShowDialog() == true)
            {
                AppData appData = AppData.Load(ofd.FileName);
                // Load returns null for a file it cannot read, and the current data then stays in
                // place.
                if (appData == null)
                {
                    string r_message = LocalizedStrings.GetString19();
                    MessageBox.Show(r_message, LocalizedStrings.GetString20(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // The loaded object replaces the shared App.Data, so RefreshDataContext must
                    // run afterwards or the window keeps showing the old models.
                    RvFamilyPurge.App.Data = appData;
                    RvFamilyPurge.App.Data.RefreshFromImport();
                    RefreshDataContext();
                }
            }
            
            // Runs whether or not a file was chosen or loaded, and refreshes family ids against
            // the active document.
            SelectedFamilyPurgeJob.RefreshFamilyIds(RvFamilyPurge.App.Core.ActiveDocument);
        }

        private void RefreshDataContext()
        {
            DataContext = RvFamilyPurge.App.Data.MainModel;
            // Clearing first makes WPF rebind the grid even when FamModel is the same object as
            // before, since assigning an unchanged reference raises no change.
            FamilyGrid.DataContext = null;
            FamilyGrid.DataContext = RvFamilyPurge.App.Data.FamModel;
        }
        
        // Event functions UpdateStatusAllSelected
        private void All_Selected(object a, RoutedEventArgs b)
        {
            if (RvFamilyPurge.App.SelectionSyncing) return;
            // Acts on the AllSelected collection, unlike Selected_Checked, which covers all of
            // FamCollection.
            MarkFamCheckAll(RvFamilyPurge.App.Data.FamModel.AllSelected, true);
        }

        private void All_Selected_UnChecked(object a, RoutedEventArgs b)
        {
            if (RvFamilyPurge.App.SelectionSyncing) return;
            MarkFamCheckAll(RvFamilyPurge.App.Data.FamModel.AllSelected, false);
        }

        // Change status native Items 
        private void MarkFamCheckAll(ObservableCollection<FamInfo> items, bool status)
        {
            // The flag is raised only for two or more items, so with zero or one item the loop
            // runs with it off. It is set back to false afterwards in every case.
            if (items.Count > 1) RvFamilyPurge.App.SelectionSyncing = true;
            foreach (FamInfo item in items) item.IsChecked = status;
            RvFamilyPurge.App.SelectionSyncing = false;
        }

        // Window closing
        private void MainView_OnClosed(object a, System.EventArgs c)
        {
            // Runs on every close, before any message is shown.
            ResourceReleaser.Release(RvFamilyPurge.App.Core.RegKeyName);
            if (RvFamilyPurge.App.Data.Executed)
            {
                string r_message = LocalizedStrings.GetString21();
                MessageBox.Show(r_message, LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
                // Cleared after the message so that it is shown only once for each run.
                RvFamilyPurge.App.Data.Executed = false;
            }

            // ScanFamilies opens a new window only while OpenWindow is null, so this must run on
            // every close.
            RvFamilyPurge.App.OpenWindow = null;
        }

        private void MainView_OnClosing(object a, CancelEventArgs c)
        {
            // MainWindow
            SortDescription firstSortDsc = RvFamilyPurge.App.Data.FamModel.FamView.SortDescriptions.FirstOrDefault();
            // SortDescription is a struct, so with no sorting FirstOrDefault gives a default value
            // whose PropertyName is null. With a single sort, both properties get the same name.
            RvFamilyPurge.App.Data.SortProperty1 = firstSortDsc.PropertyName;
            SortDescription secondSortDsc = RvFamilyPurge.App.Data.FamModel.FamView.SortDescriptions.LastOrDefault();
            RvFamilyPurge.App.Data.SortProperty2 = secondSortDsc.PropertyName;
            // Saved while the window still has its size and position; OnSourceInitialized restores
            // it before the window is shown.
            RvFamilyPurge.App.Core.SaveWindowPlacement(this);
        }

        private void MainView_OnSourceInitialized(object a, System.EventArgs c)
        {
            RvFamilyPurge.App.Core.RestoreWindowPlacement(this);
        }

        // Show the outcome of a finished run
        private void MainView_OnLoaded(object a, RoutedEventArgs p)
        {
            string r_method = null;
            // Only Wrong and Off produce a message; any other value leaves r_method null.
            if (RvFamilyPurge.App.Pending == PendingAction.Wrong)
            {
                r_method = LocalizedStrings.GetString22();
            }
            else if (RvFamilyPurge.App.Pending == PendingAction.Off)
            {
                r_method = LocalizedStrings.GetString23();
            }

            // Reset before the early return so that the same outcome is not shown again on the
            // next load.
            RvFamilyPurge.App.Pending = PendingAction.Cancel;

            if (r_method == null) return;
            // Open a message box if necessarry
            MessageBox.Show(this, r_method);
            // Open the log file
            if (FamilyPurgeHelper.FailuresHandled)
            {
                // Opens the log file with a program named by a localized string, and any failure
                // to start it is ignored.
                try { Process.Start(LocalizedStrings.GetString24(), FamilyPurgeHelper.LogFilePath); } catch (Exception) { }
            }
        }

        // Executes if the hyperlink is clicked
        private void LinkedEc_RequestNavigate(object a, RequestNavigateEventArgs p)
        {
            ProcessLauncher.Open(p.Uri.ToString());
        }

        // Add folders to the list
        private void btn_AddFolder_Click(object a, RoutedEventArgs p)
        {
            string x = FolderPicker.Pick(LocalizedStrings.GetString25());
            // A null path means the picker was dismissed.
            if (x == null) return;
            RvFamilyPurge.App.Data.MainModel.FoldersToPurge.Add(x);
        }

        private void lbx_FoldersToPurge_SizeChanged(object a, SizeChangedEventArgs p)
        {
            ListView lv = a as ListView;
            GridView gView = lv.View as GridView;

            // Column 0 gets the list width less the scroll bar, 5 more, and the 30 kept for column
            // 1. For example, a width of 400 with a 17 scroll bar gives 400 - 17 - 5 - 30 = 348.
            var workingWidth = lv.ActualWidth - SystemParameters.VerticalScrollBarWidth - 5;
            int naarst = 1;
            
            //take into account vertical scrollbar
            workingWidth -= 30;

            gView.Columns[0].Width = workingWidth * naarst;
            // Column 1 keeps a fixed width of 30, matching the 30 subtracted above.
            gView.Columns[1].Width = 30;
        }

        private void btn_AddFam_Click(object a, RoutedEventArgs d)
        {
            string id = LocalizedStrings.GetString26();
            // Any exception from opening the target becomes a message instead of leaving the
            // handler.
            try { ProcessLauncher.Open(id); }
            catch (Exception) { MessageBox.Show(string.Format(LocalizedStrings.GetString27())); }
        }
    }
}
