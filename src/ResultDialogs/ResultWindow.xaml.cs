/*
 * Shows a list of families: the constructor wraps the given FamInfo list in a ResultViewModel as
 * the data context, and the close button only closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using RvFamilyPurge.DataModels;
using RvFamilyPurge.ViewModels;
using App.Strings;
using System.Windows.Controls;


namespace ResultDialogs
{
    /// <summary>
    /// Window ResultWindow
    /// </summary>
    public partial class ResultWindow : Window
    {
        /// <summary>
        /// Window Constructor
        /// </summary>
        public ResultWindow(List<FamInfo> list)
        {
            InitializeComponent();
            DataContext = new ResultViewModel(list);
        }

        private void BtnCloseClick(object a, RoutedEventArgs e)
        {
            Close();
        }
    }
}
