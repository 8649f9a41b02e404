/*
 * Runs the typed instance item template through the wizard host and checks its output. The step
 * answers tick the ORDERS tree, type a namespace and turn on POCO adaptors. The test then compares
 * the files written to Sales\Models, checks pieces of their text and the project entry, and
 * compiles every generated C# file against the runtime assembly. Finally it reads the settings
 * back through InfoTI from the solution's first project.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalteRia.Wizard.Generator.Info;
using Microsoft.CSharp;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The typed instance wizard run by the host, as a new item.</summary>
    [Collection("Runtime")]
    public class WizardTITests
    {
        [Fact]
        public void NewItemWritesTheTypedClassesAndPOCOAdaptorsOfTheTreeChosenAndSettingsReadBack()
        {
            using (WizardHost host = new WizardHost())
            {
                // Set inside the select step's answer before any tree is ticked, so it is true
                // only if the step then blocks going on and still shows its own header.
                bool bStoppedWithoutChoice = false;
                host.AnswerOrders();
                host.Answers["StepTypedInstanceSelect"] = step =>
                {
                    bStoppedWithoutChoice = !WizardHost.CanGoOn && WizardHost.Header == "Rowset trees and rowsets";
                    CheckedListBox trees = WizardHost.Find<CheckedListBox>(step, "chkLstRowsetTrees");
                    // IndexOf gives -1 if ORDERS is not listed, and SetItemChecked then throws,
                    // which fails the run.
                    trees.SetItemChecked(trees.Items.IndexOf("ORDERS"), true);
                    trees.SelectedIndex = trees.Items.IndexOf("ORDERS");
                };
                host.Answers["StepTypedInstanceInfo"] = step => WizardHost.Type(step, "txtNamespace", "Sales.Models");
                host.Answers["StepPOCOInfo"] = step => WizardHost.Find<CheckBox>(step, "chkGenPOCOAdapters").Checked = true;

                host.Run(WizardHost.Template("DalteRiaTI_CS"), "Models", "Sales");

                // Failures and messages are joined into one string so that a single assertion
                // shows all of them when it fails.
                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutChoice);
                string strModels = Path.Combine(host.SolutionFolder, "Sales", "Models");
                // Ordinal order puts "POCORCOrder.cs" before "POCORCOrderLine.cs", because '.'
                // sorts before 'L', and puts "RCOrderLine.cs" before "RTCOrders.cs", because 'C'
                // sorts before 'T'.
                Assert.Equal(new[] { "POCORCOrder.cs", "POCORCOrderLine.cs", "POCORTCOrders.cs", "RCOrder.cs", "RCOrderLine.cs", "RTCOrders.cs", "TypedConfig.xml" },
                    Directory.GetFiles(strModels).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));
                Assert.Contains("get { return rsOrder.GetChild(0, true, false); }", File.ReadAllText(Path.Combine(strModels, "RTCOrders.cs")));
                Assert.Contains("public System.Collections.Generic.List<POCORCOrderLine> rsORDERLINE", File.ReadAllText(Path.Combine(strModels, "POCORCOrder.cs")));
                Assert.Contains("<None Include=\"Models\\TypedConfig.xml\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales", "Sales.csproj")));

                // The classes compile on the runtime assembly; the settings are read back from the project.
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(
                    new CompilerParameters(new[] { typeof(DalteRia.Application).Assembly.Location }) { GenerateInMemory = true }, Directory.GetFiles(strModels, "*.cs"));
                // Warnings are allowed, and only errors fail the test.
                Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning));
                InfoTI info = new InfoTI(host.Dte.Solution.Projects.Cast<EnvDTE.Project>().First());
                Assert.Equal("Sales.Models", info.Namespace);
            }
        }
    }
}
