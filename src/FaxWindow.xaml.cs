/*
 * Sets up a fax job when the window loads: it reads the printer's INI job file into the shared
 * GlobalTools and shows the page count. It then makes sure the user is logged on, showing
 * LogonWindow only when authenticate fails, and loads the address book. Send passes the same tools
 * to SendWindow and closes this window only when that dialog returns true.
 */
using System;
using System.Windows;

namespace GarreLor
{
    /// <summary>
    /// Interaction logic for FaxWindow.xaml
    /// </summary>
    public partial class FaxWindow : Window
    {
        private GlobalTools tools;

        public FaxWindow(ref GlobalTools toolsParam)
        {
            tools = toolsParam;

            InitializeComponent();

            this.Loaded += new RoutedEventHandler(FaxWindow_Loaded);
        }

        void FaxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed parse only warns the user and does not stop the load, so logon still
                // goes ahead with TiffFiles possibly null.
                if (!tools.parseINIFile(Application.Current.Properties["PrinterINIPath"].ToString()))
                {
                    MessageBox.Show("The printed pages could not be read.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // A null TiffFiles shows 0 pages rather than throwing.
                lblPages.Content = (tools.TiffFiles == null) ? 0 : tools.TiffFiles.Count;

                if (!tools.authenticate())
                {
                    LogonWindow lw = new LogonWindow(ref tools);
                    lw.Owner = this;
                    bool? lwReturn = lw.ShowDialog();
                    // WPF gives false when the logon window is closed without setting
                    // DialogResult, so cancelling skips refreshData and leaves the address book
                    // unloaded.
                    if (lwReturn == false)
                    {
                        return;
                    }
                }

                // This is reached only after authenticate has succeeded, here or in LogonWindow,
                // because refreshData reads apiHandle.Value.
                tools.data.refreshData();
            }
            catch (Exception ex)
            {
                // This also catches a missing PrinterINIPath property, whose null ToString call
                // throws, and any service failure.
                MessageBox.Show(ex.Message, "FaxWindow_Loaded Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            SendWindow sw = new SendWindow(ref tools);
            sw.Owner = this;
            if (sw.ShowDialog() == true)
            {
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
