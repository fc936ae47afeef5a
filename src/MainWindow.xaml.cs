/*
 * Main window shown when the program starts without arguments. Once it is loaded it signs in with
 * the stored credentials, and if no session handle results it shows the logon dialog. It then
 * fills the version, company and user id labels from the shared tools. Menu items sign in again,
 * check for a newer version and hand off to an updater, or exit; two clickable elements open web
 * pages through the shell.
 */
using System;
using System.Windows;
using System.Diagnostics;
using GarreLor.DravitixApi;

namespace GarreLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private GlobalTools tools;

        public MainWindow(ref GlobalTools toolsParam)
        {
            tools = toolsParam;

            InitializeComponent();

            // Sign-in runs on Loaded rather than in the constructor, so the window is already
            // shown when a logon dialog opens over it.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            authenticate();
        }

        private void authenticate()
        {
            tools.authenticate();

            if (!tools.apiHandle.HasValue)
            {
                LogonWindow lw = new LogonWindow(ref tools);
                bool? lwReturn = lw.ShowDialog();
                // Only an explicit false skips the label update; a true or null dialog result
                // still refreshes the labels.
                if (lwReturn == false)
                {
                    return;
                }
            }

            UpdateVars();
        }

        private void UpdateVars()
        {
            lblVersion.Content = GlobalTools.APPVERSION;

            // Without a user record, the company is blanked and the user id label reads Not
            // Authenticated.
            if (tools.DravitixUser == null)
            {
                lblCompany.Content = "";
                lblUserId.Content = "Not Authenticated";
            }
            else
            {
                lblCompany.Content = tools.DravitixUser.Company;
                lblUserId.Content = tools.DravitixUser.Id;
            }
        }

        private void mnExit_Click(object sender, RoutedEventArgs e)
        {
            CloseApp();
        }

        private void CloseApp()
        {
            Application.Current.Shutdown();
        }

        private void mnLogOn_Click(object sender, RoutedEventArgs e)
        {
            LogonWindow lw = new LogonWindow(ref tools);
            bool? lwReturn = lw.ShowDialog();
            // A result equal to true already has a value, so only a dialog closed with true
            // refreshes the labels.
            if ((lwReturn == true) && (lwReturn.HasValue))
            {
                UpdateVars();
            }
        }

        private void mnSoftwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool result;
            try
            {
                // A failed call shows its message and leaves the window as it was.
                result = tools.dravitix.AreSoftwareUpdatesAvailable("agent", GlobalTools.IAPPVERSION);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "mnSoftwareUpdate_Click Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!result)
            {
                MessageBox.Show("You are using the latest version.", "Up To Date", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBoxResult mbr = MessageBox.Show("A newer version of the software is available. Do you wish to upgrade now?", "Update Available", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbr != MessageBoxResult.Yes)
                {
                    return;
                }

                // Starts the updater by relative file name with a restart argument, then shuts
                // this instance down.
                Process.Start("GarreLorUpdater.exe", "restart");
                CloseApp();
            }
        }

        private void lblHyperlink_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string url = string.Format(@"https://www.faxportal.example/mclogon.aspx?id={0}&auth={1}", tools.settingUserId, tools.settingUserAuth);
            Process.Start(url);
        }

        private void image1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(@"http://www.faxportal.example");
        }
    }
}
