/*
 * Starts the program. It loads the settings; if that fails, it writes a settings file from the
 * current field values and reads it once more. It then picks a window from the command line. With
 * no arguments the main window opens. A first argument of setprinterdefault changes a printer
 * setting and exits. Any other first argument is stored under PrinterINIPath in the application
 * properties, and the fax window opens. Both windows share the one tools instance, and on exit its
 * TIFF list locates a folder whose .tif files are deleted.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;

namespace GarreLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        private GlobalTools tools;
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            tools = new GlobalTools();

            try
            {
                #region Get Settings
                // The failed first read has already set the application-data folder that
                // writeXMLSettingsFile builds its path from, so the read, write, read order
                // matters.
                if (!tools.readSettings())
                {
                    tools.writeXMLSettingsFile();
                    if (!tools.readSettings())
                    {
                        MessageBox.Show("readSettings error after creatingXML");
                    }
                }
                #endregion
                

                #region Options Check
                if ((e.Args != null) && (e.Args.Count() > 0))
                {
                    // call with ini parameter
                    if (e.Args[0].ToLower() == "setprinterdefault")
                    {
                        PrinterSettings ps = new PrinterSettings();
                        ps.ChangePrinterSetting("DRAVITIX Printer");
                        Application.Current.Shutdown();
                        return;
                    }

                    this.Properties["PrinterINIPath"] = e.Args[0];

                    FaxWindow fw = new FaxWindow(ref tools);
                    // With OnMainWindowClose, closing the window assigned as MainWindow ends the
                    // application even if other windows are still open.
                    Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    Application.Current.MainWindow = fw;
                    fw.Show();
                }
                else
                {
                    MainWindow mw = new MainWindow(ref tools);
                    Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    Application.Current.MainWindow = mw;
                    mw.Show();
                }
                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show("The GarreLor Application encountered an error. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Exit code 1 marks a failed startup.
                Application.Current.Shutdown(1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            try
            {
                //Remove any temporary files that the app created
                if (tools.TiffFiles != null)
                {
                    // Only the folder of the first listed path is used, and every .tif in that
                    // folder is deleted, whether listed or not.
                    var fi = new FileInfo(tools.TiffFiles[0]);
                    var list = System.IO.Directory.GetFiles(fi.DirectoryName, "*.tif");
                    foreach (var file in list)
                    {
                        try
                        {
                            // Each path is logged first, and a failed delete is ignored so the
                            // remaining files are still tried.
                            tools.log(file);
                            System.IO.File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception ex)
            {
                tools.log(string.Format("Application:OnExit(): {0}", ex.Message));
            }
        }
    }
}
