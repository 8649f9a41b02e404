using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using DalteRia;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// Job 1: the design-time application of the active project, as ControlUtil asks for it with its
    /// site. The site hands out the Visual Studio project item (service EnvDTE.ProjectItem) of a
    /// project folder on disk, which DTEHelper walks by late binding.
    /// </summary>
    [Collection("Runtime")]
    public class RuntimeDesignTests : IDisposable
    {
        readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "runtime-design-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Application.CloseAll(0);
            Directory.Delete(m_strRoot, true);
        }

        string MakeProject(string strName, bool bWithInfo)
        {
            string strDir = Path.Combine(m_strRoot, strName);
            Directory.CreateDirectory(Path.Combine(strDir, "App_GlobalResources"));
            File.WriteAllText(Path.Combine(strDir, "Form1.cs"), "");
            if (bWithInfo)
            {
                using (ResXResourceWriter writer = new ResXResourceWriter(Path.Combine(strDir, "App_GlobalResources", "DalteRiaInfo.resx")))
                {
                    writer.AddResource("PrgName", "ORDERENTRY");
                    writer.AddResource("SysName", "SALES");
                    writer.AddResource("ConnName", "REPOSITORY");
                    writer.AddResource("UserName", "ADMIN");
                    writer.AddResource("Pwd", "admin");
                    writer.AddResource("Language", ((int)LanguageCode.English).ToString());
                    writer.AddResource("DataConnName", "SALESDATA");
                }
            }
            return strDir;
        }

        [Fact]
        public void DesignApplicationComesFromTheProjectsDalteRiaInfoAndIsResetWithoutIt()
        {
            DesignSite site = new DesignSite(new DteItem(Path.Combine(MakeProject("WithInfo", true), "Form1.cs"), null));

            Application app = Application.GetApplicationForDesign(site);

            Assert.NotNull(app);
            Assert.Equal(new[] { "SALES", "ORDERENTRY", "REPOSITORY", "ADMIN" }, new[] { app.SystemName, app.ProgramName, app.ConnectionName, app.UserName });
            Assert.Equal(LanguageCode.English, app.LanguageCode);
            Assert.Same(app, Application.GetApplicationForDesign(site));

            DesignSite siteWithout = new DesignSite(new DteItem(Path.Combine(MakeProject("WithoutInfo", false), "Form1.cs"), null));

            Assert.Null(Application.GetApplicationForDesign(siteWithout));
            Assert.False(app.IsProgramStarted());
            Assert.Null(Application.GetApplication());
        }
    }

    /// <summary>A designer's site whose services hold the Visual Studio item being designed.</summary>
    public class DesignSite : ISite
    {
        readonly object m_projectItem;

        public DesignSite(object projectItem) { m_projectItem = projectItem; }

        public IComponent Component { get { return null; } }
        public IContainer Container { get { return null; } }
        public bool DesignMode { get { return true; } }
        public string Name { get; set; }

        public object GetService(Type serviceType)
        {
            return serviceType.FullName == "EnvDTE.ProjectItem" ? m_projectItem : null;
        }
    }

    /// <summary>
    /// A project (a folder) or one of its items (a file or folder) with the members Visual Studio's
    /// automation model offers, called by name: Name, ContainingProject, ProjectItems, Properties.
    /// </summary>
    public class DteItem
    {
        readonly string m_strPath;
        readonly DteItem m_project;

        public DteItem(string strPath, DteItem project) { m_strPath = strPath; m_project = project; }

        public string Name { get { return Path.GetFileName(m_strPath); } }
        public DteItem ContainingProject { get { return m_project ?? new DteItem(Path.GetDirectoryName(m_strPath), null); } }
        public DteItems ProjectItems { get { return Directory.Exists(m_strPath) ? new DteItems(m_strPath, m_project ?? this) : null; } }
        public DteProperties Properties { get { return new DteProperties(m_strPath); } }
    }

    /// <summary>The items of a folder: Count, and Item by name or by index from 1.</summary>
    public class DteItems
    {
        readonly string[] m_arrPaths;
        readonly DteItem m_project;

        public DteItems(string strDir, DteItem project)
        {
            m_arrPaths = Directory.GetFileSystemEntries(strDir).OrderBy(p => p).ToArray();
            m_project = project;
        }

        public int Count { get { return m_arrPaths.Length; } }

        public DteItem Item(object index)
        {
            string strPath = index is int ? m_arrPaths[(int)index - 1]
                : m_arrPaths.FirstOrDefault(p => string.Equals(Path.GetFileName(p), (string)index, StringComparison.OrdinalIgnoreCase));
            return strPath == null ? null : new DteItem(strPath, m_project);
        }
    }

    public class DteProperties
    {
        readonly string m_strPath;

        public DteProperties(string strPath) { m_strPath = strPath; }

        public DteProperty Item(object name) { return (string)name == "FullPath" ? new DteProperty(m_strPath) : null; }
    }

    public class DteProperty
    {
        public DteProperty(object value) { Value = value; }

        public object Value { get; set; }
    }
}
