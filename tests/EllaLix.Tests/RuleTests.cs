/*
 * Checks the program's helper rules one class at a time: the XMODEM CRC, INI reading and writing,
 * the serial settings read from SETUP.INI, how a model's firmware file is chosen, and which
 * firmware paths pass the character check. INI-based tests build their folder through TempRoot,
 * which also points Device.root_dir at it.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace EllaLix.Tests
{
    public class CRC16Tests
    {
        /// <summary>
        /// The digits 1 to 9 are the usual CRC check input, for which CRC-16/XMODEM gives 0x31C3.
        /// </summary>
        private static readonly byte[] check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Gives_the_CRC16_XMODEM_check_value()
        {
            Assert.Equal((ushort)0x31C3, CRC16.ToXmodemCRC16(check, check.Length));
        }

        [Fact]
        public void The_packet_overload_gives_the_high_byte_first()
        {
            // The byte-array overload returns the same CRC high byte first, 0x31C3 as 0x31 then
            // 0xC3.
            Assert.Equal(new byte[] { 0x31, 0xC3 }, CRC16.ToXmodemCRC16(check));
        }
    }

    public class IniHelperTests
    {
        private static string WriteIni(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReadString_matches_without_case_inside_its_section_only()
        {
            // Section and key match whatever their case, and the spaces around key and value are
            // trimmed; Only sits under [Other], so Main gives the default, as for a missing key.
            string path = WriteIni("[Other]\nOnly=other\n[Main]\n Key = value \n");

            Assert.Equal("value", IniHelper.ReadString(path, "MAIN", "key", "none"));
            Assert.Equal("none", IniHelper.ReadString(path, "Main", "Only", "none"));
            Assert.Equal("none", IniHelper.ReadString(path, "Main", "Missing", "none"));
        }

        [Fact]
        public void WriteIniString_replaces_in_place_appends_to_the_section_or_appends_the_section()
        {
            string path = WriteIni("[A]\nk1=old\n[B]\nk2=v\n");

            // k1 keeps its line, k3 goes after k2 at the end of [B], and the missing section C is
            // added at the end of the file with its key.
            IniHelper.WriteIniString(path, "A", "k1", "new");
            IniHelper.WriteIniString(path, "B", "k3", "x");
            IniHelper.WriteIniString(path, "C", "k4", "y");

            Assert.Equal(new[] { "[A]", "k1=new", "[B]", "k2=v", "k3=x", "[C]", "k4=y" }, File.ReadAllLines(path));
        }
    }

    public class DeviceTests
    {
        [Fact]
        public void A_fixed_port_pins_the_port_list_and_a_missing_baud_rate_gives_921600()
        {
            TempRoot.Create("[SETUP]\nFIXED_PORT=1\nPORT_NAME=COM7\n", "");
            // Set first, so the test shows that without a baud rate entry in SETUP.INI the read
            // replaces it with 921600.
            Device.baudRate = 9600;

            Device.Get_Device_Info();

            Assert.Equal(new[] { "COM7" }, Device.portList);
            Assert.Equal(921600, Device.baudRate);
        }
    }

    public class FirmwareFileTests
    {
        [Fact]
        public void An_existing_user_file_wins_and_gives_its_Unix_time()
        {
            string root = TempRoot.Create("", "");
            string userFile = Path.Combine(root, "user.bin");
            File.WriteAllText(userFile, "fw");
            File.WriteAllText(Path.Combine(root, "mcu.bin"), "fw");
            // The expected timestamp is this write time in seconds since the Unix epoch, as a
            // string.
            File.SetLastWriteTimeUtc(userFile, new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            // MCU_FILE_USER holds an existing absolute path, so it is returned instead of mcu.bin.
            File.WriteAllText(TempRoot.ConfigIni(root), "[M1]\nMCU_FILE=mcu.bin\nMCU_FILE_USER=" + userFile + "\n");
            FirmwareFile.section = "M1";

            Assert.Equal(userFile, new FirmwareFile().Get_Firmware_File(1));
            Assert.Equal("1704164645", FirmwareFile.fwTimestamp);
        }

        [Fact]
        public void The_default_is_returned_and_kept_as_the_user_file_of_its_type()
        {
            string root = TempRoot.Create("", "[M1]\nMCU_FILE=mcu.bin\nFLASH_FILE=flash.bin\n");
            File.WriteAllText(Path.Combine(root, "mcu.bin"), "fw");
            File.WriteAllText(Path.Combine(root, "flash.bin"), "fw");
            FirmwareFile.section = "M1";
            FirmwareFile firmwareFile = new FirmwareFile();

            // With no user entries each default is joined to the program folder with a backslash
            // and written back as that type's user entry.
            Assert.Equal(root + "\\mcu.bin", firmwareFile.Get_Firmware_File(1));
            Assert.Equal(root + "\\flash.bin", firmwareFile.Get_Firmware_File(2));
            Assert.Equal(root + "\\mcu.bin", IniHelper.ReadString(TempRoot.ConfigIni(root), "M1", "MCU_FILE_USER"));
            Assert.Equal(root + "\\flash.bin", IniHelper.ReadString(TempRoot.ConfigIni(root), "M1", "FLASH_FILE_USER"));
        }

        [Fact]
        public void Neither_file_gives_an_empty_path()
        {
            TempRoot.Create("", "[M1]\nMCU_FILE=missing.bin\nMCU_FILE_USER=missing-user.bin\n");
            FirmwareFile.section = "M1";

            Assert.Equal("", new FirmwareFile().Get_Firmware_File(1));
        }
    }

    public class FileCodingTests
    {
        [Fact]
        public void Firmware_paths_pass_only_in_English_letters_and_path_signs()
        {
            // Spaces, dots, hyphens, underscores, colons and both slash kinds pass; a non-Latin
            // folder name fails.
            Assert.True(FileCoding.Check_The_Content_Is_In_English(@"C:\Firmware\SX304B_MCU v1.2-a.bin"));
            Assert.True(FileCoding.Check_The_Content_Is_In_English("/home/user/firmware/SX304B_FLASH.bin"));
            Assert.False(FileCoding.Check_The_Content_Is_In_English(@"C:\固件\SX304B.bin"));
            Assert.False(FileCoding.Check_The_Content_Is_In_English(""));
        }
    }
}
