/*
 * starts a built program under mono, writes the given input (none in the shorter overload) to its
 * standard input and closes it so the program sees end of input, reads all output, waits for exit
 * and returns the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // runs one of the built programs under mono and collects what it prints
    static class ProgramRun
    {
        public static int Run(string exe, string args, string workDir, out string output)
        {
            return Run(exe, args, workDir, null, out output);
        }

        public static int Run(string exe, string args, string workDir, string input, out string output)
        {
            // an absolute exe path passes through Path.Combine unchanged, which is how
            // ClrEnvironmentTests points outside the test directory.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardInput = true;
            // MONO_IOMAP=all makes mono overlook case and backslash differences in file paths.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.WorkingDirectory = workDir ?? Path.GetTempPath();
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
