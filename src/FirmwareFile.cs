/*
 * Resolves firmware file paths and product details from ConfigurationFiles\Config.ini under
 * Device.root_dir, reading keys from the section named by the static section field, which must be
 * set first. Get_Firmware_File prefers the stored user path; otherwise it takes the default path
 * relative to root_dir and stores it as the new user path. When a file is found, its last write
 * time is saved in the static fwTimestamp, which all instances share.
 */
using System;
using System.Windows.Forms;

namespace EllaLix
{
    class FirmwareFile
    {
        public static string section = "";
        public static string fwTimestamp = "";

        string fn = "";

        public FirmwareFile()
        {
            // root_dir is read here, so it must already be set when the object is created.
            fn = Device.root_dir + "\\ConfigurationFiles\\Config.ini";
        }

        public string Get_Firmware_File(int firmwareType)
        {
            try
            {
                // Type 1 selects the MCU keys; every other value selects the FLASH keys.
                string userFilePath = IniHelper.ReadString(fn, section, firmwareType == 1 ? "MCU_FILE_USER" : "FLASH_FILE_USER", "");
                if (System.IO.File.Exists(userFilePath))
                {
                    try
                    {
                        GetTimestamp(userFilePath);
                        return userFilePath;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"读取文件时间戳失败: {ex.Message}\n文件路径: {userFilePath}");
                        return "";
                    }
                }

                // 检查默认文件路径
                string defaultFilePath = IniHelper.ReadString(fn, section, firmwareType == 1 ? "MCU_FILE" : "FLASH_FILE", "");
                defaultFilePath = string.Format("{0}\\{1}", Device.root_dir, defaultFilePath);

                if (System.IO.File.Exists(defaultFilePath))
                {
                    try
                    {
                        // 将默认文件路径写入配置文件作为用户文件路径       
                        IniHelper.WriteIniString(fn, section, firmwareType == 1 ? "MCU_FILE_USER" : "FLASH_FILE_USER", defaultFilePath);
                        GetTimestamp(defaultFilePath);
                        return defaultFilePath;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"写入配置文件失败: {ex.Message}\n文件路径: {defaultFilePath}");
                        return "";
                    }
                }

                // Neither path names an existing file, so callers get the same empty string as on
                // failure, and fwTimestamp keeps its earlier value.
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"获取固件文件失败: {ex.Message}");
                return "";
            }
        }

        private void GetTimestamp(string fileName)
        {
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
                // Subtracting the tick count of the Unix epoch and dividing by 10,000,000 ticks
                // per second gives Unix time in whole seconds, with the fraction dropped.
                fwTimestamp = ((fileInfo.LastWriteTimeUtc.Ticks - 621355968000000000L) / 10000000L).ToString();
            }
            catch (Exception ex)
            {
                // The wrapped exception reaches the callers' catch blocks, which show its message
                // in a message box and return an empty string.
                throw new Exception($"获取文件时间戳失败: {ex.Message}");
            }
        }

        public void Set_Firmware_File(int firmwareType, string fileName)
        {
            IniHelper.WriteIniString(fn, section, firmwareType == 1 ? "MCU_FILE_USER" : "FLASH_FILE_USER", fileName);
        }

        public string Get_Product_Image()
        {
            return IniHelper.ReadString(fn, section, "Image", "");
        }

        public int Get_Number_Of_BinFile()
        {
            return IniHelper.ReadInt(fn, section, "BinFileCount", "");
        }

        public string Get_Model_Key()
        {
            return IniHelper.ReadString(fn, section, "ModelKey", "");
        }

        public string Get_Model_Name()
        {
            return IniHelper.ReadString(fn, section, "ModelName", "");
        }
    }
}
