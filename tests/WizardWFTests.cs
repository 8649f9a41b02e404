/*
 * Runs two templates in one host and checks the forms they write. The first run adds the C# item
 * Orders.cs to the Sales project, answering the connection step by hand and checking that an empty
 * user blocks it. After clearing the recorded steps, the second run creates the VB application
 * Customers and replaces only the connection and tree answers. Each run is checked through
 * generated form designers, Program.vb and the entries in its project file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The Windows Forms wizard, from setup's item template, run by the host.</summary>
    [Collection("Runtime")]
    public class WizardWFTests
    {
        [Fact]
        public void ApplicationAndNewItemWriteAFormForEachNodeOfTheTreeIntoTheProject()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bStoppedWithoutUser = false;
                host.Answers["StepDalteRiaConnect"] = step =>
                {
                    WizardHost.Type(step, "cboConnection", "REPOSITORY");
                    WizardHost.Type(step, "cboSystem", "SALES");
                    WizardHost.Type(step, "cboProgram", "ORDERENTRY");
                    WizardHost.Type(step, "cboUser", "");
                    WizardHost.Type(step, "cboLanguage", "English");
                    // Read while the user box is empty, so it is true only if the step then blocks
                    // and keeps its "Connection" header.
                    bStoppedWithoutUser = !WizardHost.CanGoOn && WizardHost.Header == "Connection";
                    WizardHost.Type(step, "cboUser", "ADMIN");
                    WizardHost.Type(step, "txtPassword", "admin");
                };
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    WizardHost.Type(step, "cboRowsetTree", "ORDERS");
                    // Sets a second tree for the SB box, which the second run turns off through
                    // chkUseSB.
                    WizardHost.Type(step, "cboSBRowsetTree", "ORDER_SB");
                };

                host.Run(WizardHost.Template("DalteRiaWF_CS"), "Orders.cs", "Sales");

                Assert.Empty(host.Failures);
                // Outside must also be empty, checked separately from Failures and Messages.
                Assert.Empty(host.Outside);
                Assert.Equal("", string.Join("\n", host.Messages));
                Assert.True(bStoppedWithoutUser);
                // Only the first two steps are pinned.
                Assert.Equal(new[] { "StepIntro", "StepDalteRiaConnect" }, host.Steps.Take(2));
                string strProject = Path.Combine(host.SolutionFolder, "Sales", "Sales.csproj");
                // The item was named Orders.cs, yet the expected designers are OrderForm and
                // OrderLineForm, one for each node.
                string strDesigner = File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales", "OrderForm.Designer.cs"));
                Assert.Contains("this.fldORDERDATE = new DalteRia.Toolkit.WF.FldTextBox();", strDesigner);
                Assert.Contains("FieldFullName = new DalteRia.Toolkit.FldFullName(\"ORDER\", \"ORDERDATE\");", strDesigner);
                Assert.Contains("<Compile Include=\"OrderLineForm.Designer.cs\" />", File.ReadAllText(strProject));

                // The multi-project template: the application's project, its start and forms.
                host.Steps.Clear();
                // Only the password is typed, yet Program.vb is still expected to name SALES,
                // ORDERENTRY and REPOSITORY.
                host.Answers["StepDalteRiaConnect"] = step => WizardHost.Type(step, "txtPassword", "admin");
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    // With SB off, only the main tree is chosen.
                    WizardHost.Find<CheckBox>(step, "chkUseSB").Checked = false;
                    WizardHost.Type(step, "cboRowsetTree", "CUSTOMERS");
                };
                host.Run(WizardHost.Template("DalteRiaWFApp_VB"), "Customers");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                string strProgram = File.ReadAllText(Path.Combine(host.SolutionFolder, "Customers", "Program.vb"));
                Assert.Contains("app.Init(\"SALES\", \"ORDERENTRY\", \"REPOSITORY\"", strProgram);
                Assert.Contains("New CustomerForm()", strProgram);
                // The project is the template's project file, its parameters replaced.
                string strVbProject = File.ReadAllText(Path.Combine(host.SolutionFolder, "Customers", "Customers.vbproj"));
                Assert.Contains("<TargetFrameworkVersion>v4.8</TargetFrameworkVersion>", strVbProject);
                Assert.Contains("<Compile Include=\"CustomerForm.Designer.vb\" />", strVbProject);
            }
        }
    }
}
