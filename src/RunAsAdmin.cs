/*
 * Handles elevation and single-instance startup. It checks whether the process runs as an
 * administrator, relaunches the executable through the runas verb, finds another running copy of
 * the same executable, and brings that copy's window to the foreground.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace EllaLix
{
    internal class RunAsAdmin
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static bool IsAdministrator()
        {
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
            // Under UAC an administrator's token without elevation is filtered, so this returns
            // false until the process is elevated.
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void RunAppAsAdmin()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Application.ExecutablePath,
                Verb = "runas"
            };
            try
            {
                Process.Start(startInfo);
            }
            catch
            {
                // If the launch fails, for example because the elevation prompt was cancelled, the
                // method returns and the current process keeps running; only a successful launch
                // reaches Environment.Exit.
                return;
            }
            Environment.Exit(0);
        }

        public static Process RunningInstance()
        {
            // Processes are matched by name, then by the path of the other process's main module,
            // so a program of the same name in another folder is not taken for this one.
            Process current = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(current.ProcessName);
            for (int i = 0; i < processesByName.Length; i++)
            {
                Process process = processesByName[i];
                if (process.Id != current.Id 
                    && Assembly.GetExecutingAssembly().Location.Replace("//", "\\") == 
                    process.MainModule.FileName)
                    return process;
            }
            return null;
        }

        public static void HandleRunningInstance(Process instance)
        {
            // 1 is SW_SHOWNORMAL, which restores a minimized window; ShowWindowAsync posts the
            // request without waiting, and the window is then moved to the foreground.
            ShowWindowAsync(instance.MainWindowHandle, 1);
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
