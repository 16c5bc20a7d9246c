/*
 * Runs the built EvneliaZip.exe under mono as a separate process and checks its exit codes and the
 * files it packs and extracts. Each packing test zips into a fresh TestDir folder, extracts into a
 * subfolder, then compares what came out. TestDir also supplies the folders for the DorlaVex
 * tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Program.Tests
{
    // EvneliaZip run as its users run it: the built exe under mono.
    public class EvneliaZipTests
    {
        /// <summary>
        /// Wraps every argument in quotes so paths with spaces stay whole, and returns the process
        /// exit code.
        /// </summary>
        static int Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvneliaZip.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                // Standard output is drained before waiting, because a child blocked on a full
                // redirected pipe would never exit.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void PacksTopLevelFilesOfFolderAndExtractsThem()
        {
            string dir = TestDir.New();
            string src = Directory.CreateDirectory(Path.Combine(dir, "in")).FullName;
            File.WriteAllText(Path.Combine(src, "a.txt"), "první");
            File.WriteAllText(Path.Combine(src, "b.txt"), "druhý");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "c.txt"), "vnořený");
            string zip = Path.Combine(dir, "out.zip");

            // Switches are accepted with '-' or '/' and in either case, as the extract calls below
            // show.
            Assert.Equal(0, Run("-a", "-p", zip, src));
            string outDir = Path.Combine(dir, "out");
            Assert.Equal(0, Run("/E", "/p", zip, outDir));

            Assert.Equal("první", File.ReadAllText(Path.Combine(outDir, "a.txt")));
            Assert.Equal("druhý", File.ReadAllText(Path.Combine(outDir, "b.txt")));
            // Only the two top-level files come back; the sub folder and its c.txt are not packed.
            Assert.Equal(2, Directory.GetFileSystemEntries(outDir).Length);
        }

        [Fact]
        public void PacksSingleFile()
        {
            string dir = TestDir.New();
            string file = Path.Combine(dir, "one.txt");
            File.WriteAllText(file, "obsah");
            string zip = Path.Combine(dir, "one.zip");

            Assert.Equal(0, Run("-a", "-p", zip, file));
            string outDir = Path.Combine(dir, "out");
            Assert.Equal(0, Run("-e", "-p", zip, outDir));
            // A single file is stored under its bare name, so it extracts as outDir/one.txt.
            Assert.Equal(new[] { Path.Combine(outDir, "one.txt") }, Directory.GetFiles(outDir));
            Assert.Equal("obsah", File.ReadAllText(Path.Combine(outDir, "one.txt")));
        }

        [Fact]
        public void BadArgumentsGiveUsageCodes()
        {
            // Too few arguments exit with 255; an unknown switch exits with 254.
            Assert.Equal(255, Run("-a", "-p", "x.zip"));
            Assert.Equal(254, Run("-x", "-p", "x.zip", "y"));
        }
    }

    static class TestDir
    {
        public static string New()
        {
            // A GUID in "N" format gives a 32-hex-digit folder name, so tests do not share a
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "ProgramTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
