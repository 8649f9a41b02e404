// Lays out a stand-in Visual Studio 2010, 2012 and 2013 install for setup.exe: under ROOT the
// folders VisualStudio\<10.0|11.0|12.0>\Common7\IDE with devenv.exe and VSIXInstaller.exe (and the
// IDE's PublicAssemblies and debugger Visualizers folders), the help
// viewers Help\<v1.0|v2.0|v2.1> and Windows\system32\reg.exe (all copies of this program), and in
// the registry (MONO_REGISTRY_PATH) the values setup reads to find them: ProductDir, the help
// AppRoot and the content types of the files it packs into a VSIX. Setup finds reg.exe through the
// WinDir variable, which must point at ROOT\Windows.
using System;
using System.IO;
using Microsoft.Win32;

namespace VSPrograms
{
    static partial class Program
    {
        static int Install(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("VSPrograms ROOT   installs a stand-in Visual Studio under the folder ROOT");
                return 1;
            }
            string root = Path.GetFullPath(args[0]);
            // Where a 64-bit process (setup.exe under a 64-bit Mono) looks for the 32-bit IDE's keys.
            string software = IntPtr.Size == 4 ? @"SOFTWARE\" : @"SOFTWARE\Wow6432Node\";
            foreach (string version in new[] { "10.0", "11.0", "12.0" })
            {
                string productDir = Path.Combine(root, "VisualStudio", version);
                Copy(Path.Combine(productDir, "Common7", "IDE"), "devenv.exe", "VSIXInstaller.exe");
                Directory.CreateDirectory(Path.Combine(productDir, "Common7", "IDE", "PublicAssemblies"));
                Directory.CreateDirectory(Path.Combine(productDir, "Common7", "Packages", "Debugger", "Visualizers"));
                SetValue(software + @"Microsoft\VisualStudio\" + version + @"\Setup\VS", "ProductDir", productDir);
                // The per-user folder the IDE keeps its toolbox cache in.
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "VisualStudio", version));
            }
            foreach (string viewer in new[] { "v1.0:HelpLibManager.exe", "v2.0:HlpCtntMgr.exe", "v2.1:HlpCtntMgr.exe" })
            {
                string appRoot = Path.Combine(root, "Help", viewer.Split(':')[0]);
                Copy(appRoot, viewer.Split(':')[1]);
                SetValue(software + @"Microsoft\Help\" + viewer.Split(':')[0], "AppRoot", appRoot);
            }
            Copy(Path.Combine(root, "Windows", "system32"), "reg.exe");
            foreach (string type in new[] { ".dll:application/x-msdownload", ".pkgdef:text/plain", ".vsixmanifest:text/xml" })
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(type.Split(':')[0]))
                    key.SetValue("Content Type", type.Split(':')[1]);
            }
            Console.WriteLine("Stand-in Visual Studio 2010, 2012 and 2013 installed in " + root);
            Console.WriteLine("WinDir=" + Path.Combine(root, "Windows"));
            return 0;
        }

        static void Copy(string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            foreach (string name in names)
                File.Copy(Self, Path.Combine(folder, name), true);
        }

        static void SetValue(string key, string name, string value)
        {
            using (RegistryKey created = Registry.LocalMachine.CreateSubKey(key))
                created.SetValue(name, value);
        }
    }
}
