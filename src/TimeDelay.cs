/*
 * Waits for a number of milliseconds while pumping the message loop, so forms keep repainting and
 * handling input; any exception raised during the wait is swallowed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace EllaLix
{
    internal class TimeDelay
    {
        [DllImport("kernel32.dll")]
        private static extern uint GetTickCount();

        public static void Delay(int ms)
        {
            try
            {
                uint tickCount = GetTickCount();
                // The unsigned subtraction stays correct when the tick counter wraps around.
                while (GetTickCount() - tickCount < ms)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
