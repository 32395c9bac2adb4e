/*
 * Opens whatever a key in the SETUP section of SETUP.INI points to. Values starting with http: or
 * https:, in any letter case, go straight to Process.Start. Any other value is taken as a path
 * under Device.root_dir and started only if that file exists. Errors appear in a message box and
 * are not thrown.
 */
using System;
using System.Windows.Forms;

namespace EllaLix
{
    internal class URL
    {
        public static void OpenUrl(string urlName)
        {
            // The value comes from the SETUP section of SETUP.INI. A missing key yields "" and
            // nothing is opened.
            string urlValue = IniHelper.ReadString(Device.root_dir + "\\ConfigurationFiles\\SETUP.INI", "SETUP", urlName, "");

            try
            {
                if (urlValue == "")
                {
                    return;
                }
                if (urlValue.ToLower().StartsWith("http:") || urlValue.ToLower().StartsWith("https:"))
                {
                    System.Diagnostics.Process.Start(urlValue);
                }
                else if (System.IO.File.Exists(Device.root_dir + "\\" + urlValue))
                {
                    System.Diagnostics.Process.Start(Device.root_dir + "\\" + urlValue);
                }

            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // Only a Win32Exception with this one error code is shown; any other
                // Win32Exception is swallowed silently.
                if (noBrowser.ErrorCode == -2147467259)
                {
                    MessageBox.Show(noBrowser.Message);
                }
            }
            catch (Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }
    }
}
