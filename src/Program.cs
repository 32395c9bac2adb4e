/*
 * Startup entry point. It checks the registry for a USB-serial driver and offers a bundled
 * installer when the driver is missing, then makes sure the program runs elevated and as a single
 * instance before it opens FrmMain. Declining the first driver dialog ends the program, and so
 * does a completed installation, after which the program has to be started again.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace EllaLix
{
    static class Program
    {
        /// <summary>
        /// 检查系统是否已安装CH340驱动
        /// </summary>
        /// <returns>如果已安装返回true，否则返回false</returns>
        static bool IsCH340DriverInstalled()
        {
            // Returns true at the first sign of the driver: either one of the listed service keys
            // has a Start value, or a serial-port class entry has a provider or description
            // containing one of the listed names. Any registry error, such as denied read access,
            // gives false.
            try
            {
                // 检查多个可能的驱动注册位置
                string[] driverPaths = new string[]
                {
                    @"SYSTEM\CurrentControlSet\Services\CH341",
                    @"SYSTEM\CurrentControlSet\Services\CH340",
                    @"SYSTEM\CurrentControlSet\Services\com.wch.ch34xser.driver",
                    @"SYSTEM\CurrentControlSet\Services\wch.usbserial"
                };
                
                foreach (string driverPath in driverPaths)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(driverPath))
                    {
                        if (key != null)
                        {
                            // 检查Start值是否存在
                            object startType = key.GetValue("Start");
                            // A service key on its own is not enough; the Start value must also be
                            // present for the driver to count as registered.
                            if (startType != null)
                            {
                                // 驱动已注册，认为已安装
                                return true;
                            }
                        }
                    }
                }
                
                // 额外检查：遍历串口设备类，查找CH340设备的驱动信息
                using (RegistryKey usbDevicesKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4D36E978-E325-11CE-BFC1-08002BE10318}"))
                {
                    if (usbDevicesKey != null)
                    {
                        string[] deviceClasses = usbDevicesKey.GetSubKeyNames();
                        // Each subkey is one installed port driver entry. A subkey that cannot be
                        // opened, or that lacks the values, yields empty strings through ?. and
                        // ??, and these match nothing; the Contains checks are case-sensitive.
                        foreach (string deviceClass in deviceClasses)
                        {
                            using (RegistryKey classKey = usbDevicesKey.OpenSubKey(deviceClass))
                            {
                                string driverProvider = classKey?.GetValue("ProviderName")?.ToString() ?? "";
                                string driverDesc = classKey?.GetValue("DriverDesc")?.ToString() ?? "";
                                
                                // 检查是否是WCH的驱动
                                if (driverProvider.Contains("WCH") || driverDesc.Contains("CH340") || driverDesc.Contains("CH341"))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                
                return false;
            }
            catch
            {
                // 如果无法访问注册表，保守地认为未安装
                return false;
            }
        }

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 启动时检查驱动是否已安装
            if (!IsCH340DriverInstalled())
            {
                using (FrmDriverNotFound frmDriverNotFound = new FrmDriverNotFound())
                {
                    // Any result other than Yes, including closing the dialog, ends the program
                    // here.
                    if (frmDriverNotFound.ShowDialog() != DialogResult.Yes)
                    {
                        return;
                    }

                    try
                    {
                        // 检查驱动文件是否存在
                        string driverDir = Path.Combine(Application.StartupPath, "driver");
                        // The installer is expected at SETUP.EXE inside a driver folder next to
                        // the executable.
                        string driverInstaller = Path.Combine(driverDir, "SETUP.EXE");

                        if (!File.Exists(driverInstaller))
                        {
                            MessageBox.Show("未找到驱动安装程序，请手动安装驱动。", "错误", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // 安装前弹窗说明需要管理员权限和点击安装
                        using (FrmDriverInstallation frmDriverInstallation = new FrmDriverInstallation())
                        {
                            // If this dialog returns anything other than OK, control leaves both
                            // using blocks and goes on to the elevation check without installing
                            // anything.
                            if (frmDriverInstallation.ShowDialog() == DialogResult.OK)
                            {
                                // 启动驱动安装程序（需要管理员权限）
                                System.Diagnostics.Process.Start(driverInstaller).WaitForExit();
                                // The notice asks to connect the adapter and open the program again.
                                using (FrmDriverInstallTip frmDriverInstallTip = new FrmDriverInstallTip())
                                {
                                    frmDriverInstallTip.ShowDialog();
                                }
                                // The process ends here after the installer has exited and the tip
                                // has been closed, and the next start repeats the driver check.
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception raised while locating or starting the installer ends up
                        // here and ends the program.
                        MessageBox.Show("启动驱动安装程序失败，请手动安装。\n\n错误信息：" + ex.Message, "错误", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            // A process without elevation relaunches itself with the runas verb. The elevated copy
            // runs Main again from the driver check onward, so RunApp is reached only in an
            // elevated process.
            if (RunAsAdmin.IsAdministrator())
            {
                RunApp();
                return;
            }
            RunAsAdmin.RunAppAsAdmin();
        }

        private static void RunApp()
        {
            // If another copy of the same executable is already running, its window is brought
            // forward and this process ends without opening a form.
            System.Diagnostics.Process process = RunAsAdmin.RunningInstance();
            if (process == null)
            {
                Application.Run(new FrmMain());
                return;
            }
            RunAsAdmin.HandleRunningInstance(process);
        }
    }
}
