using System.Collections.Generic;
using DalteRia.Toolkit.Remoting.Edmx;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Helper;
using DalteRia.Wizard.Generator.Info;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The entity model step's check of a POCO type against the transaction rowset tree.</summary>
    [Collection("Runtime")]
    public class WizardEdmxTests : System.IDisposable
    {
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
        public void DiffWithModelCountsNodesAndFieldsWithoutProperty()
        {
            Application app = Utility.GetApplication("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English, true);
            ModelSetting model = new ModelSetting();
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
            Assert.Equal(typeof(PocoOrder).FullName, nodes[0].POCO);
            Assert.Null(nodes[1].POCO);
            Assert.Equal(1, nCriticalNode);
            Assert.Equal(2, nCriticalField);
            Assert.Equal(1, nMinorNode);
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == "CustomerId" && pf.FieldName == "CUSTID");
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == null && pf.FieldName == "LASTUPD");
            Assert.Contains(nodes[0].PropFields, pf => pf.PropName == "Note" && pf.FieldName == null);
        }
    }
}
