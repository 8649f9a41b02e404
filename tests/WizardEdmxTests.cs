/*
 * Tests the entity model wizard and its comparison of a POCO type with a rowset tree. The first
 * test compiles an assembly with Order and Line classes and embeds .csdl and .msl files in it. It
 * runs the VB item template and feeds the assembly to the model step by reflection. The written
 * .pmbx must map ORDERS columns to properties and ORDERLINE to Lines. The second test calls
 * HelperEDMX.GetDiffWithModel directly and checks its counts. Dispose closes every open
 * application after each test.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalteRia.Toolkit.Remoting.Edmx;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The entity model wizard run by the host; the entity model step's check of a POCO type
    /// against the transaction rowset tree.</summary>
    [Collection("Runtime")]
    public class WizardEdmxTests : System.IDisposable
    {
        /// <summary>
        /// In the diff test, Id, CustomerId, Date and Status are mapped to ORDERS columns, while
        /// Note matches no field.
        /// </summary>
        public class PocoOrder
        {
            public int Id { get; set; }
            public string CustomerId { get; set; }
            public string Date { get; set; }
            public string Status { get; set; }
            public string Note { get; set; }
            public int State { get; set; }
        }

        public void Dispose()
        {
            Application.CloseAll(0);
        }

        [Fact]
        public void NewItemWritesTheAdaptorOfTheModelAndTypeChosenInAnAssembly()
        {
            using (WizardHost host = new WizardHost())
            {
                // An assembly with POCO types and an entity model (its conceptual and mapping parts) as resources.
                string strCsdl = Path.Combine(host.SolutionFolder, "Shop.csdl"), strMsl = Path.Combine(host.SolutionFolder, "Shop.msl");
                // The conceptual part gives Order a Lines navigation property whose association
                // ends on Shop.Line. The mapping part maps Order to ORDERS (Id and Status) and
                // Line to ORDERLINE.
                File.WriteAllText(strCsdl, "<Schema Namespace='Shop'><EntityType Name='Order'><NavigationProperty Name='Lines' Relationship='Shop.OrderLines' ToRole='Line' /></EntityType>"
                    + "<Association Name='OrderLines'><End Role='Line' Type='Shop.Line' /></Association></Schema>");
                File.WriteAllText(strMsl, "<Mapping><EntityTypeMapping TypeName='Shop.Order'><MappingFragment StoreEntitySet='ORDERS'><ScalarProperty Name='Id' ColumnName='ORDERID' />"
                    + "<ScalarProperty Name='Status' ColumnName='STATUS' /></MappingFragment></EntityTypeMapping>"
                    + "<EntityTypeMapping TypeName='Shop.Line'><MappingFragment StoreEntitySet='ORDERLINE'><ScalarProperty Name='No' ColumnName='LINENO' /></MappingFragment></EntityTypeMapping></Mapping>");
                CompilerParameters options = new CompilerParameters(new[] { "System.dll" }, Path.Combine(host.SolutionFolder, "ShopEntities.dll"));
                options.EmbeddedResources.AddRange(new[] { strCsdl, strMsl });
                CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "namespace Shop { public class Order { public int Id; public string Status; public System.Collections.Generic.List<Line> Lines; } public class Line { public int No; } }");
                // CodeDom lists warnings in Errors too, so the source must compile with no
                // diagnostics at all.
                Assert.Empty(results.Errors);

                bool bStoppedWithoutModel = false;
                host.AnswerOrders();
                host.Answers["StepEDMXInfo"] = step =>
                {
                    // Taken on entry to the step: with no model loaded yet, the wizard cannot go
                    // on and its header names the model step. The private loader is then invoked
                    // just as the Browse button would after a file was chosen.
                    bStoppedWithoutModel = !WizardHost.CanGoOn && WizardHost.Header == "Entity Framework model";
                    // The assembly as the Browse button hands it on, once chosen in its file dialog.
                    step.GetType().GetMethod("LoadModelListFromAssembly", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(step, new object[] { results.PathToAssembly });
                };

                host.Run(WizardHost.Template("DalteRiaEDMX_VB"), "Model.pmbx", "Shop");

                Assert.Equal("", string.Join("\n", host.Failures.Concat(host.Messages)));
                Assert.True(bStoppedWithoutModel);
                // The adaptor file is named after the assembly, ShopEntities, and not after the
                // item name Model.pmbx given to Run.
                string strAdaptor = File.ReadAllText(Path.Combine(host.SolutionFolder, "Shop", "ShopEntities.pmbx"));
                Assert.Contains("ModelName=\"Shop\" TransactionRowsetTreeName=\"ORDERS\" PocoTypeFullName=\"Shop.Order\"", strAdaptor);
                Assert.Contains("<Column Name=\"STATUS\" Property=\"Status\" />", strAdaptor);
                // Lines becomes a child of ORDERLINE through the association's Line end and the
                // Line type's mapping to that table.
                Assert.Contains("<Child Table=\"ORDERLINE\" Property=\"Lines\" />", strAdaptor);
                Assert.Contains("<None Include=\"ShopEntities.pmbx\" />", File.ReadAllText(Path.Combine(host.SolutionFolder, "Shop", "Shop.vbproj")));
            }
        }

        [Fact]
        public void DiffWithModelCountsNodesAndFieldsWithoutProperty()
        {
            Application app = Utility.GetApplication("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English, true);
            ModelSetting model = new ModelSetting();
            // Only four ORDERS columns are mapped; every other field of the tree has no property
            // in this model.
            model.TableMapping.Add("ORDERS", new EntityMapping());
            model.TableMapping["ORDERS"].ColumnToProperty.Add("ORDERID", "Id");
            model.TableMapping["ORDERS"].ColumnToProperty.Add("CUSTID", "CustomerId");
            model.TableMapping["ORDERS"].ColumnToProperty.Add("ORDERDATE", "Date");
            model.TableMapping["ORDERS"].ColumnToProperty.Add("STATUS", "Status");

            int nCriticalNode, nMinorNode, nCriticalField;
            List<InfoNodeEDMX> nodes = HelperEDMX.GetDiffWithModel(typeof(PocoOrder), app.RowsetTreeDefs["ORDERS"], model,
                out nCriticalNode, out nMinorNode, out nCriticalField);

            // ORDERLINE has no member in the POCO; CUSTNAME and LASTUPD have no property; Note matches no field.
            Assert.Equal(2, nodes.Count);
            // The root node carries the POCO type's full name; the second node has none, because
            // PocoOrder has no member for it.
            Assert.Equal(typeof(PocoOrder).FullName, nodes[0].POCO);
            Assert.Null(nodes[1].POCO);
            Assert.Equal(1, nCriticalNode);
            Assert.Equal(2, nCriticalField);
            Assert.Equal(1, nMinorNode);
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == "CustomerId" && pf.FieldName == "CUSTID");
            // A field with no property appears with a null PropName, and a property with no field
            // with a null FieldName.
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == null && pf.FieldName == "LASTUPD");
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == "Note" && pf.FieldName == null);
        }
    }
}
