using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace RvFamilyPurge.Windows
{
    /// <summary>
    /// The add-in's name and version.
    /// </summary>
    public class FormAbout : Window
    {
        public FormAbout()
        {
            Title = App.Core.AppName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Margin = new Thickness(20),
                Text = App.Core.AppName + " " + Assembly.GetExecutingAssembly().GetName().Version
            };
        }
    }
}
