// Stand-in for the Windows and Visual Studio programs that setup.exe starts: devenv.exe,
// VSIXInstaller.exe, h2reg.exe, HelpLibManager.exe, HlpCtntMgr.exe and Windows' reg.exe. This one
// program is copied under each of those names and acts by the name it is started under. Each
// records its command line in <name>.exe.log beside it; VSIXInstaller and reg also do their work.
// Started as VSPrograms.exe ROOT, it lays out a stand-in Visual Studio install (StandInInstall.cs).
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Microsoft.Win32;

namespace VSPrograms
{
    static partial class Program
    {
        static string Self => typeof(Program).Assembly.Location;

        static int Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Self).ToLowerInvariant();
            if (name == "vsprograms")
                return Install(args);
            File.AppendAllText(Self + ".log", string.Join(" ", args) + Environment.NewLine);
            try
            {
                switch (name)
                {
                    case "reg":
                        return args.Length == 2 && args[0].Equals("IMPORT", StringComparison.OrdinalIgnoreCase) ? Import(args[1]) : 1;
                    case "vsixinstaller":
                        return Vsix(args);
                    default:
                        return 0;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
                return 1;
            }
        }

        /// <summary>VSIXInstaller: installs a package into Extensions\<Id> beside the program, or
        /// removes it with /uninstall:Id; 1001 when already installed, 2003 when not installed.</summary>
        static int Vsix(string[] args)
        {
            string extensions = Path.Combine(Path.GetDirectoryName(Self), "Extensions"), package = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/uninstall:", StringComparison.OrdinalIgnoreCase))
                {
                    string installed = Path.Combine(extensions, arg.Substring("/uninstall:".Length));
                    if (!Directory.Exists(installed))
                        return 2003;
                    Directory.Delete(installed, true);
                    return 0;
                }
                if (File.Exists(arg))
                    package = arg;
            }
            using (ZipArchive zip = ZipFile.OpenRead(package))
            {
                XmlDocument manifest = new XmlDocument();
                using (Stream stream = zip.GetEntry("extension.vsixmanifest").Open())
                    manifest.Load(stream);
                string id = ((XmlElement)manifest.GetElementsByTagName("Identifier")[0]).GetAttribute("Id");
                string target = Path.Combine(extensions, id);
                if (Directory.Exists(target))
                    return 1001;
                zip.ExtractToDirectory(target);
            }
            return 0;
        }

        /// <summary>reg IMPORT: writes the keys and values of a .reg file into the registry;
        /// [-key] deletes a key, "name"=- a value. Values are strings or dword:.</summary>
        static int Import(string file)
        {
            RegistryKey key = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line == "" || line[0] == ';' || line.StartsWith("Windows Registry Editor") || line == "REGEDIT4")
                    continue;
                if (line[0] == '[')
                {
                    key?.Close();
                    key = null;
                    string path = line.Substring(1, line.Length - 2);
                    bool delete = path.StartsWith("-");
                    if (delete)
                        path = path.Substring(1);
                    int slash = path.IndexOf('\\');
                    RegistryKey root = Root(path.Substring(0, slash));
                    if (delete)
                        root.DeleteSubKeyTree(path.Substring(slash + 1), false);
                    else
                        key = root.CreateSubKey(path.Substring(slash + 1));
                    continue;
                }
                int i = 0;
                string name = line[0] == '@' ? "" : Quoted(line, ref i);
                string data = line.Substring(line.IndexOf('=', i) + 1).Trim();
                i = 0;
                if (data == "-")
                    key.DeleteValue(name, false);
                else if (data.StartsWith("dword:"))
                    key.SetValue(name, Convert.ToInt32(data.Substring(6), 16), RegistryValueKind.DWord);
                else
                    key.SetValue(name, Quoted(data, ref i), RegistryValueKind.String);
            }
            key?.Close();
            return 0;
        }

        /// <summary>The quoted string that starts at i, with \\ and \" unescaped; i ends past it.</summary>
        static string Quoted(string text, ref int i)
        {
            if (text[i] != '"')
                throw new FormatException("Unsupported line: " + text);
            var result = new System.Text.StringBuilder();
            for (i++; text[i] != '"'; i++)
                result.Append(text[i] == '\\' ? text[++i] : text[i]);
            i++;
            return result.ToString();
        }

        static RegistryKey Root(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
                case "HKEY_USERS": return Registry.Users;
                default: throw new ArgumentException("Invalid key name " + name);
            }
        }
    }
}
