/*
 * Checks that URL.OpenUrl looks the SETUP.INI value up and opens it from the program folder rather
 * than the working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace EllaLix.Tests
{
    public class URLTests
    {
        // A script that leaves a file named "opened" beside itself.
        private static void WriteScript(string folder)
        {
            string path = Path.Combine(folder, "support.sh");
            // The script marks the folder it runs from, so the two copies show which one was
            // opened.
            File.WriteAllText(path, "#!/bin/sh\ntouch \"$(dirname \"$0\")/opened\"\n");
            // Waiting for chmod makes the script executable before it is opened.
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        [Fact]
        public void A_file_named_in_SETUP_INI_opens_from_the_program_folder_whatever_the_working_directory()
        {
            string root = TempRoot.Create("[SETUP]\nSUPPORT_URL=support.sh\n", "");
            string elsewhere = Path.Combine(root, "elsewhere");
            Directory.CreateDirectory(elsewhere);
            WriteScript(root);
            WriteScript(elsewhere);
            Environment.CurrentDirectory = elsewhere;

            URL.OpenUrl("SUPPORT_URL");

            // The script runs in its own process, so the marker is polled for up to five seconds.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(root, "opened")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(root, "opened")));
            Assert.False(File.Exists(Path.Combine(elsewhere, "opened")));
        }
    }
}
