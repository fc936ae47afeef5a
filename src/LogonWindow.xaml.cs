/*
 * Logs the user on. It fills in the saved user id, stores the id and the derived auth string in
 * the shared GlobalTools, and asks the service to authenticate. Only on success does it save the
 * settings and close with DialogResult true, which FaxWindow waits for.
 */
using System;
using System.Windows;

namespace GarreLor
{
    /// <summary>
    /// Interaction logic for LogonWindow.xaml
    /// </summary>
    public partial class LogonWindow : Window
    {
        private GlobalTools tools;

        public LogonWindow(ref GlobalTools toolsParam)
        {
            tools = toolsParam;

            InitializeComponent();

            tbUserId.Text = tools.settingUserId;
            tbUserId.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tools.settingUserId = tbUserId.Text;
                // Only the string derived by GetAuthString is kept, never the typed password; the
                // tests expect it not to change with the password's letter case.
                tools.settingUserAuth = tools.GetAuthString(pbPassword.Password);

                if (!tools.authenticate())
                {
                    MessageBox.Show("The user id or password is not correct.", "Log On Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Returning leaves the window open for another try, and nothing is saved.
                    return;
                }

                // Settings are saved before DialogResult is set, because setting DialogResult
                // closes the window.
                tools.writeXMLSettingsFile();
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "btnOK_Click Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
