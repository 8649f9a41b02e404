// Stand-in for Visual Studio running a template wizard: VSHost.exe reads a .vstemplate and calls
// the wizard it names as Visual Studio does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.VisualStudio.TemplateWizard;

namespace VisualStudio
{
    /// <summary>
    /// Visual Studio's part in running a template wizard, and no more: it reads the .vstemplate,
    /// creates the wizard class its WizardExtension names, and calls IWizard in Visual Studio's
    /// order over a solution folder (see Dte.cs):
    /// RunStarted(DTE, replacements, run kind, { .vstemplate path }); the template's projects
    /// (ProjectFinishedGenerating for each) or items (ProjectItemFinishedGenerating for each);
    /// BeforeOpeningFile for the items opened in the editor; RunFinished. It then lists the
    /// solution's projects and their items.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: VSHost.exe TEMPLATE.vstemplate SOLUTION-FOLDER [NAME] [-p:PROJECT] [-f:FRAMEWORK] [-wdx:ANSWERS.wdx] [-P:NAME=VALUE]...\n"
            + "  NAME       the item's file name (item template) or the project's name (project templates)\n"
            + "  -p         the project an item is added to (default: the solution's first, created if none)\n"
            + "  -f         the target framework version ($targetframeworkversion$, default 4.8)\n"
            + "  -wdx       answers saved by the wizard (Ctrl+Shift+Finish) instead of its steps\n"
            + "  -P         a custom parameter, as a .vstemplate's CustomParameter\n"
            + "Exit code: 0 done, 1 cancelled, 2 error.";

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> listPos = args.Where(a => !a.StartsWith("-")).ToList();
            if (listPos.Count < 2)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            try
            {
                Dictionary<string, string> options = new Dictionary<string, string>();
                Dictionary<string, string> custom = new Dictionary<string, string>();
                foreach (string strArg in args.Where(a => a.StartsWith("-") && a.IndexOf(':') > 1))
                {
                    string strOption = strArg.Substring(1, strArg.IndexOf(':') - 1), strValue = strArg.Substring(strArg.IndexOf(':') + 1);
                    if (strOption == "P" && strValue.IndexOf('=') > 0)
                        custom[strValue.Substring(0, strValue.IndexOf('='))] = strValue.Substring(strValue.IndexOf('=') + 1);
                    else
                        options[strOption] = strValue;
                }
                string strAnswers;
                if (options.TryGetValue("wdx", out strAnswers))
                    custom["WizardData"] = Path.GetFullPath(strAnswers);
                string strProject, strFramework;
                options.TryGetValue("p", out strProject);
                if (!options.TryGetValue("f", out strFramework))
                    strFramework = "4.8";

                Dte dte = new Dte(listPos[1]);
                Run(Path.GetFullPath(listPos[0]), dte, listPos.Count > 2 ? listPos[2] : null, strProject, strFramework, custom);
                foreach (Project project in dte.Solution.ProjectList)
                {
                    Console.WriteLine(project.FullName);
                    foreach (string strItem in project.ItemPaths)
                        Console.WriteLine("  " + strItem);
                }
                return 0;
            }
            catch (WizardCancelledException)
            {
                Console.Error.WriteLine("The wizard was cancelled.");
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 2;
            }
        }

        static XElement Child(XElement elem, string strName)
        {
            return elem == null ? null : elem.Elements().FirstOrDefault(e => e.Name.LocalName == strName);
        }

        static IEnumerable<XElement> Children(XElement elem, string strName)
        {
            return elem == null ? Enumerable.Empty<XElement>() : elem.Elements().Where(e => e.Name.LocalName == strName);
        }

        static string Replace(string strText, Dictionary<string, string> replacements)
        {
            foreach (KeyValuePair<string, string> pair in replacements.Where(p => p.Key.StartsWith("$")))
                strText = strText.Replace(pair.Key, pair.Value);
            return strText;
        }

        /// <summary>Runs the template's wizard over the solution of dte, as Visual Studio does.</summary>
        public static void Run(string strTemplate, Dte dte, string strName, string strProject, string strFramework, Dictionary<string, string> custom)
        {
            XElement root = XDocument.Load(strTemplate).Root;
            XElement data = Child(root, "TemplateData");
            XElement content = Child(root, "TemplateContent");
            XElement extension = Child(root, "WizardExtension");
            string strType = (string)root.Attribute("Type");
            string strProjectExt = (string)Child(data, "ProjectType") == "VisualBasic" ? ".vbproj" : ".csproj";
            strName = strName ?? (string)Child(data, "DefaultName") ?? (string)Child(data, "Name");

            // Only these few reserved parameters are filled in. Visual Studio also supplies
            // others, such as $guid1$ to $guid10$, $time$, $year$, $username$ and $machinename$.
            // Those stay unreplaced in this stub's output.
            Dictionary<string, string> replacements = new Dictionary<string, string>
            {
                { "$targetframeworkversion$", strFramework },
                { "$solutiondirectory$", dte.Solution.Folder },
                { "$specifiedsolutionname$", Path.GetFileName(dte.Solution.Folder) },
            };
            foreach (XElement param in Children(Child(content, "CustomParameters"), "CustomParameter"))
                replacements[(string)param.Attribute("Name")] = (string)param.Attribute("Value");
            foreach (KeyValuePair<string, string> pair in custom)
                replacements[pair.Key] = pair.Value;

            WizardRunKind eKind;
            if (strType == "Item")
            {
                eKind = WizardRunKind.AsNewItem;
                dte.ActiveProject = dte.Solution.ProjectList.FirstOrDefault(p => strProject == null || string.Equals(p.Name, strProject, StringComparison.OrdinalIgnoreCase))
                    ?? dte.Solution.AddProject(strProject ?? Path.GetFileName(dte.Solution.Folder), strProjectExt);
                replacements["$rootname$"] = strName;
                // $safeitemname$ is only the file name without its extension. Visual Studio also
                // strips from it the characters an identifier can't hold.
                replacements["$safeitemname$"] = replacements["$safeitemrootname$"] = Path.GetFileNameWithoutExtension(strName);
                // $rootnamespace$ is the project's name here. Visual Studio uses the project's
                // RootNamespace property, which can differ from the name.
                replacements["$projectname$"] = replacements["$safeprojectname$"] = replacements["$rootnamespace$"] = dte.ActiveProject.Name;
            }
            else
            {
                eKind = strType == "ProjectGroup" ? WizardRunKind.AsMultiProject : WizardRunKind.AsNewProject;
                // $safeprojectname$ is the name exactly as given. Visual Studio makes it into a
                // valid identifier first.
                replacements["$projectname$"] = replacements["$safeprojectname$"] = replacements["$rootnamespace$"] = strName;
                replacements["$destinationdirectory$"] = Path.Combine(dte.Solution.Folder, strName);
            }

            IWizard wizard = null;
            if (extension != null)
            {
                Assembly assembly = Assembly.Load((string)Child(extension, "Assembly"));
                wizard = (IWizard)Activator.CreateInstance(assembly.GetType((string)Child(extension, "FullClassName"), true));
                wizard.RunStarted(Automation.Face<EnvDTE.DTE>(dte), replacements, eKind, new object[] { strTemplate });
            }

            List<ProjectItem> listOpened = new List<ProjectItem>();
            if (eKind == WizardRunKind.AsNewItem)
            {
                foreach (XElement item in Children(content, "ProjectItem"))
                {
                    ProjectItem added = AddItem(item, Path.GetDirectoryName(strTemplate), dte.ActiveProject.Folder, replacements, dte.ActiveProject, wizard, listOpened);
                    if (wizard != null && added != null)
                        wizard.ProjectItemFinishedGenerating(Automation.Face<EnvDTE.ProjectItem>(added));
                }
            }
            else
            {
                // Each project's name and .vstemplate.
                List<KeyValuePair<string, string>> listProjects = new List<KeyValuePair<string, string>>();
                if (eKind == WizardRunKind.AsMultiProject)
                {
                    foreach (XElement link in Child(content, "ProjectCollection").Descendants().Where(e => e.Name.LocalName == "ProjectTemplateLink"))
                    {
                        string strSub = Path.Combine(Path.GetDirectoryName(strTemplate), link.Value.Trim().Replace('\\', Path.DirectorySeparatorChar));
                        listProjects.Add(new KeyValuePair<string, string>(Replace((string)link.Attribute("ProjectName") ?? strName, replacements), strSub));
                    }
                }
                else
                {
                    listProjects.Add(new KeyValuePair<string, string>(strName, strTemplate));
                }
                foreach (KeyValuePair<string, string> pair in listProjects)
                {
                    Dictionary<string, string> projReplacements = new Dictionary<string, string>(replacements);
                    projReplacements["$projectname$"] = projReplacements["$safeprojectname$"] = projReplacements["$rootnamespace$"] = pair.Key;
                    // The project is created from the template's project file, its parameters
                    // replaced where the template says so; its items are copied in beside it.
                    string strTemplateDir = Path.GetDirectoryName(pair.Value);
                    XElement projContent = Child(Child(XDocument.Load(pair.Value).Root, "TemplateContent"), "Project");
                    string strProjectFile = Path.Combine(strTemplateDir, (string)projContent.Attribute("File"));
                    string strProjectText = File.ReadAllText(strProjectFile);
                    if ((string)projContent.Attribute("ReplaceParameters") == "true")
                        strProjectText = Replace(strProjectText, projReplacements);
                    Project project = dte.Solution.AddProject(pair.Key, Path.GetExtension(strProjectFile), strProjectText);
                    foreach (XElement item in projContent.Descendants().Where(e => e.Name.LocalName == "ProjectItem"))
                        AddItem(item, strTemplateDir, project.Folder, projReplacements, project, wizard, listOpened);
                    if (wizard != null)
                        wizard.ProjectFinishedGenerating(Automation.Face<EnvDTE.Project>(project));
                }
            }

            if (wizard != null)
            {
                foreach (ProjectItem item in listOpened)
                    wizard.BeforeOpeningFile(Automation.Face<EnvDTE.ProjectItem>(item));
                wizard.RunFinished();
            }
        }

        /// <summary>
        /// Copies a template's item into the project (its $parameters$ replaced where the template
        /// says so) and lists it there, unless the wizard declines it.
        /// </summary>
        static ProjectItem AddItem(XElement item, string strTemplateDir, string strProjectDir, Dictionary<string, string> replacements, Project project, IWizard wizard, List<ProjectItem> listOpened)
        {
            string strSource = item.Value.Trim();
            string strTarget = Replace((string)item.Attribute("TargetFileName") ?? strSource, replacements);
            string strDest = Path.Combine(strProjectDir, strTarget.Replace('\\', Path.DirectorySeparatorChar));
            if (wizard != null && !wizard.ShouldAddProjectItem(strDest))
                return null;
            string strText = File.ReadAllText(Path.Combine(strTemplateDir, strSource.Replace('\\', Path.DirectorySeparatorChar)));
            if ((string)item.Attribute("ReplaceParameters") == "true")
                strText = Replace(strText, replacements);
            Directory.CreateDirectory(Path.GetDirectoryName(strDest));
            File.WriteAllText(strDest, strText);
            ProjectItem added = project.ProjectItems.AddFromFile(strDest);
            if ((string)item.Attribute("OpenInEditor") == "true")
                listOpened.Add(added);
            return added;
        }
    }
}
