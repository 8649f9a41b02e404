using System.Diagnostics;
using System.IO;

namespace DalteRia.Tests
{
    /// <summary>Runs setup.exe as a user starts it and gives back its exit code and console output.</summary>
    static class SetupRunner
    {
        public static int Run(string workDir, out string output, params string[] args)
        {
            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "setup.exe");
            var psi = new ProcessStartInfo(exe, string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workDir ?? Path.GetTempPath(),
            };
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
