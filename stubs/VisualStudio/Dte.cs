// Stand-in for Visual Studio's automation objects (EnvDTE's DTE, Solution, Projects, Project,
// ProjectItems, ProjectItem, Properties, Property) over a solution folder on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VisualStudio
{
    /// <summary>
    /// Visual Studio's automation object over a solution folder: the active project, and the
    /// solution. Handed out as EnvDTE.DTE through Automation.Face.
    /// </summary>
    public class Dte
    {
        public Dte(string strSolutionFolder) { Solution = new Solution(strSolutionFolder); }

        public Solution Solution { get; private set; }

        /// <summary>The project selected in Solution Explorer, where an item is added.</summary>
        public Project ActiveProject { get; set; }

        public object ActiveSolutionProjects
        {
            get { return ActiveProject == null ? new object[0] : new object[] { Automation.Face<EnvDTE.Project>(ActiveProject) }; }
        }
    }

    /// <summary>
    /// A solution is a folder; its projects are the project files (.csproj, .vbproj) one folder
    /// down, each in a folder of its own name.
    /// </summary>
    public class Solution
    {
        public Solution(string strFolder)
        {
            Folder = Path.GetFullPath(strFolder);
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; private set; }

        public Projects Projects { get { return new Projects(this); } }

        internal IEnumerable<Project> ProjectList
        {
            get
            {
                return Directory.GetDirectories(Folder).OrderBy(d => d, StringComparer.Ordinal)
                    .SelectMany(d => Directory.GetFiles(d, "*.??proj"))
                    .Where(f => f.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase))
                    .Select(f => new Project(f));
            }
        }

        /// <summary>
        /// The project of that name, created when absent: &lt;solution&gt;\&lt;name&gt;\&lt;name&gt;.&lt;csproj|vbproj&gt;,
        /// holding the text given (a template's project file), else only its name.
        /// </summary>
        public Project AddProject(string strName, string strProjectExt, string strProjectText = null)
        {
            Project project = ProjectList.FirstOrDefault(p => string.Equals(p.Name, strName, StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                string strFile = Path.Combine(Folder, strName, strName + strProjectExt);
                Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                if (strProjectText != null)
                    File.WriteAllText(strFile, strProjectText);
                else
                    new XDocument(new XElement(Project.Ns + "Project", new XAttribute("ToolsVersion", "15.0"),
                        new XElement(Project.Ns + "PropertyGroup",
                            new XElement(Project.Ns + "RootNamespace", strName),
                            new XElement(Project.Ns + "AssemblyName", strName)))).Save(strFile);
                project = new Project(strFile);
            }
            return project;
        }
    }

    public class Projects : IEnumerable
    {
        readonly Solution m_solution;

        public Projects(Solution solution) { m_solution = solution; }

        public IEnumerator GetEnumerator()
        {
            return m_solution.ProjectList.Select(p => Automation.Face<EnvDTE.Project>(p)).GetEnumerator();
        }
    }

    /// <summary>
    /// A project: an MSBuild project file whose items (Compile, EmbeddedResource, None, Folder)
    /// are the project's items; adding an item writes it into the file.
    /// </summary>
    public class Project
    {
        internal static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";

        public Project(string strFullName) { FullName = strFullName; }

        public string FullName { get; private set; }

        public string Name { get { return Path.GetFileNameWithoutExtension(FullName); } }

        internal string Folder { get { return Path.GetDirectoryName(FullName); } }

        public ProjectItems ProjectItems { get { return new ProjectItems(this, ""); } }

        public Properties Properties
        {
            get
            {
                return new Properties(strName =>
                {
                    switch (strName)
                    {
                        case "FullPath": return new Property(Folder + Path.DirectorySeparatorChar);
                        case "RootNamespace": return new Property(ReadProperty("RootNamespace") ?? Name);
                        case "WPFProjectExtender.HostInBrowser": return new Property(ReadProperty("HostInBrowser") == "true");
                        default: return null;
                    }
                });
            }
        }

        /// <summary>The project-relative paths of its items, folders ending with a backslash.</summary>
        internal List<string> ItemPaths
        {
            get
            {
                return Load().Descendants(Ns + "ItemGroup").Elements().Select(e => (string)e.Attribute("Include"))
                    .Where(s => s != null).Select(s => s.Replace('/', '\\')).ToList();
            }
        }

        /// <summary>The element that lists an item in the project file (read anew unless given), or null.</summary>
        internal XElement FindItem(string strRelPath, XDocument doc = null)
        {
            return (doc ?? Load()).Descendants(Ns + "ItemGroup").Elements()
                .FirstOrDefault(e => string.Equals(((string)e.Attribute("Include") ?? "").Replace('/', '\\'), strRelPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Lists a file or folder (given by its full path) in the project, once.</summary>
        internal string AddItem(string strFullPath, bool bFolder)
        {
            string strRel = GetRelativePath(strFullPath) + (bFolder ? "\\" : "");
            XDocument doc = Load();
            if (FindItem(strRel, doc) == null)
            {
                string strExt = Path.GetExtension(strFullPath).ToLowerInvariant();
                string strType = bFolder ? "Folder" : strExt == ".cs" || strExt == ".vb" ? "Compile" : strExt == ".resx" ? "EmbeddedResource" : "None";
                XElement group = doc.Root.Elements(Ns + "ItemGroup").FirstOrDefault();
                if (group == null)
                    doc.Root.Add(group = new XElement(Ns + "ItemGroup"));
                group.Add(new XElement(Ns + strType, new XAttribute("Include", strRel)));
                doc.Save(FullName);
            }
            return strRel;
        }

        /// <summary>Sets or removes an item's metadata (as CustomTool is kept in Generator).</summary>
        internal void SetItemMetadata(string strRelPath, string strName, string strValue)
        {
            XDocument doc = Load();
            FindItem(strRelPath, doc).SetElementValue(Ns + strName, string.IsNullOrEmpty(strValue) ? null : strValue);
            doc.Save(FullName);
        }

        string ReadProperty(string strName)
        {
            return Load().Descendants(Ns + strName).Select(e => e.Value).FirstOrDefault();
        }

        string GetRelativePath(string strFullPath)
        {
            string strFolder = Folder + Path.DirectorySeparatorChar;
            strFullPath = Path.GetFullPath(strFullPath.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar);
            if (!strFullPath.StartsWith(strFolder, StringComparison.Ordinal))
                throw new ArgumentException("Not in the project folder: " + strFullPath);
            return strFullPath.Substring(strFolder.Length).Replace(Path.DirectorySeparatorChar, '\\');
        }

        XDocument Load() { return XDocument.Load(FullName); }
    }

    /// <summary>
    /// The items of a project, or of one of its folders (strPrefix, "Folder\"): the names one
    /// level down, a folder standing for all the items under it.
    /// </summary>
    public class ProjectItems : IEnumerable
    {
        readonly Project m_project;
        readonly string m_strPrefix;

        public ProjectItems(Project project, string strPrefix) { m_project = project; m_strPrefix = strPrefix; }

        List<ProjectItem> List
        {
            get
            {
                List<ProjectItem> list = new List<ProjectItem>();
                foreach (string strPath in m_project.ItemPaths)
                {
                    if (!strPath.StartsWith(m_strPrefix, StringComparison.OrdinalIgnoreCase) || strPath.Length == m_strPrefix.Length)
                        continue;
                    int iSep = strPath.IndexOf('\\', m_strPrefix.Length);
                    string strRel = iSep < 0 ? strPath : strPath.Substring(0, iSep + 1);
                    if (!list.Any(i => string.Equals(i.RelativePath, strRel, StringComparison.OrdinalIgnoreCase)))
                        list.Add(new ProjectItem(m_project, strRel));
                }
                return list;
            }
        }

        public int Count { get { return List.Count; } }

        /// <summary>By name, ignoring case, or by index from 1; null when there is none.</summary>
        public ProjectItem Item(object index)
        {
            List<ProjectItem> list = List;
            if (index is int || index is short)
            {
                int i = Convert.ToInt32(index);
                return i >= 1 && i <= list.Count ? list[i - 1] : null;
            }
            return list.FirstOrDefault(i => string.Equals(i.Name, (string)index, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return List.Select(i => Automation.Face<EnvDTE.ProjectItem>(i)).GetEnumerator();
        }

        /// <summary>Lists a file of the project folder in the project.</summary>
        public ProjectItem AddFromFile(string strFileName)
        {
            return new ProjectItem(m_project, m_project.AddItem(strFileName, false));
        }

        /// <summary>Creates the folder under this one and lists it in the project.</summary>
        public ProjectItem AddFolder(string strName, string strKind)
        {
            string strPath = Path.Combine(m_project.Folder, m_strPrefix.Replace('\\', Path.DirectorySeparatorChar), strName);
            Directory.CreateDirectory(strPath);
            return new ProjectItem(m_project, m_project.AddItem(strPath, true));
        }
    }

    /// <summary>A file or folder (its path ends with a backslash) of a project.</summary>
    public class ProjectItem
    {
        readonly Project m_project;

        public ProjectItem(Project project, string strRelativePath) { m_project = project; RelativePath = strRelativePath; }

        internal string RelativePath { get; private set; }

        bool IsFolder { get { return RelativePath.EndsWith("\\"); } }

        public string Name { get { return RelativePath.TrimEnd('\\').Split('\\').Last(); } }

        public Project ContainingProject { get { return m_project; } }

        public ProjectItems ProjectItems { get { return IsFolder ? new ProjectItems(m_project, RelativePath) : null; } }

        /// <summary>The item's path on disk; a folder's ends with the separator.</summary>
        public string FileNames(short index)
        {
            return Path.Combine(m_project.Folder, RelativePath.Replace('\\', Path.DirectorySeparatorChar));
        }

        public Properties Properties
        {
            get
            {
                return new Properties(strName =>
                {
                    switch (strName)
                    {
                        case "FullPath": return new Property(FileNames(0));
                        case "CustomTool":
                            XElement item = m_project.FindItem(RelativePath);
                            return new Property(item == null ? "" : (string)item.Element(Project.Ns + "Generator") ?? "",
                                value => m_project.SetItemMetadata(RelativePath, "Generator", (string)value));
                        default: return null;
                    }
                });
            }
        }
    }

    public class Properties
    {
        readonly Func<string, Property> m_find;

        public Properties(Func<string, Property> find) { m_find = find; }

        /// <summary>The property of that name; an unknown name throws, as in Visual Studio.</summary>
        public Property Item(object index)
        {
            Property property = m_find((string)index);
            if (property == null)
                throw new ArgumentException("No property " + index);
            return property;
        }
    }

    public class Property
    {
        object m_value;
        readonly Action<object> m_set;

        public Property(object value, Action<object> set = null) { m_value = value; m_set = set; }

        public object Value
        {
            get { return m_value; }
            set
            {
                if (m_set == null)
                    throw new InvalidOperationException("The property is read-only");
                m_set(value);
                m_value = value;
            }
        }
    }
}
