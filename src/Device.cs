/*
 * Holds serial settings shared across the program and fills them from ConfigurationFiles\SETUP.INI
 * under root_dir, which must be set before Get_Device_Info is called.
 */
using System.IO.Ports;


namespace EllaLix
{
    class Device
    {
        public static string root_dir = "";

        public static string connectPortName = "";
        public static int baudRate = 921600;
        public static string[] portList;

        public static string uart_recv_data = "";

        public static void Get_Device_Info()
        {
            string fileName = Device.root_dir + "\\ConfigurationFiles\\SETUP.INI";

            // With FIXED_PORT equal to "1" only the configured port is offered; otherwise every
            // port the system reports.
            if (IniHelper.ReadString(fileName, "SETUP", "FIXED_PORT", "") == "1")
            {
                string portName = IniHelper.ReadString(fileName, "SETUP", "PORT_NAME", "");

                portList = new string[1] { portName };
            }
            else
            {
                portList = SerialPort.GetPortNames();
            }

            int readBaudrate = IniHelper.ReadInt(fileName, "SETUP", "BAUD_RATE", "");
            // A baud rate read as 0 falls back to 921600.
            baudRate = readBaudrate == 0 ? 921600 : readBaudrate;
        }


    }
}
