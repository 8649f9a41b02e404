/*
 * Tests what the wizards share. One test reads only the wizard assembly. The others use WizardHost
 * to drive the real dialog over a throwaway solution folder. The first test runs each editable
 * wizard's compilation contexts over two small templates and checks that the generated file is
 * kept only in an in-memory list. The host tests run the Windows Forms or WPF template with the
 * ORDERS answers. They save the answers with Ctrl+Shift on the forward button and replay them
 * through VSHost.exe, force a name clash on the typed instances, and answer per file whether an
 * existing file is replaced. The class is in the Runtime collection, so xUnit runs it one test at
 * a time with that collection's other classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalteRia.Toolkit.CodeGen;
using DalteRia.Wizard;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>What every wizard shares: the template editor's contexts, the saved answers, the name clash check and the replacing mode.</summary>
    [Collection("Runtime")]
    public class WizardJobTests
    {
        [Fact]
        public void EachWizardsEditorContextCollectsTheGeneratedFilesInMemory()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "wizedit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            try
            {
                // The main template only asks the parser to generate Part.templ into Part.txt.
                // Part.templ writes the type names of its Info and Helpers objects, so the output
                // shows which containers the context handed out.
                File.WriteAllText(Path.Combine(strDir, "Main.templ"), "<~ TemplateParser.GenerateFile(\"Part.templ\", \"Part.txt\"); ~>");
                File.WriteAllText(Path.Combine(strDir, "Part.templ"), "<~= Info.GetType().Name ~> <~= Helpers.GetType().Name ~>");
                // Each wizard's contexts hand out a parser over the wizard's own info and helpers, and its parameters,
                // without Visual Studio; the files a template writes are kept in the list.
                foreach (Type type in typeof(IEditableWizard).Assembly.GetTypes().Where(t => typeof(IEditableWizard).IsAssignableFrom(t) && !t.IsInterface))
                {
                    // Drops the first six characters, the length of "Wizard", from the class name;
                    // the rest is expected as the suffix of both container type names.
                    string strKind = type.Name.Substring("Wizard".Length);
                    foreach (EditableWizardContext context in ((IEditableWizard)Activator.CreateInstance(type)).GetCompilationContexts())
                    {
                        var list = new List<ResultInfo>();
                        object[] arrParams;
                        // No project is passed and the list collects the generated files; the
                        // parser also gives back the parameters that the template run is then
                        // called with.
                        TemplateParserBase parser = context.CreateTemplateParser(null, false, list, out arrParams);
                        string strError;
                        parser.GenerateTemplate(Path.Combine(strDir, "Main.templ"), out strError, arrParams);
                        Assert.Null(strError);
                        // Exactly one file must be collected: Part.txt, holding the two container
                        // type names joined by one space.
                        ResultInfo result = Assert.Single(list);
                        Assert.Equal("Part.txt", result.FileName);
                        Assert.Equal("InfoContainer" + strKind + " HelperContainer" + strKind, result.Content);
                    }
                }
                // Nothing was written to disk; the generated file exists only in the list.
                Assert.Empty(Directory.GetFiles(strDir, "*.txt"));
            }
            finally
            {
                Directory.Delete(strDir, true);
            }
        }

        [Fact]
        public void AnswersSavedByTheDialogRunTheWizardAgainWithoutIt()
        {
            // Each host gets its own solution folder, registered by setup and deleted on dispose.
            using (WizardHost host = new WizardHost())
            {
                bool bKeptOpen = false;
                host.AnswerOrders();
                // Ctrl+Shift+Finish saves the answers and leaves the dialog open; Finish ends it.
                host.SaveAs = Path.Combine(host.SolutionFolder, "Orders.wdx");
                // Holding Ctrl+Shift while clicking the forward button on this step saves the
                // answers through the save dialog, which the host fills with SaveAs. The wizard's
                // dialog must still be showing afterwards; once the keys are let go, the host
                // clicks on to Finish.
                host.Answers["StepReplacingMode"] = step =>
                {
                    WizardHost.HoldCtrlShift(true);
                    WizardHost.GoOn();
                    WizardHost.HoldCtrlShift(false);
                    bKeptOpen = WizardHost.Engine != null && WizardHost.Engine.Visible;
                };

                host.Run(WizardHost.Template("DalteRiaWF_CS"), "Orders.cs", "Sales");

                // The joined failures and messages must be empty: no step stalled and no message
                // box or other dialog appeared.
                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bKeptOpen);
                // The test expects the saved answers under Sales_Orders.wdx, named from the
                // project and item, not under the Orders.wdx name typed into the save dialog.
                string strSaved = Path.Combine(host.SolutionFolder, "Sales_Orders.wdx");
                string strReplay = Path.Combine(host.SolutionFolder, "replay");
                string strOutput;
                // Replays the wizard from the saved answers in a separate VSHost.exe run into a
                // replay folder. Its exit code must be 0 and its output must list the Designer
                // file.
                Assert.True(SetupRunner.Run("VSHost.exe", null, host.SolutionFolder, out strOutput,
                    WizardHost.Template("DalteRiaWF_CS"), strReplay, "Orders.cs", "-p:Sales", "-wdx:" + strSaved) == 0, strOutput);
                Assert.Contains("  OrderLineForm.Designer.cs", strOutput);
                // The replay must generate the same Designer code as the run through the dialog.
                Assert.Equal(File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales", "OrderLineForm.Designer.cs")),
                    File.ReadAllText(Path.Combine(strReplay, "Sales", "OrderLineForm.Designer.cs")));

                // A single rowset's answers hold an empty editor.
                host.Answers["StepRowsetTreeSelect"] = step =>
                {
                    // A second run on the same host picks the single rowset CUSTOMER instead of
                    // the ORDERS tree. The Ctrl+Shift answer of the replacing-mode step still
                    // saves the answers.
                    WizardHost.Find<RadioButton>(step, "radRowset").Checked = true;
                    WizardHost.Type(step, "cboRowset", "CUSTOMER");
                };
                host.SaveAs = Path.Combine(host.SolutionFolder, "Customer.wdx");
                host.Run(WizardHost.Template("DalteRiaWF_CS"), "Customer.cs", "Sales");
                // Replays the CUSTOMER answers and compares the generated Designer code with the
                // dialog run's.
                Assert.True(SetupRunner.Run("VSHost.exe", null, host.SolutionFolder, out strOutput,
                    WizardHost.Template("DalteRiaWF_CS"), strReplay, "Customer.cs", "-p:Sales", "-wdx:" + Path.Combine(host.SolutionFolder, "Sales_Customer.wdx")) == 0, strOutput);
                Assert.Equal(File.ReadAllText(Path.Combine(host.SolutionFolder, "Sales", "CustomerForm.Designer.cs")),
                    File.ReadAllText(Path.Combine(strReplay, "Sales", "CustomerForm.Designer.cs")));
            }
        }

        [Fact]
        public void NameClashesOfTheTypedInstancesAreListedAndHoldTheStep()
        {
            using (WizardHost host = new WizardHost())
            {
                bool bHeld = false;
                host.AnswerOrders();
                // A field property prefix that makes no identifier: each field's property clashes.
                host.Answers["StepTypedInstanceInfo"] = step =>
                {
                    // The prefix "1" gives property names that start with a digit, such as
                    // 1CUSTID. Clicking on must bring up the clash list and leave the dialog on
                    // the typed instances step; the valid prefix "fld" then lets the host go on.
                    WizardHost.Type(step, "txtPrefixFldProp", "1");
                    WizardHost.GoOn();
                    bHeld = WizardHost.Header == "Typed instances";
                    WizardHost.Type(step, "txtPrefixFldProp", "fld");
                };

                host.Run(WizardHost.Template("DalteRiaWPF_CS"), "Orders.xaml", "Sales");

                Assert.Empty(host.Failures);
                Assert.True(bHeld);
                // The clash list is the only dialog noted. Its text starts with the form's type
                // name and holds one line per ListView row, the subitems joined by spaces.
                string strClashes = Assert.Single(host.Messages);
                Assert.StartsWith("DisplayClashDlg: ", strClashes);
                Assert.Contains("\nTypedRowsetBase.1CUSTID CUSTOMER.CUSTID TIFieldProperty Language\n", strClashes);
                Assert.Contains("\nTypedRowsetBase.1PRICE ORDERLINE.PRICE TIFieldProperty Language", strClashes);
                // The run still finishes after the clash and writes the window.
                Assert.True(File.Exists(Path.Combine(host.SolutionFolder, "Sales", "OrderWindow.xaml")));
            }
        }

        [Fact]
        public void FilesThatExistAreReplacedOrKeptAsTheUserAnswers()
        {
            using (WizardHost host = new WizardHost())
            {
                host.AnswerOrders();
                // The first run generates the files, so the second run finds them already there.
                host.Run(WizardHost.Template("DalteRiaWPF_CS"), "Orders.xaml", "Sales");
                string strOrder = Path.Combine(host.SolutionFolder, "Sales", "OrderWindow.xaml.cs");
                string strLine = Path.Combine(host.SolutionFolder, "Sales", "OrderLineWindow.xaml.cs");
                string strGenerated = File.ReadAllText(strOrder);
                // Both files now differ from what the wizard generates.
                File.AppendAllText(strOrder, "// changed by hand");
                File.AppendAllText(strLine, "// changed by hand");

                // Asked before a file is replaced: yes for the order's window, no for its lines';
                // the files left as generated are not asked about.
                host.Answers["StepDalteRiaConnect"] = step => WizardHost.Type(step, "txtPassword", "admin");
                // On the second run, the connect step only gets the password and its other fields
                // stay as the dialog shows them. The replacing mode is set to ask before each
                // replace.
                host.Answers["StepReplacingMode"] = step => WizardHost.Find<RadioButton>(step, "radAsk").Checked = true;
                // Each message box is answered Yes when its text names the order window's file and
                // No otherwise.
                host.Reply = strText => strText.Contains(strOrder) ? "Yes" : "No";
                host.Run(WizardHost.Template("DalteRiaWPF_CS"), "Orders.xaml", "Sales");

                Assert.Empty(host.Failures);
                // There are exactly two message boxes, one for each file changed by hand; the box
                // not about the order window names the line window's file.
                Assert.Equal(2, host.Messages.Count);
                Assert.Contains(strLine, host.Messages.Single(m => !m.Contains(strOrder)));
                // Yes restored the order window's generated text; No left the line window's file
                // with its hand change.
                Assert.Equal(strGenerated, File.ReadAllText(strOrder));
                Assert.EndsWith("// changed by hand", File.ReadAllText(strLine));
            }
        }
    }
}
