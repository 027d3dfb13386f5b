/*
 * Starts the compiled PythonMain launcher under mono and checks what it prints, the exit code it
 * returns and which folder it works in. Run and TempDir are shared helpers, and each test deletes
 * its temporary folder in finally. The second test copies the launcher to a new folder to show
 * that the program is found next to the launcher, not in the working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PythonMain.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// The PythonMain build folder, found as a sibling of the test assembly's folder.
        /// </summary>
        static readonly string launcherDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "PythonMain"));

        // mono で MONO_IOMAP=all のもとランチャーを起動し、標準出力と終了コードを返す。
        static (string output, int code) Run(string launcher, string workDir, string args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + launcher + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workDir };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // Reading stdout to the end before WaitForExit keeps a full pipe buffer from
                // blocking the child.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (output, p.ExitCode);
            }
        }

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pymain" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void RunsExampleWithArgumentsInCallersFolder()
        {
            string work = TempDir();
            try
            {
                var (output, code) = Run(Path.Combine(launcherDir, "script.exe"), work, "a b");
                Assert.Equal("2 args: a b", output.Trim());
                // The exit code equals the argument count: "a b" gives 2.
                Assert.Equal(2, code);
                // args.txt is written to the working directory passed to Run, not to the
                // launcher's folder.
                Assert.Equal("a b\n", File.ReadAllText(Path.Combine(work, "args.txt")));
            }
            finally { Directory.Delete(work, true); }
        }

        [Fact]
        public void LauncherLoadsItsProgramFromItsOwnFolderWhereverItIsCopied()
        {
            string dir = TempDir();
            try
            {
                // コンパイル済みプログラム (script.exe.dll) を除いてランチャーだけを写すと、エラーを出して -1
                foreach (string f in Directory.GetFiles(launcherDir))
                    if (Path.GetFileName(f) != "script.exe.dll") File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
                // The working directory is the temp root, so the launcher cannot pick up its
                // program from the current folder.
                var (output, code) = Run(Path.Combine(dir, "script.exe"), Path.GetTempPath(), "a b");
                Assert.StartsWith("Error occurred: ", output);
                // The launcher's -1 shows up as 255 because Unix exit statuses keep only the low 8
                // bits.
                Assert.Equal(255, code);

                // プログラムを横に置けば、どこに写しても走る
                File.Copy(Path.Combine(launcherDir, "script.exe.dll"), Path.Combine(dir, "script.exe.dll"));
                (output, code) = Run(Path.Combine(dir, "script.exe"), dir, "a b");
                Assert.Equal("2 args: a b", output.Trim());
                Assert.Equal(2, code);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
