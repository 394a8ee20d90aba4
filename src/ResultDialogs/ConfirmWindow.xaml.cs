/*
 * Modal confirmation dialog whose OK button sets DialogResult to true and closes it, so ShowDialog
 * returns true only after OK.
 */
using System.Windows;


namespace ResultDialogs
{
    /// <summary>
    /// Interaction logic for ConfirmWindow.xaml
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow()
        {
            InitializeComponent();
        }

        private void btn_Ok_Click(object a, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
