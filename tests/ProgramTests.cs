/*
 * Runs the built deTOCicate program end to end. Each test writes a bar-separated table and a data
 * file into a fresh folder, runs Run on them, then checks the console text and the files under
 * dump.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace deTOCicate.Tests
{
    public class ProgramTests
    {
        // Runs the built program as a child process with standard input redirected, since it ends
        // waiting for a key; it is judged by its output and files, not its exit code.
        static string Run(string folder, string toc, string dat)
        {
            File.WriteAllText(Path.Combine(folder, "game.toc"), toc);
            File.WriteAllText(Path.Combine(folder, "game.dat"), dat);
            // The temporary folder is the working directory, so the relative game.toc argument and
            // dump both resolve there.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "deTOCicate.dll"));
            start.ArgumentList.Add("game.toc");
            using Process process = Process.Start(start);
            // Standard error is drained in the background so the child cannot stall on it while
            // stdout is read.
            process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        static string NewFolder()
        {
            // A GUID-named folder keeps each test's files apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void ExtractsEachEntryIntoDump()
        {
            string folder = NewFolder();
            // The second entry asks for 9 bytes from offset 5, yet the test expects only the five
            // bytes left.
            string output = Run(folder, "a.txt|0|5\nb.txt|5|9\n", "helloworld");
            Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "dump", "game_a.txt")));
            Assert.Equal("world", File.ReadAllText(Path.Combine(folder, "dump", "game_b.txt")));
            Assert.Contains("game_a.txt 0 5\n", output);
            Assert.Contains("game_b.txt 5 9\n", output);
            Assert.Contains("Done! Press any key to continue...", output);
        }

        [Fact]
        public void SkipsEntryOutsideDump()
        {
            string folder = NewFolder();
            string output = Run(folder, "x/../../evil|0|2\nok|2|2\n", "abcd");
            Assert.Contains("Skipping game_x/../../evil: path is outside the dump folder", output);
            // dump/game_x/../../evil resolves to folder/evil, one level above dump.
            Assert.False(File.Exists(Path.Combine(folder, "evil")));
            Assert.Equal(new[] { "game_ok" }, Array.ConvertAll(Directory.GetFileSystemEntries(Path.Combine(folder, "dump")), Path.GetFileName));
            Assert.Equal("cd", File.ReadAllText(Path.Combine(folder, "dump", "game_ok")));
        }
    }
}
