/*
 * Window that lists the corrupt families it is given. It binds a ResultViewModel built from a List
 * copy of the collection and closes when OK is clicked.
 */
using RvFamilyPurge.DataModels;
using RvFamilyPurge.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace RvFamilyPurge.Windows
{
    public partial class ResultForm : Window
    {
        public ResultForm(ObservableCollection<FamInfo> corruptFams)
        {
            InitializeComponent();
            DataContext = new ResultViewModel(new System.Collections.Generic.List<FamInfo>(corruptFams));
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
