/*
 * Checks that the toolkit's install folder lookup returns an empty string before setup runs and
 * the test's base directory after setup.exe -i -oR has registered it. Each test instance points
 * MONO_REGISTRY_PATH at a fresh temp folder, so the registry starts empty. Dispose restores the
 * old value and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalteRia.Toolkit;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// The toolkit finds the install folder in the registry key that setup.exe -i -oR writes,
    /// through advapi32 (the stand-in of stubs/Win32Native, mapped by DalteRia.Toolkit.dll.config).
    /// </summary>
    [Collection("Runtime")]
    public class ToolkitInstallDirTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps concurrent or leftover runs from sharing a registry.
        /// </summary>
        readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "dalteria-installdir-" + Guid.NewGuid().ToString("N"));
        readonly string m_strOldRegistry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");

        public ToolkitInstallDirTests()
        {
            Directory.CreateDirectory(m_strRoot);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_strRoot, "registry"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", m_strOldRegistry);
            Directory.Delete(m_strRoot, true);
        }

        [Fact]
        public void InstallFolderIsTheOneSetupRegistered()
        {
            Assert.Equal("", Util.GetRepInstallDir());

            var env = new Dictionary<string, string>
            {
                ["MONO_IOMAP"] = "all",
                ["MONO_REGISTRY_PATH"] = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
                ["HOME"] = m_strRoot,
            };
            // The child process gets the same registry path and a HOME inside the temp folder. The
            // run must exit with 0; otherwise its output becomes the failure message.
            Assert.True(SetupRunner.Run("setup.exe", env, m_strRoot, out string strOutput, "-i", "-oR") == 0, strOutput);

            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, Util.GetRepInstallDir());
        }
    }
}
