/*
 * Runs the built updater as its own process in a fresh folder, with TempUpdate as the staging
 * folder. One test expects staged files copied in, staging removed, the main program's start line
 * on redirected output, and the updater exiting by itself. The other forces a copy error and
 * expects a dated log entry while the updater keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ProgSynchroHand.Tests
{
    public class FrmSynchroTests
    {
        // A fresh application folder holding the built updater, its libraries and the stand-in.
        private static string NewAppFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "synchro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "TempUpdate"));
            // Only top-level files are copied, so the test output directory must hold
            // ProgSynchroHand.exe and what it loads or starts.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        private static Process StartUpdater(string dir)
        {
            var info = new ProcessStartInfo(Path.Combine(dir, "ProgSynchroHand.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            return Process.Start(info);
        }

        [Fact]
        public void CopiesStagedFilesThenStartsMainProgramAndExits()
        {
            string dir = NewAppFolder();
            // a.txt already exists so that its overwrite is checked; b.txt and sub/c.txt check new
            // files and nested folders.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "old");
            File.WriteAllText(Path.Combine(dir, "TempUpdate", "a.txt"), "new a");
            File.WriteAllText(Path.Combine(dir, "TempUpdate", "b.txt"), "new b");
            Directory.CreateDirectory(Path.Combine(dir, "TempUpdate", "sub"));
            File.WriteAllText(Path.Combine(dir, "TempUpdate", "sub", "c.txt"), "new c");

            using (Process updater = StartUpdater(dir))
            {
                // The 60000 ms bound stops a hung window from blocking the test run.
                Assert.True(updater.WaitForExit(60000), "the updater did not exit by itself");
                Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a.txt")));
                Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "b.txt")));
                Assert.Equal("new c", File.ReadAllText(Path.Combine(dir, "sub", "c.txt")));
                Assert.False(Directory.Exists(Path.Combine(dir, "TempUpdate")));
                // The updater has exited, so ReadToEnd returns; the line is printed by the main
                // program, which shows it was started and wrote to this pipe.
                Assert.Contains("PTMS stand-in started in", updater.StandardOutput.ReadToEnd());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FailedCopyIsLoggedAndLeavesStagingAndWindowInPlace()
        {
            string dir = NewAppFolder();
            // A file in the application folder has the staged folder's name, so the copy throws.
            File.WriteAllText(Path.Combine(dir, "sub"), "old");
            Directory.CreateDirectory(Path.Combine(dir, "TempUpdate", "sub"));
            File.WriteAllText(Path.Combine(dir, "TempUpdate", "sub", "c.txt"), "new c");
            string log = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log");

            using (Process updater = StartUpdater(dir))
            {
                try
                {
                    // Polls up to 300 times, 100 ms apart, about 30 seconds in all.
                    for (int i = 0; i < 300 && !File.Exists(log); i++)
                        Thread.Sleep(100);
                    // The extra wait gives the entry time to be written before the file is read.
                    Thread.Sleep(500);
                    // The log must start with a bracketed timestamp, then the fixed message and
                    // some error text.
                    Assert.Matches(@"^\[[-0-9 :]+\]:同步并启动OnlineUpdate过程中出现错误:\S", File.ReadAllText(log));
                    Assert.True(File.Exists(Path.Combine(dir, "TempUpdate", "sub", "c.txt")));
                    Assert.False(updater.HasExited, "the window should stay open");
                }
                finally
                {
                    // Kill sits in finally so the updater is ended even when an assertion fails,
                    // letting the folder be deleted.
                    updater.Kill();
                }
            }
            Directory.Delete(dir, true);
        }
    }
}
