/*
 * Runs the multi-project VB WCF template through the wizard host and checks what it writes into
 * three projects. The POCO step's answer first tries to go on with an empty prefix and then types
 * a prefix so the run can finish. The assertions cover the exact list of steps, the contracts in
 * Sales.BusinessObjects, the service and its project entry in Sales.Server, and the client in
 * Sales.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The WCF wizard, from setup's multi-project template, run by the host.</summary>
    [Collection("Runtime")]
    public class WizardWCFTests
    {
        [Fact]
        public void ServiceOfTheTreeIsWrittenIntoTheBusinessObjectsServerAndClientProjects()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bStoppedWithoutPrefix = false;
                host.AnswerOrders();
                host.Answers["StepPOCOInfo"] = step =>
                {
                    WizardHost.Type(step, "txtPrefixPOCO", "");
                    WizardHost.GoOn();
                    // Engine still set and the header still "POCO classes" means GoOn left the
                    // wizard on this step.
                    bStoppedWithoutPrefix = WizardHost.Engine != null && WizardHost.Header == "POCO classes";
                    // The prefix typed here is the one the contract assertions expect, as in
                    // POCORCOrderLine.
                    WizardHost.Type(step, "txtPrefixPOCO", "POCO");
                };

                host.Run(WizardHost.Template("DalteRiaWCFApp_VB"), "Sales");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutPrefix);
                // Exact list and order, so any added, skipped or reordered step fails the test.
                Assert.Equal(new[] { "StepIntro", "StepDalteRiaConnect", "StepRowsetTreeSelect", "StepTypedInstanceInfo", "StepPOCOInfo" }, host.Steps);
                string strContracts = File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales.BusinessObjects", "OrdersServiceContracts.vb"));
                Assert.Contains("Public Class POCORCOrderLine", strContracts);
                Assert.Contains("Public rsORDERLINE As New List(Of POCORCOrderLine)", strContracts);
                Assert.Contains("Function Read(arrKeyValues As String()) As List(Of POCORCOrder)", strContracts);
                string strService = File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales.Server", "OrdersService.vb"));
                Assert.Contains("Implements IOrdersService", strService);
                // The service is expected to build its tree from the definition named ORDERS.
                Assert.Contains("Dim tree As New RowsetTree(app.RowsetTreeDefs(\"ORDERS\"))", strService);
                Assert.Contains("Inherits ClientBase(Of IOrdersService)", File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales", "OrdersServiceClient.vb")));
                Assert.Contains("<Compile Include=\"OrdersService.vb\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales.Server", "Sales.Server.vbproj")));
            }
        }
    }
}
