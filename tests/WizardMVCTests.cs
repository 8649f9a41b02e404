/*
 * Runs the MVC wizard through WizardHost in three ways and checks the files it writes. The item
 * template with MVCVersion set to MVC2 writes ASPX views typed on the rowset, a controller and
 * project entries, and no packages.config. Its template step must refuse to go on while the
 * template folder is empty. The VB project template writes Razor views and a packages.config whose
 * ASP.NET MVC version follows MVCVersion, taken from the template itself or given as MVC4. A copy
 * of that template without MVCVersion makes Run throw with the wizard's own message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The ASP.NET MVC wizard run by the host for MVC 2, 4 and 5, and without a version.</summary>
    [Collection("Runtime")]
    public class WizardMVCTests
    {
        [Fact]
        public void EachMVCVersionGetsItsViewsAndPackagesAMissingVersionTheWizardsError()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bStoppedWithoutTemplates = false;
                host.AnswerOrders();
                host.Answers["StepChooseTemplate"] = step =>
                {
                    // Keeps the folder shown so it can be put back. With an empty folder, the
                    // forward button must be disabled and the header must still read Template.
                    string strFolder = step.Controls.Find("txtTemplDir", true)[0].Text;
                    WizardHost.Type(step, "txtTemplDir", "");
                    bStoppedWithoutTemplates = !WizardHost.CanGoOn && WizardHost.Header == "Template";
                    WizardHost.Type(step, "txtTemplDir", strFolder);
                };

                // The custom parameter supplies the template's MVCVersion, here MVC2.
                host.Run(WizardHost.Template("DalteRiaMVC_CS"), "Controller.cs", "Shop", new Dictionary<string, string> { { "MVCVersion", "MVC2" } });

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutTemplates);
                string strShop = Path.Combine(host.SolutionFolder, "Shop");
                Assert.Contains("Inherits=\"System.Web.Mvc.ViewPage<DalteRia.Rowset>\"", File.ReadAllText(Path.Combine(strShop, "Views", "OrderLine", "Index.aspx")));
                Assert.Contains("new DalteRia.Rowset(app.RowsetDefs[\"ORDER\"])", File.ReadAllText(Path.Combine(strShop, "Controllers", "OrderController.cs")));
                Assert.Contains("<None Include=\"Views\\Order\\Index.aspx\" />", File.ReadAllText(Path.Combine(strShop, "Shop.csproj")));
                // MVC 2 output has no packages.config.
                Assert.False(File.Exists(Path.Combine(strShop, "packages.config")));

                // The project template, for its MVC 5 and for MVC 4: Razor views, the packages of the version.
                string strTemplate = WizardHost.Template("DalteRiaMVCApp_VB");
                // The project template runs with the template step left as the dialog shows it.
                host.Answers.Remove("StepChooseTemplate");
                // With no custom parameter, the version comes from the template's own MVCVersion
                // element, which the removal below shows is MVC5.
                host.Run(strTemplate, "Mvc5");
                host.Run(strTemplate, "Mvc4", null, new Dictionary<string, string> { { "MVCVersion", "MVC4" } });

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.Contains("value=\"@(Model.Fields(\"QTY\").Value)\"", File.ReadAllText(Path.Combine(host.SolutionFolder, "Mvc5", "Views", "OrderLine", "Index.vbhtml")));
                Assert.Contains("id=\"Microsoft.AspNet.Mvc\" version=\"5.2.9\"", File.ReadAllText(Path.Combine(host.SolutionFolder, "Mvc5", "packages.config")));
                Assert.Contains("id=\"Microsoft.AspNet.Mvc\" version=\"4.0.40804\"", File.ReadAllText(Path.Combine(host.SolutionFolder, "Mvc4", "packages.config")));

                // A template without the version, beside its project file: the wizard's own error, once the steps are done.
                string strNoVersion = Path.Combine(host.SolutionFolder, "NoVersion.vstemplate");
                // Removing the exact MVCVersion element leaves a template with no version. The
                // vbproj is copied beside it, as the project template's file.
                File.WriteAllText(strNoVersion, File.ReadAllText(strTemplate).Replace("<CustomParameter Name=\"MVCVersion\" Value=\"MVC5\" />", ""));
                File.Copy(Path.Combine(Path.GetDirectoryName(strTemplate), "Application.vbproj"), Path.Combine(host.SolutionFolder, "Application.vbproj"));
                // Run wraps the wizard's exception in one that lists the steps, messages and
                // failures, so the wizard's message is the inner exception's.
                Exception ex = Assert.Throws<InvalidOperationException>(() => host.Run(strNoVersion, "Mvc"));
                Assert.Equal("The MVCVersion custom parameter in the vstemplate is missing!", ex.InnerException.Message);
            }
        }
    }
}
