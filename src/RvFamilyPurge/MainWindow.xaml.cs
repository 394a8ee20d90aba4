/*
 * WPF window that lists families bound to App.Data.FamModel, lets the user tick families and
 * choose whether to dismiss warnings and errors, then starts the purge. On purge, the checkbox
 * choices are copied into App.Data.MainModel, where FailureProcessor reads them, action is set,
 * App.wpfEventHandler is raised with this window and the window closes. The checkbox and button
 * handlers push one checked state across a set of rows. App.SelectionSyncing serves as a
 * re-entrancy guard, because each IsChecked write can fire these same handlers again.
 */
using Autodesk.Revit.UI;
using RvFamilyPurge.Components;
using RvFamilyPurge.Windows;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RvFamilyPurge
{
    public partial class MainWindow : Window
    {
        private EventHandlerWithStringArg _mExternalMethodStringArg;
        private EventHandlerWithWpfArg _mExternalMethodWpfArg;
        /// <summary>
        /// Set to "Purge" just before this window is handed to App.wpfEventHandler.Raise.
        /// </summary>
        public String action;

        public MainWindow(UIApplication uiApp, EventHandlerWithStringArg evExternalMethodStringArg, EventHandlerWithWpfArg eExternalMethodWpfArg)
        {
            InitializeComponent();
            this._mExternalMethodStringArg = evExternalMethodStringArg;
            this._mExternalMethodWpfArg = eExternalMethodWpfArg;
            // Only the family grid is bound to the model. The warning and error checkboxes are
            // read directly when Purge is clicked.
            famGrid.DataContext = App.Data.FamModel;
        }

        private void aboutImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FormAbout frmAbout = new FormAbout();
            frmAbout.Owner = this;
            frmAbout.ShowDialog();
        }

        private void youtubeImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.youtube.com/channel/CHANNEL_ID");
        }

        private void purgeButton_Click(object sender, RoutedEventArgs e)
        {
            int checkedCount = App.Data.FamModel.AllChecked.Count;
            if (checkedCount == 0)
            {
                string msg = "Please select at least one family.";
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Above 50 checked families the user must confirm. Answering No returns with the
                // window still open and nothing raised, so at most 50 families purge without a
                // prompt.
                if (checkedCount > 50)
                {
                    string msg = "This process can take a long time. You should save or sync your model before continue. Have you done that?";
                    MessageBoxResult result = MessageBox.Show(msg, "", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (result == MessageBoxResult.No) return;
                }
                // These must be set before Raise so the failure processor sees this run's choices
                // rather than stale ones.
                App.Data.MainModel.DismissWarnings = warningCheckbox.IsChecked == true;
                App.Data.MainModel.DismissErrors = errorCheckbox.IsChecked == true;
                action = "Purge";
                App.wpfEventHandler.Raise(this);

                Close();
            }
        }

        /// <summary>
        /// Handler to ensure right-clicked checkbox still acts upon all selected rows
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (App.SelectionSyncing) return;
            SafeCheckBoxes(App.Data.FamModel.AllSelected, true);
        }

        /// <summary>
        /// Handler to ensure right-clicked checkbox still acts upon all selected rows
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (App.SelectionSyncing) return;
            SafeCheckBoxes(App.Data.FamModel.AllSelected, false);
        }



        private void selectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.SelectionSyncing) return;
            SafeCheckBoxes(App.Data.FamModel.FamCollection, false);
        }

        private void selectAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.SelectionSyncing) return;
            SafeCheckBoxes(App.Data.FamModel.FamCollection, true);
        }

        private void SafeCheckBoxes(ObservableCollection<DataModels.FamInfo> items, bool toCheck)
        {
            // Avoid infinite loop of Checkbox event <-> models 
            if (items.Count > 1) App.SelectionSyncing = true;
            // Each assignment can re-enter CheckBox_Checked or CheckBox_Unchecked. While the flag
            // is true those calls return at once instead of re-walking the selection.
            foreach (DataModels.FamInfo dc in items) dc.IsChecked = toCheck;
            // Reset after the loop whatever the count, so later user clicks are handled again.
            App.SelectionSyncing = false;
        }
    }
}
