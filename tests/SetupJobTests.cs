/*
 * Runs each setup.exe command as a child process against a private copy of the built bin and
 * Wizards folders. It then checks the files, registry keys and tool logs each command leaves. The
 * constructor makes a unique temporary root and copies the base folders into it. It builds an
 * environment that puts the registry, home, data and Windows folders under that root, and runs
 * VSPrograms.exe to lay out the IDE folders under root/vs. Every Setup call reuses that
 * environment and uses root as its working folder. Registry keys are read back as the values.xml
 * files under the registry folder, and Dispose deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// Each setup.exe command run as a process, as the README starts it: on a copy of the base
    /// folder the build lays out, a temporary registry (MONO_REGISTRY_PATH, HOME) and a stand-in
    /// Visual Studio 2010/2012/2013 laid out by VSPrograms.exe.
    /// </summary>
    public class SetupJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root named by a new
        /// GUID.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "dalteria-setup-" + Guid.NewGuid().ToString("N"));
        readonly string basePath;
        readonly Dictionary<string, string> environment;

        public SetupJobTests()
        {
            basePath = Path.Combine(root, "base");
            // Copied from the test output folder, where the build puts both folders.
            foreach (string folder in new[] { "bin", "Wizards" })
                CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder), Path.Combine(basePath, folder));
            // MONO_REGISTRY_PATH sends registry writes to files under root/registry; HOME,
            // XDG_DATA_HOME and WinDir point the user, data and system folders under root;
            // MONO_IOMAP=all lets paths with backslashes or another letter case resolve.
            environment = new Dictionary<string, string>
            {
                ["MONO_IOMAP"] = "all",
                ["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry"),
                ["HOME"] = Path.Combine(root, "home"),
                ["XDG_DATA_HOME"] = Path.Combine(root, "home", "data"),
                ["WinDir"] = Path.Combine(root, "vs", "Windows"),
            };
            // Must exit with 0, or every test of the class fails before it starts.
            Assert.Equal(0, SetupRunner.Run("VSPrograms.exe", environment, root, out string output, Path.Combine(root, "vs")));
        }

        public void Dispose()
        {
            // Recursive, removing the copied folders, registry files and IDE folders together.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Copies files then recurses into each subfolder, recreating the tree under the target.
        /// </summary>
        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        /// <summary>Runs setup.exe on the temporary base folder; the output must end as expected.</summary>
        string Setup(bool succeeds, params string[] args)
        {
            // -p with the copied base folder goes after the test's own switches, so every command
            // works on the copy.
            var all = new List<string>(args) { "-p" + basePath };
            int rc = SetupRunner.Run("setup.exe", environment, root, out string output, all.ToArray());
            // The exit code must be 0 exactly when success is expected; the output is the failure
            // message, so a failed run shows what setup printed.
            Assert.True(succeeds == (rc == 0), output);
            Assert.Contains(succeeds ? "Command succeed" : "At least one step failed", output);
            return output;
        }

        /// <summary>
        /// For example, VS("10.0", "Common7", "IDE") gives root/vs/VisualStudio/10.0/Common7/IDE.
        /// </summary>
        string VS(string version, params string[] path) => Path.Combine(root, "vs", "VisualStudio", version, Path.Combine(path));

        /// <summary>A small assembly put where setup takes a product DLL from (setup only copies it);
        /// the build lays out the toolkit and the wizard's connector in the release folders only.</summary>
        void PutAssembly(string relativePath)
        {
            string target = Path.Combine(basePath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Overwrites, so an existing file at that place is replaced.
            File.Copy(typeof(Assert).Assembly.Location, target, true);
        }

        /// <summary>The values.xml of the registry keys whose folder name matches the pattern.</summary>
        string[] RegistryKeys(string pattern)
        {
            // Searches every depth below the registry folder; each matching folder is one key
            // whose values are held in its values.xml.
            string[] keys = Directory.GetDirectories(environment["MONO_REGISTRY_PATH"], pattern, SearchOption.AllDirectories);
            return Array.ConvertAll(keys, key => File.ReadAllText(Path.Combine(key, "values.xml")));
        }

        [Fact]
        public void RegistryOptionWritesAndRemovesTheInstallDirKey()
        {
            Setup(true, "-i", "-oR");
            // Install with -oR writes exactly one installdir key valued with the base path.
            Assert.Contains(">" + basePath + "</value>", Assert.Single(RegistryKeys("installdir")));

            Setup(true, "-u", "-oR");
            Assert.Empty(RegistryKeys("installdir"));
        }

        [Fact]
        public void VisualizerOptionCopiesAndRemovesTheVisualizer()
        {
            // The visualizer is declared for VS2012 only, with $vsversion$ in its name; the test
            // supplies VizVS2012.dll and expects it installed as Viz.dll.
            File.WriteAllText(Path.Combine(basePath, @"bin/sdnet/Visualizer.setup"),
                "<Setup><VisualizerInfo><Visualizer FileName=\"Viz$vsversion$.dll\" SupportedVersion=\"VS2012\" UninstallOnly=\"false\" /></VisualizerInfo></Setup>");
            PutAssembly("bin/sdnet/v40/private/VizVS2012.dll");
            // VS2012 is laid out in the 11.0 folder.
            string installed = VS("11.0", "Common7", "Packages", "Debugger", "Visualizers", "Viz.dll");

            Assert.Contains("VS2012: The Visualizer 'Viz.dll' has been installed", Setup(true, "-i", "-oV"));
            Assert.True(File.Exists(installed));

            Setup(true, "-u", "-oV");
            Assert.False(File.Exists(installed));
        }

        [Fact]
        public void WizardOptionInstallsAndRemovesAddInTemplatesRegistryAndConnector()
        {
            string addIn = "/usr/share/Microsoft/VisualStudio/10.0/Addins/DalteRiaV80.AddIn";
            string template = VS("12.0", "Common7", "IDE", "ItemTemplates", "VisualBasic", "DalteRia", "DalteRiaWF_VB.zip");
            string connector = VS("11.0", "Common7", "IDE", "PublicAssemblies", "DalteRia.Wizard.VSNetConnectorV80.dll");
            string devenvLog = VS("10.0", "Common7", "IDE", "devenv.exe.log");

            Setup(true, "-i", "-oW");
            // The add-in file is read as UTF-16 and must name the connector in the 10.0 folder.
            Assert.Contains(VS("10.0") + @"\Common7\IDE\PublicAssemblies\DalteRia.Wizard.VSNetConnectorV80.dll", File.ReadAllText(addIn, Encoding.Unicode));
            Assert.True(File.Exists(template));
            Assert.True(File.Exists(connector));
            Assert.Contains(">" + VS("11.0") + @"\Common7\IDE\PublicAssemblies</value>", Assert.Single(RegistryKeys("dalteria wizard vs2012")));
            // devenv.exe.log holds the arguments devenv was run with: one run with
            // /installvstemplates after install.
            Assert.Equal("/installvstemplates", File.ReadAllText(devenvLog).Trim());

            Setup(true, "-u", "-oW");
            Assert.False(File.Exists(addIn));
            Assert.False(File.Exists(template));
            Assert.False(File.Exists(connector));
            Assert.Empty(RegistryKeys("dalteria wizard vs2012"));
            // Uninstall ran devenv once more, giving two lines.
            Assert.Equal(2, File.ReadAllLines(devenvLog).Length);
        }

        [Fact]
        public void ToolboxOptionInstallsAndRemovesThePackageAndAssemblyFolders()
        {
            string extensions = VS("10.0", "Common7", "IDE", "Extensions");

            // Install reports the toolbox for each IDE version found; the VS2013 line is one of
            // them.
            Assert.Contains("VS2013: The toolbox has been registred for FW4_0", Setup(true, "-i", "-oT"));
            // Exactly one package folder for FW4_0 is created in the 10.0 Extensions folder.
            string package = Assert.Single(Directory.GetDirectories(extensions, "DalteRia.*.FW4_0.*"));
            Assert.Contains(@"ToolboxControlsInstaller\DalteRia.Toolkit, Version=8.3.0.0, Culture=neutral, PublicKeyToken=null]",
                            File.ReadAllText(Path.Combine(package, "DalteRia.Toolkit.pkgdef"), Encoding.Unicode));
            Assert.True(File.Exists(Path.Combine(package, "DalteRia.Toolkit.dll")));
            Assert.True(File.Exists(Path.Combine(package, "licence.txt")));
            string[] folders = RegistryKeys("*v08.30.000");
            Assert.Equal(2, folders.Length);
            // Both keys point to the v40/public folder of the copy.
            Assert.All(folders, key => Assert.Contains(Path.Combine(basePath, "bin/sdnet/v40/public") + "</value>", key));

            // Already installed (1001): setup uninstalls the package and installs it again, from a
            // configuration that holds only the toolbox.
            string config = Path.Combine(basePath, "bin/sdnet/DalteRia.setup");
            // Removes every AddInInfo and WizardInfo block; \1 makes the closing tag match the
            // opening one, Singleline lets . cross lines, and the lazy .*? stops at the first
            // closing tag.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<(AddIn|Wizard)Info>.*?</\\1Info>", "", RegexOptions.Singleline));
            // -tVS2010 limits the run to one version, the one whose package already exists.
            Assert.Contains("VS2010: The toolbox has been registred for FW4_0", Setup(true, "-i", "-oT", "-tVS2010"));

            Assert.Contains("VS2010: The toolbox has been unregistred for FW4_0", Setup(true, "-u", "-oT"));
            // Uninstall leaves the Extensions folder empty and removes both keys.
            Assert.Empty(Directory.GetDirectories(extensions));
            Assert.Empty(RegistryKeys("*v08.30.000"));
        }

        [Fact]
        public void HelpOptionRunsTheHelpViewers()
        {
            string helpFile = Path.Combine(basePath, @"bin\sdwin32\HelpFiles\HelpContentSetup.msha");
            Setup(true, "-i", "-oH");
            Setup(true, "-u", "-oH");

            // Each help program logs its arguments one run per line; entries 1 and 2 are read as
            // the install and uninstall runs.
            string[] helpLibManager = File.ReadAllLines(Path.Combine(root, "vs/Help/v1.0/HelpLibManager.exe.log"));
            Assert.Contains("/sourceMedia " + helpFile + " /install /silent", helpLibManager[1]);
            Assert.EndsWith("/uninstall /silent", helpLibManager[2]);
            string[] helpContentManager = File.ReadAllLines(Path.Combine(root, "vs/Help/v2.1/HlpCtntMgr.exe.log"));
            Assert.StartsWith("/operation install /catalogName VisualStudio12 /sourceUri " + helpFile, helpContentManager[1]);
            Assert.StartsWith("/operation uninstall /catalogName VisualStudio12", helpContentManager[2]);
        }

        [Fact]
        public void InstallAndUninstallWithoutRegistrationRunNeitherDevenvNorVSIXInstaller()
        {
            string template = VS("11.0", "Common7", "IDE", "ItemTemplates", "CSharp", "DalteRia", "DalteRiaWF_CS.zip");

            // -i- installs without registration and -tVS2012 limits the run to one version; with
            // -v4 the output carries the Diagnostic lines checked below.
            string output = Setup(true, "-i-", "-tVS2012", "-v4");
            Assert.Contains("Diagnostic - Starting process " + Path.Combine(root, "vs/Windows/system32") + @"\reg.exe", output);
            Assert.Matches(@"Info - File .* created for VS2012/FW4_0", output);
            Assert.True(File.Exists(template));
            Assert.True(File.Exists("/usr/share/Microsoft/VisualStudio/11.0/Addins/DalteRiaV80.AddIn"));
            // Only the chosen version's folders get templates.
            Assert.False(Directory.Exists(VS("10.0", "Common7", "IDE", "ItemTemplates")));
            // No log means VSIXInstaller was never started.
            Assert.False(File.Exists(VS("11.0", "Common7", "IDE", "VSIXInstaller.exe.log")));

            Setup(true, "-u-", "-tVS2012");
            Assert.False(File.Exists(template));
            Assert.False(File.Exists("/usr/share/Microsoft/VisualStudio/11.0/Addins/DalteRiaV80.AddIn"));
            // No log means devenv ran neither at install nor at uninstall.
            Assert.False(File.Exists(VS("11.0", "Common7", "IDE", "devenv.exe.log")));
        }

        [Fact]
        public void DebugInstallTakesTheDebugFoldersAndLeavesHelpOut()
        {
            // Debug copies that the -d install takes instead of the release files.
            PutAssembly("bin/sdnet/v40/public/debug/DalteRia.Toolkit.dll");
            PutAssembly("bin/sdnet/v40/private/debug/DalteRia.Wizard.VSNetConnectorV80.dll");

            // -d with -oF is expected to install the connector, one toolbox package and the
            // installdir key, but not to run the help programs.
            Setup(true, "-d", "-oF", "-tVS2010");
            Assert.True(File.Exists(VS("10.0", "Common7", "IDE", "PublicAssemblies", "DalteRia.Wizard.VSNetConnectorV80.dll")));
            Assert.Single(Directory.GetDirectories(VS("10.0", "Common7", "IDE", "Extensions")));
            Assert.Single(RegistryKeys("installdir"));
            Assert.False(File.Exists(Path.Combine(root, "vs/Help/v1.0/HelpLibManager.exe.log")));

            Setup(true, "-u", "-oF", "-tVS2010");
            Assert.Empty(Directory.GetDirectories(VS("10.0", "Common7", "IDE", "Extensions")));
        }

        [Fact]
        public void CleanCommandDeletesTheToolboxCache()
        {
            // The cache of the 12.0 folder, which setup reports as VS2013.
            string cache = Path.Combine(environment["XDG_DATA_HOME"], "Microsoft", "VisualStudio", "12.0", "toolbox.tbd");
            File.WriteAllText(cache, "");

            string output = Setup(true, "-c");
            // -c empties each version's cache and counts the files it deleted: one for VS2013,
            // none for VS2010.
            Assert.Contains("Toolbox cache of VS2013 emptied. 1 file(s) deleted", output);
            Assert.Contains("Toolbox cache of VS2010 emptied. 0 file(s) deleted", output);
            Assert.False(File.Exists(cache));
        }

        [Fact]
        public void MakeCommandRegeneratesTheMakefileSection()
        {
            string makefile = Path.Combine(basePath, "Wizards", "VSInstallFiles", "makefile");

            // The makefile path follows -m directly, with no separator.
            Assert.Contains("Done", Setup(true, "-m" + makefile));
            string text = File.ReadAllText(makefile);
            Assert.StartsWith("# Builds the wizard zips", text);
            // Carriage returns are stripped so the expected text can use bare newlines; the end
            // check below expects the file's CRLF endings.
            Assert.Contains("ALL:: \\\n    $(ZipDst)\\DalteRiaWF_CS.zip \\\n    $(ZipDst)\\DalteRiaWF_VB.zip \\", text.Replace("\r", ""));
            Assert.Contains("sdzip -z$(ZipDst)\\DalteRiaWF_VB.zip -q -r -f_VS????,_VS2010 $(ZipSrc)\\DalteRiaWF_VB\\*.*", text);
            Assert.EndsWith("#ENDGENERATEDSECTION\r\n", text);
        }

        [Fact]
        public void KeyCommandsAreRefusedByTheLicenceLibrary()
        {
            // Both key commands must fail: -k with no key and -k with a key the library rejects.
            Assert.Contains("Error - No key registred", Setup(false, "-k"));
            Assert.Contains("Info - Invalid key", Setup(false, "-k:ABCD-EFGH-IJKL"));
        }
    }
}
