/*
 * Checks that the design-time application is built from the active project's DalteRiaInfo.resx,
 * reached from a designer site through its EnvDTE.ProjectItem service, and that a project without
 * that file gives no application and ends the earlier one. MakeProject writes a project and its
 * files with the VisualStudio classes and wraps Form1.cs's item through Automation.Face.
 * DesignSite hands that item to whoever asks for the service by name. Dispose closes every
 * application and then deletes the solution folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Resources;
using DalteRia;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// The design-time application of the active project, as ControlUtil asks for it with its
    /// site. The site hands out the Visual Studio project item (service EnvDTE.ProjectItem) of a
    /// project of the Visual Studio stand-in (stubs/VisualStudio), which DTEHelper walks by late binding.
    /// </summary>
    [Collection("Runtime")]
    public class RuntimeDesignTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a solution folder of its own
        /// under the temp path.
        /// </summary>
        readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "runtime-design-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Applications are closed before the folder goes, so none is left open for the next
            // test of the Runtime collection.
            Application.CloseAll(0);
            Directory.Delete(m_strRoot, true);
        }

        /// <summary>A project of the Visual Studio stand-in with Form1.cs and, if asked, its DalteRiaInfo.resx.</summary>
        EnvDTE.ProjectItem MakeProject(string strName, bool bWithInfo)
        {
            // No project text is given, so AddProject writes a project file holding only
            // RootNamespace and AssemblyName, both equal to the name.
            VisualStudio.Project project = new VisualStudio.Solution(m_strRoot).AddProject(strName, ".csproj");
            string strDir = Path.Combine(m_strRoot, strName);
            Directory.CreateDirectory(Path.Combine(strDir, "App_GlobalResources"));
            File.WriteAllText(Path.Combine(strDir, "Form1.cs"), "");
            // The resx is written and listed only when asked; the folder exists either way, so
            // only the listed file marks a project as having one.
            if (bWithInfo)
            {
                string strResx = Path.Combine(strDir, "App_GlobalResources", "DalteRiaInfo.resx");
                using (ResXResourceWriter writer = new ResXResourceWriter(strResx))
                {
                    writer.AddResource("PrgName", "ORDERENTRY");
                    writer.AddResource("SysName", "SALES");
                    writer.AddResource("ConnName", "REPOSITORY");
                    writer.AddResource("UserName", "ADMIN");
                    writer.AddResource("Pwd", "admin");
                    // The language is stored as the enum's integer text, and the test expects
                    // LanguageCode.English back from it.
                    writer.AddResource("Language", ((int)LanguageCode.English).ToString());
                    writer.AddResource("DataConnName", "SALESDATA");
                }
                // AddItem's extension rule lists it as an EmbeddedResource,
                // App_GlobalResources\DalteRiaInfo.resx.
                project.ProjectItems.AddFromFile(strResx);
            }
            // The plain ProjectItem gets the EnvDTE.ProjectItem face, so the runtime's calls reach
            // its members by name.
            return VisualStudio.Automation.Face<EnvDTE.ProjectItem>(project.ProjectItems.AddFromFile(Path.Combine(strDir, "Form1.cs")));
        }

        [Fact]
        public void DesignApplicationComesFromTheProjectsDalteRiaInfoAndIsResetWithoutIt()
        {
            DesignSite site = new DesignSite(MakeProject("WithInfo", true));

            Application app = Application.GetApplicationForDesign(site);

            Assert.NotNull(app);
            // SysName, PrgName, ConnName and UserName of the resx come back as these four
            // properties, in that order.
            Assert.Equal(new[] { "SALES", "ORDERENTRY", "REPOSITORY", "ADMIN" }, new[] { app.SystemName, app.ProgramName, app.ConnectionName, app.UserName });
            Assert.Equal(LanguageCode.English, app.LanguageCode);
            // A second call with the same site gives the very same instance.
            Assert.Same(app, Application.GetApplicationForDesign(site));

            DesignSite siteWithout = new DesignSite(MakeProject("WithoutInfo", false));

            // A project without the resx gives null, and the application made before is no longer
            // started and is no longer the current one.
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
            // The type is matched by its full name, so any type named EnvDTE.ProjectItem gets the
            // item; every other service is null.
            return serviceType.FullName == "EnvDTE.ProjectItem" ? m_projectItem : null;
        }
    }
}
