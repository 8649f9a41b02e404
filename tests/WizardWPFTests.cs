/*
 * Runs the C# WPF application template and then the VB WPF item template in one host. The first
 * run checks that an empty tree blocks the tree step. It then expects App.xaml to start on
 * OrderWindow and a XAML window with code-behind for each node. Before the second run, the test
 * writes a VB project that has HostInBrowser set and answers with a single rowset, so the item is
 * expected as a Page named CustomerPage.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The WPF wizard, from setup's templates, run by the host.</summary>
    [Collection("Runtime")]
    public class WizardWPFTests
    {
        [Fact]
        public void ApplicationAndNewItemWriteAWindowForEachNodeOfTheTreeIntoTheProject()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bStoppedWithoutTree = false;
                host.AnswerOrders();
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    WizardHost.Find<CheckBox>(step, "chkUseSB").Checked = false;
                    WizardHost.Type(step, "cboRowsetTree", "");
                    // Read while the tree box is empty, so it is true only if the step then blocks
                    // and keeps its "Rowset tree" header.
                    bStoppedWithoutTree = !WizardHost.CanGoOn && WizardHost.Header == "Rowset tree";
                    WizardHost.Type(step, "cboRowsetTree", "ORDERS");
                };

                host.Run(WizardHost.Template("DalteRiaWPFApp_CS"), "Sales");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutTree);
                string strFolder = Path.Combine(host.SolutionFolder, "Sales");
                Assert.Contains("StartupUri=\"OrderWindow.xaml\"", File.ReadAllText(Path.Combine(strFolder, "App.xaml")));
                Assert.Contains("m_app.Init(\"SALES\", \"ORDERENTRY\", \"REPOSITORY\"", File.ReadAllText(Path.Combine(strFolder, "App.xaml.cs")));
                string strWindow = File.ReadAllText(Path.Combine(strFolder, "OrderLineWindow.xaml"));
                Assert.Contains("<Window x:Class=\"Sales.OrderLineWindow\"", strWindow);
                // The line lays out the PRODUCT field in grid cell 1,1 and binds it to PRODUCT.
                Assert.Contains("<TextBox Grid.Row=\"1\" Grid.Column=\"1\" Name=\"fldPRODUCT\" Text=\"{Binding PRODUCT}\" />", strWindow);
                Assert.Contains("public partial class OrderLineWindow : Window", File.ReadAllText(Path.Combine(strFolder, "OrderLineWindow.xaml.cs")));
                Assert.Contains("<None Include=\"OrderWindow.xaml\" />", File.ReadAllText(Path.Combine(strFolder, "Sales.csproj")));

                // A window for the rowset, added to a browser application: a page.
                host.Steps.Clear();
                host.Answers["StepDalteRiaConnect"] = step => WizardHost.Type(step, "txtPassword", "admin");
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    // Selects one rowset instead of a tree, so a single page is expected.
                    WizardHost.Find<RadioButton>(step, "radRowset").Checked = true;
                    WizardHost.Type(step, "cboRowset", "CUSTOMER");
                };
                Directory.CreateDirectory(Path.Combine(host.SolutionFolder, "Browser"));
                // A minimal project whose only property is HostInBrowser=true, written before the
                // run so the item template finds it.
                File.WriteAllText(Path.Combine(host.SolutionFolder, "Browser", "Browser.vbproj"),
                    "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><HostInBrowser>true</HostInBrowser></PropertyGroup></Project>");
                host.Run(WizardHost.Template("DalteRiaWPF_VB"), "Customer.xaml", "Browser");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                // StartsWith checks that Page is the root element and that the class is in the
                // Browser namespace.
                Assert.StartsWith("<Page x:Class=\"Browser.CustomerPage\"", File.ReadAllText(Path.Combine(host.SolutionFolder, "Browser", "CustomerPage.xaml")));
                Assert.Contains("Inherits Page", File.ReadAllText(Path.Combine(host.SolutionFolder, "Browser", "CustomerPage.xaml.vb")));
            }
        }
    }
}
