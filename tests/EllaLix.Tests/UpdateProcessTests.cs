/*
 * Checks the UpdateProcess failure paths that need no device: a missing port, a bad image position
 * and a missing firmware file.
 */
using System;
using Xunit;

namespace EllaLix.Tests
{
    public class UpdateProcessTests
    {
        [Fact]
        public void Firmware_search_on_a_fixed_port_that_does_not_exist_finds_no_device()
        {
            TempRoot.Create("[SETUP]\nFIXED_PORT=1\nPORT_NAME=COM99\n", "");
            // Preset true, so the test shows that the failed search clears the flag.
            Result.CONNECT_STATUS = true;

            Assert.False(new UpdateProcess().Connect_Device());
            Assert.False(Result.CONNECT_STATUS);
        }

        [Fact]
        public void An_image_position_outside_1_to_4_throws_before_the_port_is_touched()
        {
            Assert.Throws<ArgumentException>(() => new UpdateProcess().SendImageUploadCommand("missing.bin", 5));
        }

        [Fact]
        public void Start_without_a_firmware_file_fails_with_its_error()
        {
            TempRoot.Create("[SETUP]\n", "[M1]\nMCU_FILE=missing.bin\n");
            FirmwareFile.section = "M1";
            // Preset true, so the failure shows up as Start setting it false along with its error
            // text.
            Result.UPDATE_STATUS = true;

            new UpdateProcess().Start(1);

            Assert.False(Result.UPDATE_STATUS);
            Assert.Equal("Firmware file does not exist", Result.ERROR);
        }
    }
}
