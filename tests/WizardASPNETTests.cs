/*
 * Runs the ASP.NET wizard twice in one WizardHost. The first run uses the C# item template on the
 * ORDERS rowset tree, and the second the VB project template on the CUSTOMER rowset; each run's
 * files are then checked. Both runs answer the rowset-tree step through a callback stored under
 * the step's name. host.Failures and host.Messages must both be empty after each run.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The ASP.NET wizard run by the host, as a new item and as a new project.</summary>
    [Collection("Runtime")]
    public class WizardASPNETTests
    {
        [Fact]
        public void NewItemWritesAPageForEachNodeAndTheSiteConfigurationNewProjectThePageOfTheRowset()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bStoppedWithoutTree = false;
                host.AnswerOrders();
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    // Taken on entry to the step, before anything is chosen: the wizard must not
                    // let the user go on yet, and the header must name the tree step.
                    bStoppedWithoutTree = !WizardHost.CanGoOn && WizardHost.Header == "Rowset tree";
                    WizardHost.Type(step, "cboRowsetTree", "ORDERS");
                };

                host.Run(WizardHost.Template("DalteRiaASPNET_CS"), "Default.aspx", "Web");

                // Joining failures and messages and comparing with an empty string puts any entry
                // into the assertion message.
                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutTree);
                string strPage = File.ReadAllText(Path.Combine(host.SolutionFolder, "Web", "Order.aspx"));
                Assert.Contains("<dr:FldLabel id=\"lblORDERDATE\" runat=\"server\" FieldFullName=\"ORDER.ORDERDATE\"></dr:FldLabel>", strPage);
                Assert.Contains("<dr:FldRadioButtonList id=\"fldSTATUS\" runat=\"server\" FieldFullName=\"ORDER.STATUS\"></dr:FldRadioButtonList>", strPage);
                Assert.Contains("<add key=\"PrgName\" value=\"ORDERENTRY\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Web", "Web.config")));
                Assert.Contains("<Compile Include=\"OrderLine.aspx.cs\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Web", "Web.csproj")));

                // The project template: a page for the rowset chosen instead of a tree.
                host.Steps.Clear();
                // The second run replaces the callback: it switches the step to a single rowset
                // instead of a tree and picks CUSTOMER.
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    WizardHost.Find<RadioButton>(step, "radRowset").Checked = true;
                    WizardHost.Type(step, "cboRowset", "CUSTOMER");
                };
                host.Run(WizardHost.Template("DalteRiaASPNETApp_VB"), "Customers");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.Contains("Inherits=\"CustomerPage\"", File.ReadAllText(Path.Combine(host.SolutionFolder, "Customers", "Customer.aspx")));
                Assert.Contains("<Compile Include=\"Customer.aspx.vb\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Customers", "Customers.vbproj")));
            }
        }
    }
}
