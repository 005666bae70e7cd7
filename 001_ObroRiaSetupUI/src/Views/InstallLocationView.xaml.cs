/*
 * Code-behind for the install-location page. It moves back to the agreement page, starts the
 * install and shows the progress page, or lets the user pick a target folder. Every handler reads
 * the view model from DataContext, so each one assumes that DataContext holds a MainViewModel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObroRia.Setup.UI.Assets;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for InstallLocationView.xaml
    /// </summary>
    public partial class InstallLocationView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public InstallLocationView()
        {
            InitializeComponent();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.Shell.Navigate<InstallAgreeView>();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            // The install is started before navigating, so the progress page appears only once the
            // view model's install is under way.
            ViewModel.Install();
            Bootstrapper.Shell.Navigate<InstallProgressView>();
            
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the engine's ProgramFiles6432Folder string variable.
            dlg.SelectedPath = Bootstrapper.Current.Engine.StringVariables["ProgramFiles6432Folder"];
            // The dialog result is compared by name, so only the "OK" result applies the chosen
            // folder.
            if (dlg.ShowDialog().ToString() == "OK")
            {
                string selectedPath = dlg.SelectedPath;
                // The check is on the last path segment and ignores case. For example, "D:\Apps"
                // becomes "D:\Apps\ObroRia", while "D:\Apps\obroria" is kept unchanged.
                string last = selectedPath.Split('\\').Last();
                if (last.ToLower() != "obroria")
                {
                    selectedPath += "\\ObroRia";
                }
                ViewModel.InstallPath = selectedPath;
            }
        }
    }
}
