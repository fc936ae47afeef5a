/*
 * Makes the named printer the Windows default through SetDefaultPrinter in winspool.drv;
 * ChangePrinterSetting does not look at the bool it returns.
 */
using System.Runtime.InteropServices;

namespace GarreLor
{
    /// <summary>
    /// Windows printer settings
    /// </summary>
    public class PrinterSettings
    {
        #region winspool.drv
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDefaultPrinter(string name);
        #endregion winspool.drv

        public void ChangePrinterSetting(string printerName)
        {
            SetDefaultPrinter(printerName);
        }
    }
}
