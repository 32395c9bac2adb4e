/*
 * Drives a serial link to a device: it finds the port the device answers on, then sends firmware
 * or an image in YMODEM-style frames. The connect methods probe each port and record the one that
 * answers in Device.connectPortName. Start and StartImageUpload later reopen that port, send a
 * one-byte trigger and run the transfer. Replies reach Uart_DataReceived, which appends the bytes
 * as hex text to receiveData. Each Write clears that text first, so Check_ACK and Check_C see only
 * what arrived after the last send. Outcomes, errors and progress go into the static Result fields
 * rather than being thrown.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace EllaLix
{
    public class UpdateProcess
    {
        #region  委托声明
        /// <summary>
        /// Raised only by UpdateProgressBarRandomly, synchronously on the thread running the
        /// upload, with values between that call's start and end.
        /// </summary>
        internal delegate void Delegate_Update_Progress_Value(int progressValue);
        internal event Delegate_Update_Progress_Value Update_Progress_Value;
        #endregion
        /// <summary>
        /// Wakes the device on the already open Uart by sending the ASCII text bbb and waiting for
        /// its prompt banner. It sends up to twice and polls five times at 500 ms after each send,
        /// so a silent device costs about 5 seconds. The port is closed on success and on failure
        /// alike; only the return value tells the caller whether the device answered.
        /// </summary>
        public bool SendBBBCommand()
        {
            // Needs a port opened earlier, for example by a connect method; nothing is reopened
            // here.
            if (Uart == null || !Uart.IsOpen)
            {
                MessageBox.Show("333");
                return false;
            }

            try
            {
                // Clear buffer before sending
                Uart.DiscardInBuffer();
                // Cleared under the lock shared with the receive handler, so stale bytes from
                // earlier traffic cannot satisfy the banner check.
                lock (receiveLock) receiveData = "";

                int maxRetryCount = 2; // Retry sending 'bbb' command up to 2 times
                bool awakenSuccess = false;
                // Retry sending 'bbb' command up to maxRetryCount times
                for (int retry = 0; retry < maxRetryCount; retry++)
                {
                    // Send 'bbb' command
                    byte[] bbbCommand = System.Text.Encoding.ASCII.GetBytes("bbb");
                    // Write also clears receiveData, so each retry matches only against the reply
                    // to this send.
                    Write(bbbCommand);
                    for (int j = 0; j < 5; j++)
                    {
                        TimeDelay.Delay(500);

                        // receiveData keeps growing until the next Write, so a banner split across
                        // several reads matches once both parts have arrived.
                        if (!string.IsNullOrEmpty(receiveData))
                        {
                            // Check for confirmation string indicating target device
                            string receivedString = HexStringToString(receiveData);

                            // Both the update prompt and the expected model tag must be present; a
                            // device reporting another model counts as not answering.
                            if (receivedString.Contains("waiting 1 to update MCU,2 to update SPI FLASH!") && receivedString.Contains("Model=SX304B"))
                            {
                                awakenSuccess = true;
                                break;
                            }
                        }
                    }
                    // If success, exit retry loop
                    if (awakenSuccess)
                    {
                        break;
                    }
                }

                if (awakenSuccess)
                {
                    Close_Uart();
                    return true;
                }
                else
                {
                    Close_Uart();
                    return false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("发送 'bbb' 命令时发生错误：" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Probes every serial port for a device that answers bbb with the expected banner. On each
        /// port that opens it sends bbb up to three times. On a match it records the port and
        /// returns true with that port still open. Ports that open but stay silent are closed
        /// before the next one is tried.
        /// </summary>
        public bool Connect_Model603_Device()
        {
            // Reset first, so the result is false unless a port in this pass answers.
            Result.CONNECT_STATUS = false;
            Device.Get_Device_Info();

            // 如果没有可用串口，直接返回
            if (Device.portList.Length == 0)
                return false;

           foreach (string portName in Device.portList.ToList())
            {
                // This overload fails quietly, so a busy or missing port is just skipped.
                if (Open_Uart(portName))
                {
                    // Clear buffer before sending
                    Uart.DiscardInBuffer();
                    lock (receiveLock) receiveData = "";

                    int maxRetryCount = 3; // Retry sending 'bbb' command up to 3 times
                    bool awakenSuccess = false;
                    // Retry sending 'bbb' command up to maxRetryCount times
                    for (int retry = 0; retry < maxRetryCount; retry++)
                    {
                        // Send 'bbb' command
                        byte[] bbbCommand = System.Text.Encoding.ASCII.GetBytes("bbb");
                        Write(bbbCommand);
                        // Five polls one second apart after each send, so a silent port costs up
                        // to 15 seconds.
                        for (int j = 0; j < 5; j++)
                        {
                            TimeDelay.Delay(1000);

                            if (!string.IsNullOrEmpty(receiveData))
                            {
                                // Check for confirmation string indicating target device
                                string receivedString = HexStringToString(receiveData);

                                if (receivedString.Contains("waiting 1 to update MCU,2 to update SPI FLASH!") && receivedString.Contains("Model=SX304B"))
                                {
                                    // Recorded so the parameterless Open_Uart, used by Start and
                                    // StartImageUpload, reopens this same port.
                                    Device.connectPortName = portName;
                                    Result.CONNECT_STATUS = true;
                                    awakenSuccess = true;
                                    break;
                                }
                            }
                        }
                        // If success, exit retry loop
                        if (awakenSuccess)
                        {
                            break;
                        }
                    }
                    // After all retries, if still not success, perform normal close
                    if (awakenSuccess)
                    {
                        // Returns without Close_Uart, so the port stays open with the receive
                        // handler attached.
                        return true;
                    }
                    Close_Uart();
                }
            }

            // Reached only when no port matched, so this is the false set at the start.
            return Result.CONNECT_STATUS;
        }
        /// <summary>
        /// Turns the hex text kept in receiveData back into characters. Spaces and line breaks are
        /// stripped, each pair of hex digits becomes one byte, and the bytes are read as ASCII; for
        /// example 4F4B gives OK. An odd digit count or a non-hex pair shows a message box and
        /// yields an empty string, which the banner checks treat as no match.
        /// </summary>
        private string HexStringToString(string hexString)
        {
            // Remove any existing spaces in the hex string
            hexString = hexString.Replace(" ", "").Replace("\r","").Replace("\n","");

            // Ensure the hex string length is valid (must be even)
            if (hexString.Length % 2 != 0)
            {
                MessageBox.Show("十六进制字符串长度不正确，可能存在数据损坏。");
                return string.Empty;
            }

            try
            {
                // Convert hex string to byte array
                byte[] byteArray = new byte[hexString.Length / 2];
                for (int i = 0; i < byteArray.Length; i++)
                {
                    byteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                }

                // Convert byte array to string
                return System.Text.Encoding.ASCII.GetString(byteArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show("转换十六进制字符串时出错: " + ex.Message);
                return string.Empty;
            }
        }

     
        /// <summary>
        /// Opens the port in Device.connectPortName at Device.baudRate with 8 data bits, no parity
        /// and one stop bit. A port that is still open is closed first, with a 500 ms pause before
        /// the new SerialPort is created. A failure is shown in a message box and stored in
        /// Result.ERROR.
        /// </summary>
        private bool Open_Uart()
        {
            try
            {
                if (Uart != null && Uart.IsOpen)
                {
                    Uart.Close();
                    TimeDelay.Delay(500);
                }

                Uart = new System.IO.Ports.SerialPort();
                // Removing before adding keeps the handler attached once; on a freshly created
                // SerialPort the removal finds nothing to remove.
                Uart.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(Uart_DataReceived);
                Uart.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(Uart_DataReceived);

                Uart.Encoding = System.Text.Encoding.Default;
                Uart.PortName = Device.connectPortName;
                Uart.BaudRate = Device.baudRate;
                Uart.Parity = System.IO.Ports.Parity.None;
                Uart.StopBits = System.IO.Ports.StopBits.One;
                Uart.DataBits = 8;
                Uart.Open();

                return true;
            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
                MessageBox.Show("Failed to open UART. Error: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Probe variant used by the connect methods. It opens the named port with the same
        /// settings and closes any previous Uart object without waiting. Failure is reported only
        /// through Result.ERROR and the false return.
        /// </summary>
        private bool Open_Uart(string portName)
        {
            try
            {
                if (Uart != null)
                {
                    Uart.Close();
                }

                Uart = new System.IO.Ports.SerialPort();
                Uart.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(Uart_DataReceived);
                Uart.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(Uart_DataReceived);

                Uart.Encoding = System.Text.Encoding.Default;
                Uart.PortName = portName;
                Uart.BaudRate = Device.baudRate;
                Uart.Parity = System.IO.Ports.Parity.None;
                Uart.StopBits = System.IO.Ports.StopBits.One;
                Uart.DataBits = 8;
                Uart.Open();

                return true;
            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Raised by SerialPort on a secondary thread, not the caller's. It reads whatever bytes
        /// are waiting, adds their count to receiveCount and appends them as hex text to
        /// receiveData for the polling loops. SerialPortIsReceiving stays true for the whole body,
        /// so Close_Uart can wait for a read in progress.
        /// </summary>
        private void Uart_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPortIsReceiving = true;

            try
            {
                // BytesToRead can be zero when an earlier event already took the bytes; an empty
                // hex string is then appended.
                int count = Uart.BytesToRead;
                byte[] buffer = new byte[count];
                receiveCount += buffer.Length;

                Uart.Read(buffer, 0, count);

                string hexString = ConvertType.Bytes2Hex(buffer);

                // Once more than 2048 hex characters have built up, history is dropped so the
                // buffer cannot grow without bound. A reply split across the reset can be lost.
                // Locked with the clears on the main thread, so a clear can't be undone by an
                // append that read the text before it.
                lock (receiveLock)
                {
                    if (receiveData.Length > 2048)
                    {
                        receiveData = "";
                    }

                    receiveData += hexString;
                    // Device.uart_recv_data gets the same text, so code outside this class sees
                    // the current buffer.
                    Device.uart_recv_data = receiveData;
                }

                string currentTime = DateTime.Now.ToString("HH:mm:ss.fff");
                // Logs the whole accumulated buffer, not just the bytes from this event.
                Console.WriteLine("Recv " + currentTime + "     " + receiveData);

            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
            }

            SerialPortIsReceiving = false;
        }

        /// <summary>
        /// Sends a command given as hex text, such as a frame from lstData. The receive text is
        /// cleared first, so replies are matched only against what arrives after this send. A write
        /// failure is stored in Result.ERROR and not rethrown, so the caller goes on and its next
        /// ACK or C check times out.
        /// </summary>
        private void Write(string hexCmd)
        {
            try
            {
                lock (receiveLock) receiveData = "";

                string currentTime = DateTime.Now.ToString("HH:mm:ss.fff");
                Console.WriteLine("Send " + currentTime + "  >  " + hexCmd);

                byte[] bytesCmd = ConvertType.Hex2Bytes(hexCmd);
                Uart.Write(bytesCmd, 0, bytesCmd.Length);
            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
            }
        }


        /// <summary>
        /// Byte form of Write with the same clear-then-send order and the same handling of
        /// failures.
        /// </summary>
        private void Write(byte[] byteCmd)
        {
            try
            {
                lock (receiveLock) receiveData = "";
                string currentTime = DateTime.Now.ToString("HH:mm:ss.fff");
                Console.WriteLine("Send " + currentTime + "  >  " + ConvertType.Bytes2Hex(byteCmd));
                
                Uart.Write(byteCmd, 0, byteCmd.Length);
            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
            }
        }

        /// <summary>
        /// Detaches the receive handler first so no new reads start. It then waits in 10 ms steps
        /// while a read is still running, and only then closes the port. It does nothing when no
        /// port was ever created.
        /// </summary>
        internal void Close_Uart()
        {
            try
            {
                if (Uart == null)
                {
                    return;
                }

                // A new delegate instance still removes the attached one, because delegates
                // compare equal by target object and method.
                Uart.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(Uart_DataReceived);
                while (SerialPortIsReceiving)
                {
                    TimeDelay.Delay(10);
                }
                Uart.Close();
            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
            }
        }

        /// <summary>
        /// Running total of bytes read by the receive handler; nothing in this class resets it.
        /// </summary>
        private int receiveCount;
        /// <summary>
        /// Hex text of the bytes received since the last clear; the receive handler appends to it,
        /// and Write and the handshake steps clear it under receiveLock.
        /// </summary>
        private string receiveData = "";
        private readonly object receiveLock = new object();
        /// <summary>
        /// Path of the file being sent. Get_Firmware_File or StartImageUpload sets it;
        /// YmodemInitialPacket and YmodemDataPacket read it.
        /// </summary>
        private string firmware_file = "";
        /// <summary>
        /// Hex text of each data frame in send order, rebuilt by YmodemDataPacket for every
        /// transfer.
        /// </summary>
        private System.Collections.Generic.List<string> lstData = new System.Collections.Generic.List<string>();
        private System.IO.Ports.SerialPort Uart;
        /// <summary>
        /// True while Uart_DataReceived is running; Close_Uart waits for it to drop.
        /// </summary>
        private bool SerialPortIsReceiving;

        #region 驱动升级
        /// <summary>
        /// Each frame is a 3-byte header (start byte, block number, its complement), the data block
        /// and a 2-byte CRC, which is why frame buffers are the data size plus 5.
        /// </summary>
        private const int SOHdataSize = 128; // XModemCRC使用
        private const int STXdataSize = 1024; // YmodemCRC使用

        private const byte Ymodem_SOH = 0x01; // 开始128字节数据
        private const byte Ymodem_STX = 0x02; // 开始1024字节数据
        private const byte Ymodem_EOT = 0x04; // 数据传输结束
        private const byte Ymodem_ACK = 0x06; // 接收正确 ACK
        private const byte Ymodem_NAK = 0x15; // 接收错误 强烈NACK
        private const byte Ymodem_CAN = 0x18; // 强制终止
        private const byte Ymodem_C = 0x43;   // 标记为CRC模式

        /// <summary>
        /// 接收硬件信息
        /// </summary>
        public bool Connect_Device()
        {
            // Finds the port on which the device reports itself without being sent anything. After
            // opening each port it waits 1 second, then checks the received text up to five times,
            // 1 second apart, for a line containing Model=. That line's first field sets
            // FirmwareFile.section. The bin file count then decides which conditions the line must
            // meet before the port is accepted, recorded and left open.
            Result.CONNECT_STATUS = false;
            ProductInfo.Clear();
            Device.Get_Device_Info();

            // 如果没有可用串口，直接返回
            if (Device.portList.Length == 0)
                return false;

            // 复制串口列表以免修改原始数组
            System.Collections.Generic.List<string> portList = Device.portList.ToList();

            // 如果存在之前连接的串口，把它移到列表最前面优先检测
            if (Device.connectPortName != "")
            {
                // The index comes from Device.portList but is applied to the copy, which has the
                // same order, so the previous port is probed first. A name no longer in the list
                // is ignored.
                int index = System.Array.IndexOf(Device.portList, Device.connectPortName);
                if (index > -1)
                {
                    portList.RemoveAt(index);
                    portList.Insert(0, Device.connectPortName);
                }
            }

            foreach (string portName in portList)
            {
                if (Open_Uart(portName))
                {
                    TimeDelay.Delay(1000);
                    try
                    {
                        int lineCounter = 0;
                        for (int i = 0; i < 5; i++)
                        {
                            // The whole buffer is split again on every pass, so lineCounter
                            // restarts at zero and lines from earlier passes are examined again
                            // with the new ones.
                            if (receiveData.Length > 0)
                            {
                                lineCounter = 0;
                                string data = receiveData;
                                // receiveData is hex text. It is turned back into bytes and
                                // decoded with the default code page before being split into
                                // CRLF-separated lines.
                                string[] lines = SplitHelper.StringSplit(System.Text.Encoding.Default.GetString(ConvertType.Hex2Bytes(data)), "\r\n");
                                foreach (string str in lines)
                                {
                                    lineCounter++;
                                    if (str.IndexOf("Model=") > -1)
                                    {
                                        string[] fields = SplitHelper.GetStrFields(str).Split(',');
                                        // A field without '=' throws here; the catch below stores
                                        // the error and moves on to the next port.
                                        FirmwareFile.section = fields[0].Split('=')[1].Trim();

                                        FirmwareFile firmware_File = new FirmwareFile();
                                        ProductInfo.binFileCount = firmware_File.Get_Number_Of_BinFile();

                                        // 1 个 bin 文件
                                        if (ProductInfo.binFileCount == 1)
                                        {
                                            // With one bin file, any line that has both Model= and
                                            // Version= is enough.
                                            if (str.IndexOf("Version=") > -1)
                                            {
                                                for (int j = 0; j < fields.Length; j++)
                                                {
                                                    if (fields[j].StartsWith("Model"))
                                                    {
                                                        ProductInfo.currentModelKey = fields[j].Split('=')[1].Trim();
                                                    }
                                                    else if (fields[j].StartsWith("Version"))
                                                    {
                                                        ProductInfo.currentFwVersion = fields[j].Split('=')[1].Trim();
                                                    }
                                                }
                                                // Success returns straight out of the try; the
                                                // finally sees CONNECT_STATUS true and leaves the
                                                // port open.
                                                Device.connectPortName = portName;
                                                Result.CONNECT_STATUS = true;
                                                return Result.CONNECT_STATUS;
                                            }
                                        }
                                        // 2 个 bin 文件
                                        else
                                        {
                                            // With any other count, at least two more split
                                            // entries must follow the line. lineCounter is its
                                            // 1-based position, so with 4 entries a match at entry
                                            // 2 passes (2 < 3) but one at entry 3 does not.
                                            if (str.IndexOf("Version=") > -1 && lineCounter < lines.Length - 1)
                                            {
                                                for (int j = 0; j < fields.Length; j++)
                                                {
                                                    if (fields[j].StartsWith("Model"))
                                                    {
                                                        ProductInfo.currentModelKey = fields[j].Split('=')[1].Trim();
                                                    }
                                                    else if (fields[j].StartsWith("Version"))
                                                    {
                                                        ProductInfo.currentFwVersion = fields[j].Split('=')[1].Trim();
                                                    }
                                                    else if (fields[j].StartsWith("UiVersion"))
                                                    {
                                                        ProductInfo.currentUiVersion = fields[j].Split('=')[1].Trim();
                                                    }
                                                }
                                                if (ProductInfo.currentUiVersion == "")
                                                {
                                                    // An empty UiVersion after the scan is replaced with
                                                    // this placeholder text.
                                                    ProductInfo.currentUiVersion = "#.###";
                                                }
                                                Device.connectPortName = portName;
                                                Result.CONNECT_STATUS = true;
                                                return Result.CONNECT_STATUS;
                                            }
                                        }
                                    }
                                }
                            }
                            TimeDelay.Delay(1000);
                        }

                    }
                    catch (Exception e)
                    {
                        Result.ERROR = e.Message;
                        // The finally still runs on this path, closing the port before the next
                        // one is tried.
                        continue;
                    }
                    finally
                    {
                        if (!Result.CONNECT_STATUS)
                        {
                            Close_Uart();
                        }
                    }

                }
            }

            return Result.CONNECT_STATUS;
        }

        /// <summary>
        /// 固件版本升级
        /// </summary>
        /// <param name="firmwareType">升级固件类型：1 为 MCU，2 为 SPI FLASH</param>
        public void Start(int firmwareType)
        {
            // Sends a firmware file to the device. FirmwareFile picks the file for the given type,
            // the recorded port is reopened, and Start_Update does the transfer. The outcome goes
            // into Result.UPDATE_STATUS and any failure text into Result.ERROR.
            Result.UPDATE_STATUS = false;
            string startTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            try
            {
                // Sets firmware_file, which both packet builders read later.
                Get_Firmware_File(firmwareType);

                if (!System.IO.File.Exists(firmware_file))
                {
                    Result.ERROR = "Firmware file does not exist";
                    return;
                }

                // Reopens Device.connectPortName, replacing the port a connect method left open; a
                // failure has already been shown and stored.
                if (!Open_Uart())
                {
                    return;
                }

                // An exception leaves UPDATE_STATUS false, with its message in Result.ERROR.
                Result.UPDATE_STATUS = Start_Update(firmwareType);

            }
            catch (Exception ex)
            {
                Result.ERROR = ex.Message;
            }
            finally
            {
                string stopTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                Console.WriteLine("startTime >> " + startTime + "\r\nstopTime >> " + stopTime);
            }
        }

        /// <summary>
        /// Asks FirmwareFile for the path for this type and keeps it in firmware_file for the
        /// packet builders.
        /// </summary>
        private void Get_Firmware_File(int firmwareType)
        {
            FirmwareFile firmware_File = new FirmwareFile();
            firmware_file = firmware_File.Get_Firmware_File(firmwareType);
        }
        // 公开的方法，用于选择并发送图片
        public void SendImageUploadCommand(string filePath, int imagePosition)
        {
            // 根据图片位置选择发送指令
            byte triggerCommand = GetTriggerCommand(imagePosition);

            // 调用实际的图片上传方法
            StartImageUpload(filePath, triggerCommand);
        }

        // 根据图片位置确定发送的指令字符
        private byte GetTriggerCommand(int imagePosition)
        {
            // Positions 1 to 4 map to the ASCII digits 4 to 7. Any other value throws before
            // anything is opened or sent, and SendImageUploadCommand does not catch it.
            switch (imagePosition)
            {
                case 1:
                    return 0x34;  // '4'
                case 2:
                    return 0x35;  // '5'
                case 3:
                    return 0x36;  // '6'
                case 4:
                    return 0x37;  // '7'
                default:
                    throw new ArgumentException("Invalid image position");
            }
        }

        /// <summary>
        /// 启动图片上传，向设备发送 '4' 字符，初始化记事本图像上传模式
        /// Start image uploading, send the '4' character to the device to initialize the notepad image upload mode
        /// </summary>
        public void StartImageUpload(string filePath, byte triggerCommand)
        {
            // Sends an image file over the recorded port. After the file check and reopening the
            // port, it writes the trigger byte and Start_ImageUpload runs the transfer. Only on
            // success is the progress event then walked from 30 to 100 in two stages. Errors are
            // shown in a message box and stored in Result.ERROR.
            Result.UPDATE_STATUS = false;
            string startTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            try
            {
                // 根据上传模式选择文件
                firmware_file = filePath;

                if (!System.IO.File.Exists(firmware_file))
                {
                    Result.ERROR = "Image file does not exist";
                    MessageBox.Show("图片不存在！");
                    return;
                }

                if (!Open_Uart())
                {
                    return;
                }

                // 根据触发指令进入不同的上传模式
                Write(new byte[] { triggerCommand });

                // Start_ImageUpload writes 0x34 itself, so the device receives this trigger and
                // then a 4.
                Result.UPDATE_STATUS = Start_ImageUpload();
                if (!Result.UPDATE_STATUS)
                {
                    return;
                }

                // 更新进度条
                UpdateProgressBarRandomly(30, 70);  // 第一段进度
                TimeDelay.Delay(150);  // 等待0.15秒再开始下一段
                UpdateProgressBarRandomly(70, 100);  // 第二段进度
                TimeDelay.Delay(300);  // 等待0.3秒

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // 处理异常
                Result.ERROR = ex.Message;
            }
            finally
            {
                string stopTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                Console.WriteLine("startTime >> " + startTime + "\r\nstopTime >> " + stopTime);
            }
        }

        /// <summary>
        /// 处理图片上传过程 
        /// </summary>
        /// <returns></returns>
        private bool Start_ImageUpload()
        {
            // Always 0x34, written after whatever trigger StartImageUpload already sent. The rest
            // follows the same order as Start_Update: wait for C, send block 0, expect ACK and C,
            // send the data frames, two acknowledged EOTs, a final C, then the end block.
            byte CommandStart = 0x34;

            try
            {
                // 发送触发指令
                Write(new byte[] { CommandStart });
                TimeDelay.Delay(100);  // 等待响应

                TimeDelay.Delay(1500);  // 等待设备准备好接收图片
                // DiscardInBuffer drops bytes still held by the driver and the clear empties the
                // hex text. The C check below therefore sees only what the device sends after the
                // 1.6 second wait.
                Uart.DiscardInBuffer();
                lock (receiveLock) receiveData = "";

                // 握手过程，确保设备准备好
                if (!Check_C(150))
                {
                    Result.ERROR = "握手失败，未收到 'C'";
                    Set_Progress_Value(0);
                    return false;
                }

                // 开始图片传输
                Console.WriteLine("握手成功，准备发送图片...");
                YmodemInitialPacket();
                TimeDelay.Delay(100);

                // 检查起始帧是否发送成功
                if (!Check_ACK(100))
                {
                    Result.ERROR = "起始帧发送失败，未收到ACK";
                    Set_Progress_Value(0);
                    return false;
                }

                // 检查是否收到C
                if (!Check_C(100))
                {
                    Result.ERROR = "起始帧ACK成功，但未收到 'C'，设备未准备好";
                    Set_Progress_Value(0);
                    return false;
                }

                Console.WriteLine("起始帧发送成功，开始传输数据包...");

                // 发送图片数据
                if (!SendDataPacket())
                {
                    Set_Progress_Value(0);
                    return false; // 发送数据失败
                }

                // Raised only after every data frame is acknowledged; the closing steps below can
                // still fail after the bar has reached 30.
                UpdateProgressBarRandomly(0, 30);  // 第一段进度

                // 通知设备传输结束
                Console.WriteLine("图片数据包发送完成，等待设备确认...");
                Write(new byte[] { Ymodem_EOT });
                if (!Check_ACK(100))
                {
                    Result.ERROR = "EOT1 ACK失败";
                    Set_Progress_Value(0);
                    return false; // 第一次EOT确认失败
                }

                // Both EOTs must be answered with ACK before the C that asks for the end block.
                Write(new byte[] { Ymodem_EOT });
                if (!Check_ACK(100))
                {
                    Result.ERROR = "EOT2 ACK失败";
                    Set_Progress_Value(0);
                    return false; // 第二次EOT确认失败
                }

                // 确保设备准备好接收结束帧
                if (!Check_C(100))
                {
                    Result.ERROR = "设备未准备好接收结束帧";
                    Set_Progress_Value(0);
                    return false; // 未收到C，表示设备未准备好
                }

                Console.WriteLine("图片上传完成！");

                return YmodemEndPack();
            }
            catch (Exception ex)
            {
                // The failure is shown and stored with the exception text, and
                // Result.PROGRESS_VALUE drops to 0; no progress event is raised to reset the bar.
                MessageBox.Show("Start_ImageUpload: " + ex.Message);
                Set_Progress_Value(0); // 上传中断，进度条重置
                Result.ERROR = "图片上传失败: " + ex.Message;
                return false;
            }
        }



        /// <summary>
        /// Blocks the calling thread while raising Update_Progress_Value in random steps from start
        /// to end. rand.Next(1, 6) gives 1 to 5, the last step is clamped to end, and each step
        /// waits 100 ms. From 30 to 70 that is 8 to 40 events, about 0.8 to 4 seconds. If start is
        /// not below end, no event is raised.
        /// </summary>
        private void UpdateProgressBarRandomly(int start, int end)
        {
            Random rand = new Random();
            int currentProgress = start;

            while (currentProgress < end)
            {
                int increment = rand.Next(1, 6);  // 每次1到5个单位的随机增量
                currentProgress += increment;

                if (currentProgress > end)
                {
                    currentProgress = end;  // 防止进度条超过 end
                }

                Update_Progress_Value?.Invoke(currentProgress);  // 更新进度条
                System.Threading.Tasks.Task.Delay(100).Wait();   // 每次更新延迟0.1秒
            }
        }

        /// <summary>
        /// 发送更新命令
        /// </summary>
        private bool Start_Update(int firmwareType)
        {
            // Runs a firmware transfer on the open port. Type 2 sends the ASCII digit 2 and any
            // other value sends 1, answering the device's MCU or SPI flash prompt. It then waits
            // about 1.6 s, clears the buffers and allows up to 1.5 s for C. Block 0 follows with
            // ACK and C, then the data frames, two acknowledged EOTs, a C and the end block. Any
            // missing reply sets Result.ERROR and progress 0 and returns false.
            byte CommandStart = 0x31;
            if (firmwareType == 2)
            {
                CommandStart = 0x32;
            }
            try
            {
                // The loop body runs once, so the trigger is sent a single time.
                for (int i = 0; i < 1; i++)
                {
                    Write(new byte[] { CommandStart });
                    TimeDelay.Delay(100);
                }
                TimeDelay.Delay(1500);
                Uart.DiscardInBuffer();
                lock (receiveLock) receiveData = "";

                if (!Check_C(150))
                {
                    Result.ERROR = "Handshake failed";
                    Set_Progress_Value(0);
                    return false; // 握手没有返回C
                }

                // 开始向设备传输数据
                YmodemInitialPacket();
                TimeDelay.Delay(100);

                if (!Check_ACK(100))
                {
                    Result.ERROR = "Start frame ACK failed";
                    Set_Progress_Value(0);
                    return false; // 起始帧发送失败 
                }

                if (!Check_C(100))
                {
                    Result.ERROR = "Start frame C failed";
                    Set_Progress_Value(0);
                    return false; // 起始帧发送失败
                }

                if (!SendDataPacket())
                {
                    Set_Progress_Value(0);
                    return false; // 发送数据失败
                }

                // 获取结束命令
                Write(new byte[] { Ymodem_EOT });
                if (!Check_ACK(100))
                {
                    Result.ERROR = "EOT1 ACK failed";
                    Set_Progress_Value(0);
                    return false; // 结束数据发送失败 EOT1
                }

                Write(new byte[] { Ymodem_EOT });
                if (!Check_ACK(100))
                {
                    Result.ERROR = "EOT2 ACK failed";
                    Set_Progress_Value(0);
                    return false; // 结束数据发送失败 EOT2
                }

                if (!Check_C(100))
                {
                    Result.ERROR = "EOT2 C failed";
                    Set_Progress_Value(0);
                    return false;
                }

                return YmodemEndPack();
            }
            catch
            {
                // The exception text is dropped here; only this generic message is stored.
                Set_Progress_Value(0);
                Result.ERROR = "Update failed";
                return false;
            }
        }

        /// <summary>
        /// 准备开始帧
        /// </summary>
        private void YmodemInitialPacket()
        {
            // Builds and sends block 0, the file header frame: STX, block number 0 and its
            // complement, then 1024 bytes and the CRC. The bytes hold the file name, a NUL, the
            // text "<size> <fwTimestamp> 0", a NUL and zero fill. For fw.bin of 5000 bytes, the
            // block starts with fw.bin, has a zero at index 6 and the size text from index 7.
            byte[] fileinfo = new byte[STXdataSize];
            byte[] fileCRC16=new byte[2];
            byte[] initialSendPacket = new byte[STXdataSize+5];
            // Opened only to read the file length; it is disposed before anything is sent.
            System.IO.FileStream fs = new System.IO.FileStream(firmware_file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            string name = System.IO.Path.GetFileName(firmware_file);
            string length = fs.Length.ToString() + " " + FirmwareFile.fwTimestamp + " 0";
            fs.Dispose();

            //文件名称加入数组
            int i;
            // Copying stops at the end of the name or at an embedded NUL character; each char is
            // cast straight to a byte.
            for (i = 0; i < name.Length && name.ToCharArray()[i] != '\0'; i++)
            {
                fileinfo[i] = (byte)name.ToCharArray()[i];
            }
            fileinfo[i] = 0;


            int j;
            //文件长度加入数组
            for (j = 0; j < length.Length && length.ToCharArray()[j] != '\0'; j++)
            {
                fileinfo[i + 1 + j] = (byte)length.ToCharArray()[j];
            }
            fileinfo[i + 1 + j] = 0;

            //空字符　填充
            int nLen = i + 1 + j;
            // The array is already zero from creation. After this loop nLen equals STXdataSize, so
            // the copy below moves all 1024 bytes and leaves m at 1027 for the two CRC bytes.
            if (nLen < STXdataSize)
            {
                nLen++;
                for (; nLen < STXdataSize; nLen++)
                {
                    fileinfo[nLen] = 0x00;
                }
            }

            // The CRC covers only the 1024 data bytes, not the three header bytes.
            fileCRC16 = CRC16.ToXmodemCRC16(fileinfo);

            initialSendPacket[0] = Ymodem_STX; //开始为STX；即1024 字节传输
            initialSendPacket[1] = 0x00; //文件为001
            initialSendPacket[2] = 0xFF; //取反值（用于判断错误）
            int k = 0;

            int m = 3;
            for (m = 3; m < nLen + 3; m++)
            {
                initialSendPacket[m] = fileinfo[k];//串口发送数组赋值
                k = k + 1;
            }
            initialSendPacket[m+0] = fileCRC16[0];//CRC 校验高8位
            initialSendPacket[m+1] = fileCRC16[1];//CRC 校验低8位 自定义

            Write(initialSendPacket);
        }

        /// <summary>
        /// 发送数据包组
        /// </summary>
        private bool SendDataPacket()
        {
            // Builds all data frames, then sends them in order and waits for ACK after each, about
            // 2 s for the first frame and 1 s for the rest. Nothing is resent: the first missing
            // ACK sets progress to 0 and returns false. After each ACK, Result.PROGRESS_VALUE
            // becomes the truncated percentage sent, so 3 of 7 frames gives 42.
            int count = 0;
            int listCount;
            bool sendCheck;

            YmodemDataPacket();
            foreach (string data in lstData)
            {
                count++;
                // Write clears receiveData before sending, so the previous frame's ACK cannot
                // count for this one.
                Write(data);
                if (count == 1)
                {
                    sendCheck = Check_ACK(200);
                }
                else
                {
                    sendCheck = Check_ACK(100);
                }

                listCount = lstData.Count;

                if (!sendCheck)//发送失败
                {
                    Set_Progress_Value(0);
                    Console.WriteLine($"数据包 {count}/{listCount} 发送失败。");
                    Result.ERROR = "Data frame transmission failed";
                    return false;
                }
                else
                {
                    Result.PROGRESS_VALUE = (int)((count / (listCount * 1.0d)) * 100);
                    Console.WriteLine($"数据包 {count}/{listCount} 发送成功。");
                }
            }

            return true; // 成功发送所有数据包
        }


        /// <summary>
        /// 发送数据包
        /// </summary>
        private void YmodemDataPacket()
        {
            // Cuts the whole file into numbered frames in lstData. While more than 1024 bytes
            // remain it emits 1024-byte STX frames, then 128-byte SOH frames, and pads a remainder
            // under 128 bytes with 0x1A. A 2500-byte file gives two STX frames (452 left), three
            // SOH frames (68 left) and a padded sixth frame.
            lstData.Clear();
            byte[] bufferSOH = new byte[SOHdataSize];
            // The frame buffers are reused for every block; Insert_Data2List turns each frame into
            // hex text at once, so later overwrites do not change frames already listed.
            byte[] bufferSTX = new byte[STXdataSize];
            byte[] orderSOH = new byte[SOHdataSize+5];

            byte[] data = new byte[STXdataSize+5];
            byte[] crc16;
            byte[] dataBuffer;

            // Starts at 1 and wraps from 255 to 0 (256 minus 256); the complement byte is 255
            // minus the block number.
            int numBlock = 0;
            int NumBlockNot = 0;
            System.IO.FileStream fs = new System.IO.FileStream(firmware_file, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            int numBytesToRead = System.Convert.ToInt32(fs.Length);
            dataBuffer = new byte[numBytesToRead];
            fs.Read(dataBuffer, 0, numBytesToRead);
            fs.Dispose();

            // Offset in dataBuffer of the next byte to send. The final-frame branches reset it and
            // set numBytesToRead to 0, which ends the loop.
            int count = 0;
            do
            {
                // 数据还剩1024字节
                if (numBytesToRead > STXdataSize)
                {
                    numBlock++;
                    if (numBlock > 255)
                    {
                        numBlock -= 256;
                    }
                    NumBlockNot = 255 - numBlock;

                    //起始位
                    data[0] = Ymodem_STX;

                    //包数量
                    data[1] = System.Convert.ToByte(numBlock);

                    //包数量 取反
                    data[2] = System.Convert.ToByte(NumBlockNot);

                    //传送的具体数据
                    int packetIndex = 3;
                    int k = count;
                    while (packetIndex < STXdataSize+3)
                    {
                        bufferSTX[packetIndex - 3] = dataBuffer[k];
                        data[packetIndex] = dataBuffer[k];
                        packetIndex++;
                        k++;
                    }

                    crc16 = CRC16.ToXmodemCRC16(bufferSTX);
                    data[packetIndex] = crc16[0];
                    data[packetIndex + 1] = crc16[1];
                    Insert_Data2List(data);
                    numBytesToRead -= STXdataSize;
                    count += STXdataSize;
                }
                //数据刚好还剩1024字节
                else if (numBytesToRead == STXdataSize)
                {
                    numBlock++;
                    if (numBlock > 255)
                    {
                        numBlock -= 256;
                    }
                    NumBlockNot = 255 - numBlock;

                    //起始位
                    data[0] = Ymodem_STX;

                    //包数量
                    data[1] = System.Convert.ToByte(numBlock);

                    //包数量 取反
                    data[2] = System.Convert.ToByte(NumBlockNot);

                    //传送的具体数据
                    int packetIndex = 3;
                    int z = count;
                    while (packetIndex < STXdataSize+3)
                    {
                        bufferSTX[packetIndex - 3] = dataBuffer[z];
                        data[packetIndex] = dataBuffer[z];
                        packetIndex++;
                        z++;
                    }

                    crc16 = CRC16.ToXmodemCRC16(bufferSTX);
                    data[packetIndex] = crc16[0];
                    data[packetIndex + 1] = crc16[1];
                    Insert_Data2List(data);
                    numBytesToRead = 0;
                    count = 0;
                }
                //数据小于1024字节且大于128字节
                else if (numBytesToRead < STXdataSize && numBytesToRead > SOHdataSize)
                {
                    numBlock++;
                    if (numBlock > 255)
                    {
                        numBlock -= 256;
                    }
                    NumBlockNot = 255 - numBlock;

                    //起始位
                    orderSOH[0] = Ymodem_SOH;

                    //包数量
                    orderSOH[1] = System.Convert.ToByte(numBlock);

                    //包数量 取反
                    orderSOH[2] = System.Convert.ToByte(NumBlockNot);

                    int ii = 0;
                    int z;
                    int j = count;
                    while (ii < SOHdataSize)
                    {
                        bufferSOH[ii] = dataBuffer[j];
                        ii++;
                        j++;
                    }

                    //传送的具体数据
                    ii = 3;
                    z = 0;
                    while (ii < (SOHdataSize+3))
                    {
                        orderSOH[ii] = bufferSOH[z];
                        ii++;
                        z++;
                    }

                    crc16 = CRC16.ToXmodemCRC16(bufferSOH);
                    orderSOH[ii] = crc16[0];
                    orderSOH[ii + 1] = crc16[1];
                    Insert_Data2List(orderSOH);
                    numBytesToRead -= SOHdataSize;
                    count += SOHdataSize;
                }
                //数据正好剩128字节
                else if (numBytesToRead == SOHdataSize)
                {
                    numBlock++;
                    if (numBlock > 255)
                    {
                        numBlock -= 256;
                    }
                    NumBlockNot = 255 - numBlock;

                    //起始位
                    orderSOH[0] = Ymodem_SOH;

                    //包数量
                    orderSOH[1] = System.Convert.ToByte(numBlock);

                    //包数量 取反
                    orderSOH[2] = System.Convert.ToByte(NumBlockNot);

                    int ii = 3;
                    int z = count;
                    while (ii < SOHdataSize+3)
                    {
                        bufferSOH[ii - 3] = dataBuffer[z];
                        orderSOH[ii] = dataBuffer[z];
                        ii++;
                        z++;
                    }

                    crc16 = CRC16.ToXmodemCRC16(bufferSOH);
                    orderSOH[ii] = crc16[0];
                    orderSOH[ii + 1] = crc16[1];
                    Insert_Data2List(orderSOH);
                    numBytesToRead = 0;
                    count = 0;
                }
                else
                {
                    // Also taken for an empty file: numBytesToRead is 0, so the single frame is
                    // 128 bytes of 0x1A.
                    numBlock++;
                    if (numBlock > 255)
                    {
                        numBlock -= 256;
                    }
                    NumBlockNot = 255 - numBlock;

                    //起始位
                    orderSOH[0] = Ymodem_SOH;

                    //包数量
                    orderSOH[1] = System.Convert.ToByte(numBlock);

                    //包数量 取反
                    orderSOH[2] = System.Convert.ToByte(NumBlockNot);

                    int ii = 0;
                    int z;
                    int j = count;
                    while (ii < numBytesToRead)
                    {
                        bufferSOH[ii] = dataBuffer[j];
                        ii++;
                        j++;
                    }

                    ii = numBytesToRead;
                    for (; ii < SOHdataSize; ii++)
                    {
                        // Fills the rest of the block with 0x1A, overwriting bytes left in
                        // bufferSOH from earlier frames.
                        bufferSOH[ii] = 0x1A;
                    }

                    ii = 3;
                    z = 0;
                    while (ii < SOHdataSize+3)
                    {
                        orderSOH[ii] = bufferSOH[z];
                        ii++;
                        z++;
                    }

                    crc16 = CRC16.ToXmodemCRC16(bufferSOH);
                    orderSOH[ii] = crc16[0];
                    orderSOH[ii + 1] = crc16[1];
                    Insert_Data2List(orderSOH);
                    numBytesToRead = 0;
                    count = 0;
                }
            } while (numBytesToRead > 0);
        }

        /// <summary>
        /// 向发送数据包队列插入数据
        /// </summary>
        /// <param name="data"></param>
        private void Insert_Data2List(byte[] data)
        {
            // Kept as hex text because Write(string) converts it back with ConvertType.Hex2Bytes
            // when the frame is sent.
            lstData.Add(ConvertType.Bytes2Hex(data));
        }

        /// <summary>
        /// 准备结束帧
        /// </summary>
        private bool YmodemEndPack()
        {
            // Sends the closing block 0, a 128-byte SOH frame of zeros with its CRC, which in
            // YMODEM means no further file follows. It returns whether the device acknowledged it
            // within about 1 s.
            byte[] endBuffer = new byte[SOHdataSize];//建立起始结束帧缓冲区
            byte[] EndSend = new byte[SOHdataSize+5];//建立开始帧
            byte[] CRC_16;
            EndSend[0] = Ymodem_SOH; //开始为Ymodem128数据包
            EndSend[1] = 0x00; //包数量 001
            EndSend[2] = 0xff; //包数量 取反

            int nLen = 3;
            for (; nLen < SOHdataSize+3; nLen++)
            {
                endBuffer[nLen-3] = 0x00;
                EndSend[nLen] = 0x00; //传送数据初始化为0
            }

            CRC_16 = CRC16.ToXmodemCRC16(endBuffer);
            EndSend[nLen+0] =CRC_16[0];
            EndSend[nLen+1] =CRC_16[1] ;

            Write(EndSend);

            return Check_ACK(100);
        }

        /// <summary>
        /// Check ACK
        /// </summary>
        private bool Check_ACK(int checkCount=100)
        {
            // Polls every 10 ms, up to checkCount times (100 is about 1 s), for the hex text 06 in
            // receiveData and returns true the first time it appears. Each Write clears the text,
            // so only bytes received after the latest send are searched.
            byte result = 0x00;
            int k;
            for (k = 0; k < checkCount; k++)
            {
                TimeDelay.Delay(10);
                if (receiveData.IndexOf("06") > -1)
                {
                    result = Ymodem_ACK;
                    break;
                }
            }
            if (result == Ymodem_ACK) // 0x06 答应
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check C
        /// </summary>

        private bool Check_C(int checkCount = 100)
        {
            // Same polling as Check_ACK, but it looks for 43, the hex of the letter C; 150 polls
            // is about 1.5 s. Nothing is cleared after a Check_ACK, so a C that arrived together
            // with the ACK is still found.
            int k;
            for (k = 0; k < checkCount; k++)
            {
                TimeDelay.Delay(10);
                if (receiveData.IndexOf("43") > -1)
                {
                    return true;
                } 
            }
            return false;
        }

        private void Set_Progress_Value(int value)
        {
            // Only sets Result.PROGRESS_VALUE and raises no Update_Progress_Value event, so a bar
            // fed by that event keeps its last value.
            Result.PROGRESS_VALUE = value;
        }

        #endregion
    }
}
