/*
 * Starts a program from the test output folder as a child process with the given arguments and
 * extra environment variables, and captures its standard output and exit code. The short overload
 * runs setup.exe with no extra variables.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DalteRia.Tests
{
    /// <summary>Runs setup.exe (or another program of the test folder) as a user starts it and gives
    /// back its exit code and console output.</summary>
    static class SetupRunner
    {
        public static int Run(string workDir, out string output, params string[] args)
        {
            return Run("setup.exe", null, workDir, out output, args);
        }

        public static int Run(string program, IDictionary<string, string> environment, string workDir, out string output, params string[] args)
        {
            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, program);
            // Arguments are joined with single spaces and no quoting.
            var psi = new ProcessStartInfo(exe, string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workDir ?? Path.GetTempPath(),
            };
            // A null environment adds nothing; given variables are set over the inherited ones.
            foreach (var variable in environment ?? new Dictionary<string, string>())
                psi.EnvironmentVariables[variable.Key] = variable.Value;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe while the test waits for it to exit.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
