/*
 * Object graphs are filled from rowset trees and rowset trees from object graphs, with public
 * fields matched to nodes and fields by prefixed names or by an entity model binder. OrderProxy
 * answers a client's remote data calls with the server's own application: each call copies a tree
 * through an OrderPoco list from one side to the other. The server's errors are cleared and
 * collected around each call. The tests check the copied values, line states, date text under
 * another culture, choice lists, joins and a rejected save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DalteRia;
using DalteRia.Remoting;
using DalteRia.Toolkit;
using DalteRia.Toolkit.Remoting;
using DalteRia.Toolkit.Remoting.Edmx;
using Xunit;

namespace DalteRia.Tests
{
    // POCOs named by the default binder's prefixes: rs + node, fld + field, sta + "LineState".
    public class OrderSet { public OrderPoco rsORDER; }

    public class OrderPoco
    {
        /// <summary>
        /// Each field takes the value of the ORDER field named after its prefix, so a field renamed
        /// here is no longer filled.
        /// </summary>
        public int fldORDERID;
        public string fldCUSTID, fldCUSTNAME, fldSTATUS, fldLASTUPD;
        public DateTime fldORDERDATE;
        public int staLineState;
        public List<LinePoco> rsORDERLINE = new List<LinePoco>();
    }

    public class LinePoco
    {
        public int fldLINENO;
        public string fldPRODUCT;
        /// <summary>
        /// Nullable so an empty quantity survives the copy: a null set on the second line becomes
        /// "" in the rowset, as the test expects "3", "", "20".
        /// </summary>
        public int? fldQTY;
        public decimal fldPRICE;
        public int staLineState;
    }

    // Entities of the entity model OrderModel.xml.
    public class OrderEntity
    {
        public int Id { get; set; }
        public string CustomerId, CustomerName, Status, Stamp;
        public DateTime Date;
        /// <summary>
        /// With PocoStateConverterEdmx, a save writes state names such as "Unchanged" or
        /// "Modified". A load reads the value the test puts here: 4 yields line state 2.
        /// </summary>
        public object State;
        public List<LineEntity> Lines = new List<LineEntity>();
    }

    public class LineEntity
    {
        public int No, Quantity;
        public string Product;
        public decimal Price;
        public object State;
    }

    /// <summary>The client side of an n-tier application: each call goes to the server's own application.</summary>
    public class OrderProxy : ProxyBase
    {
        /// <summary>
        /// The application on the server side; every call builds its tree from this application's
        /// definitions, not the client's.
        /// </summary>
        readonly DalteRia.Application m_server;
        readonly FastPOCOSerializer m_ser = new FastPOCOSerializer();

        public OrderProxy(DalteRia.Application client, DalteRia.Application server) : base(client) { m_server = server; }

        /// <summary>
        /// Only meaningful after ServerTree has cleared the list, so the result holds this call's
        /// errors alone.
        /// </summary>
        SerializableError[] ServerErrors() { return m_server.Errors.Select(e => new SerializableError(e)).ToArray(); }

        /// <summary>
        /// Clears the server's errors first, then makes an empty tree from the server's definition
        /// of the same name as the client's tree.
        /// </summary>
        RowsetTree ServerTree(RowsetTree tree) { m_server.Errors.Clear(); return new RowsetTree(m_server.RowsetTreeDefs[tree.RowsetTreeDef.Name]); }

        /// <summary>
        /// Reads on the server by key, turns the server tree into OrderPoco objects, then appends
        /// them to the client's tree. The server's result code is passed back unchanged.
        /// </summary>
        public override int LoadTransactionData(RowsetTree rowsetTree, string[] arrKeyValues, out SerializableError[] arrErrors)
        {
            RowsetTree server = ServerTree(rowsetTree);
            int iResult = new DataAccessDefault().LoadTransactionData(server, arrKeyValues);
            var orders = new List<OrderPoco>();
            m_ser.SaveRowsetTreeToObjects(server, null, PocoSaveOption.SaveWholeTree, orders);
            m_ser.LoadRowsetTreeFromObjects(rowsetTree, null, PocoLoadOption.Append, orders);
            arrErrors = ServerErrors();
            return iResult;
        }

        /// <summary>
        /// The reverse of a load: the client's tree becomes objects before the server tree is made,
        /// and is then appended into that tree and saved there. The server's message text is
        /// dropped, and only its errors return.
        /// </summary>
        public override int SaveTransactionData(RowsetTree rowsetTree, bool bAllLines, out SerializableError[] arrErrors)
        {
            var orders = new List<OrderPoco>();
            m_ser.SaveRowsetTreeToObjects(rowsetTree, null, PocoSaveOption.SaveWholeTree, orders);
            RowsetTree server = ServerTree(rowsetTree);
            m_ser.LoadRowsetTreeFromObjects(server, null, PocoLoadOption.Append, orders);
            int iResult = new DataAccessDefault().SaveTransactionData(server, bAllLines, out string strMsg);
            arrErrors = ServerErrors();
            return iResult;
        }

        public override bool? ReadFieldChoiceList(DalteRia.Application app, string strFieldName, string[] arrValues, out string strChoiceList, out SerializableError[] arrErrors)
        {
            // strFieldName must read "NODE.FIELD"; without a dot, index 1 of the split throws
            // IndexOutOfRangeException.
            FieldDef fldDef = m_server.FieldDef(strFieldName.Split('.')[0], strFieldName.Split('.')[1]);
            // The choice list comes from the query atom named by the field definition, run against
            // the server application.
            bool bRead = new SQLRemotingHelperServer().BuildChoiceList(m_server, null, fldDef, m_server.GetAtomText(fldDef.ChoiceListAtomName, AtomType.Query), arrValues, out strChoiceList);
            arrErrors = ServerErrors();
            return bRead;
        }

        public override int? ExecFieldJoin(DalteRia.Application app, string strFieldName, string strNodeName, string[] arrInpValues, out string[] arrResValues, out SerializableError[] arrErrors)
        {
            FieldDef fldDef = m_server.FieldDef(strFieldName.Split('.')[0], strFieldName.Split('.')[1]);
            // The join runs the server's query atom for the field; its ErrorCode goes back as an
            // int.
            ErrorCode eResult = new SQLRemotingHelperServer().ExecFieldJoin(null, null, fldDef, m_server.GetAtomText(fldDef.JoinAtomName, AtomType.Query), arrInpValues, out arrResValues);
            arrErrors = ServerErrors();
            return (int)eResult;
        }

        public override int? LoadDelayedTransactionData(Rowset rowset, RowsetTreeDefNode node, bool bOneLevelDelay, string[] arrPK, out SerializableError[] arrErrors)
        {
            // Delayed loading gives no result and no errors.
            arrErrors = null;
            return null;
        }

        /// <summary>
        /// None of the three reads by clause, filter or macro is served; each throws
        /// NotSupportedException.
        /// </summary>
        public override int ReadUsingWhereClause(RowsetTree rsTreeSB, string strSqlCmd, string[] arrParamName, FieldType[] arrParamType, string[] arrParamValue, out SerializableError[] arrErrors) { throw new NotSupportedException(); }
        public override int ReadUsingFilter(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, SBFilterClause filterClauseSearch, out SerializableError[] arrErrors) { throw new NotSupportedException(); }
        public override int ReadUsingMacro(RowsetTree rsTreeSB, RowsetTreeDef rsTreeDefTrans, SBFilterClause filterClauseGlobal, string strMacroName, string[] arrParamValue, out SerializableError[] arrErrors) { throw new NotSupportedException(); }
    }

    /// <summary>Object graphs to and from rowset trees, and remote data access through them.</summary>
    [Collection("Runtime")]
    public class ToolkitPocoTests : ToolkitAppTests
    {
        [Fact]
        public void ObjectGraphsGoToAndFromRowsetTreesThroughGeneratedSerializers()
        {
            var ser = new FastPOCOSerializer();
            RowsetTree tree = ToolkitApp.ReadOrder(m_app, "3");
            // Order 3 fills one OrderSet through its rsORDER member; the generated serializer's
            // text is checked for that same member.
            ser.SaveRowsetTreeToObject(tree, null, PocoSaveOption.SaveWholeTree, out OrderSet set);
            Assert.Equal(new object[] { 3, "BONAP", new DateTime(2024, 2, 20) }, new object[] { set.rsORDER.fldORDERID, set.rsORDER.fldCUSTID, set.rsORDER.fldORDERDATE });
            Assert.Equal(new int?[] { 3, 6, 20 }, set.rsORDER.rsORDERLINE.Select(l => l.fldQTY));
            Assert.Contains("out poco.rsORDER", ser.GenerateRowsetTreeSerializer(tree.RowsetTreeDef, typeof(OrderSet), "Generated", null, false, false, false, false, new PocoMemberBinderDefault("rs", "fld", "sta")));

            set.rsORDER.rsORDERLINE[1].fldQTY = null;
            // Marks the second line as Modified and Selected, so loading it back sets both its
            // state and the current line.
            set.rsORDER.rsORDERLINE[1].staLineState = (int)LineState.Modified + WebServicesUtil.LineStateSelected;
            RowsetTree copy = new RowsetTree(m_app.RowsetTreeDefs["ORDERS"]);
            // A culture whose date separator is not a slash writes the same engine format.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal(0, ser.LoadRowsetTreeFromObject(copy, null, PocoLoadOption.Append, set)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            // The date keeps the yyyy/MM/dd engine form although de-DE was current during the
            // load.
            Assert.Equal("2024/02/20", copy.RootRowset.Fields["ORDERDATE"].Value);
            Rowset lines = copy.RootRowset.GetChild(0, false, false);
            Assert.Equal(new[] { "3", "", "20" }, new[] { 0, 1, 2 }.Select(i => lines.Fields["QTY"].GetValue(i, false)));
            // Only the marked line carries state 2 (Modified); the selected flag gives CurrentLine
            // 1.
            Assert.Equal(new[] { 0, 2, 0 }, new[] { 0, 1, 2 }.Select(i => (int)lines.ThisLineState(i)));
            Assert.Equal(1, lines.CurrentLine);

            var single = new List<LinePoco> { new LinePoco { fldLINENO = 7, fldPRODUCT = "Tofu", fldQTY = 2, fldPRICE = 23.25m } };
            Rowset basic = new Rowset(m_app.RowsetDefs["ORDERLINE"]);
            Assert.Equal(0, ser.LoadRowsetFromObjects(basic, null, 0, single));
            Assert.Equal(0, ser.LoadRowsetFromObjects(basic, null, PocoLoadOption.LoadWholeCollection, single));
            // The one-item list was loaded twice, and each load added a line, so there are two.
            Assert.Equal(2, basic.LineCount);
            Assert.Equal(new[] { "7", "Tofu", "2", "23.25" }, basic.Fields.Select(f => f.Value));
            var back = new List<LinePoco>();
            ser.SaveRowsetToObjects(basic, null, 0, back);
            Assert.Equal(2, back.Count);
            Assert.Equal(new object[] { 7, "Tofu", 2, 23.25m, (int)LineState.Unchanged + WebServicesUtil.LineStateSelected },
                new object[] { back[1].fldLINENO, back[1].fldPRODUCT, back[1].fldQTY, back[1].fldPRICE, back[1].staLineState });

            // Entities of an entity model, with their states as the model's own values.
            var binder = new PocoMemberBinderEdmx(typeof(ToolkitPocoTests).Assembly, "OrderModel.xml");
            var states = new PocoStateConverterEdmx();
            var entities = new List<OrderEntity>();
            tree.RootRowset.GetChild(0, false, false).SelectLine(2, false, false);
            tree.RootRowset.GetChild(0, false, false).Fields["QTY"].Value = "21";
            ser.SaveRowsetTreeToObjects(tree, null, PocoSaveOption.SaveWholeTree, entities, binder, null, states);
            Assert.Equal(new object[] { 3, "BONAP", "O" }, new object[] { entities[0].Id, entities[0].CustomerId, entities[0].Status });
            Assert.Equal(new[] { "Chai:3:Unchanged", "Ikura:6:Unchanged", "Konbu:21:Modified" }, entities[0].Lines.Select(l => l.Product + ":" + l.Quantity + ":" + l.State));

            // The first entity line is given state 4 and a new quantity. After the load it shows
            // 30 and state 2, while the untouched line stays 0.
            entities[0].Lines[0].State = 4;
            entities[0].Lines[0].Quantity = 30;
            RowsetTree fromEntities = new RowsetTree(m_app.RowsetTreeDefs["ORDERS"]);
            Assert.Equal(0, ser.LoadRowsetTreeFromObjects(fromEntities, null, PocoLoadOption.Append, entities, binder, null, states));
            Rowset linesFromEntities = fromEntities.RootRowset.GetChild(0, false, false);
            Assert.Equal(new[] { "30", "6", "21" }, new[] { 0, 1, 2 }.Select(i => linesFromEntities.Fields["QTY"].GetValue(i, false)));
            Assert.Equal(new[] { 2, 0, 2 }, new[] { 0, 1, 2 }.Select(i => (int)linesFromEntities.ThisLineState(i)));

            // Saving an external value into an OrderPoco list is refused with OtherErrException.
            Assert.StartsWith("Cannot serialized external value with poco of type 'OrderPoco'",
                Assert.Throws<OtherErrException>(() => ser.SaveRowsetTreeToObjects(tree, null, PocoSaveOption.ExternalValue, new List<OrderPoco>())).Message);
        }

        [Fact]
        public void ClientReadsChoicesJoinsAndSavesThroughTheServersApplication()
        {
            // A second application plays the server, so every data call made through the proxy
            // crosses from m_app to it.
            DalteRia.Application server = ToolkitApp.Open();
            using (var proxy = new OrderProxy(m_app, server))
            {
                ITransactionDataAccess access = proxy;
                RowsetTree tree = new RowsetTree(m_app.RowsetTreeDefs["ORDERS"]);
                Assert.Equal(0, access.LoadTransactionData(tree, new[] { "2" }));
                Rowset order = tree.RootRowset;
                Assert.Equal(new[] { "2", "ALFKI", "2024/02/03" }, new[] { "ORDERID", "CUSTID", "ORDERDATE" }.Select(f => order.Fields[f].Value));

                // The customer choice list read through the server is one entry per line, each a
                // code and a name separated by a tab.
                Assert.Equal("ALFKI\tAlfreds Futterkiste\nBONAP\tBon app'\nWOLZA\tWolski Zajazd", m_app.FieldDef("ORDER", "CUSTID").ChoiceList.List);
                // The join of the order read first, another read since: its own line is joined.
                RowsetTree other = new RowsetTree(m_app.RowsetTreeDefs["ORDERS"]);
                // A second order is read after the first; changing the first order's customer must
                // fill only that order's name, leaving the other's empty.
                Assert.Equal(0, access.LoadTransactionData(other, new[] { "3" }));
                order.Fields["CUSTID"].Value = "WOLZA";
                Assert.Equal("Wolski Zajazd", order.Fields["CUSTNAME"].Value);
                Assert.Equal(new[] { "BONAP", "" }, new[] { "CUSTID", "CUSTNAME" }.Select(f => other.RootRowset.Fields[f].Value));

                order.Fields["STATUS"].Value = "OPEN";
                // "OPEN" exceeds the one-character STATUS field, so the save fails. The error
                // reaches the client with the client's own field definition as its object.
                Assert.NotEqual(0, access.SaveTransactionData(tree, true, out string strMsg));
                Assert.Equal("ORDER.STATUS: Longer than 1 characters: OPEN", strMsg);
                Assert.Same(m_app.FieldDef("ORDER", "STATUS"), m_app.Errors.Single().Obj());

                order.Fields["STATUS"].Value = "O";
                order.Fields["ORDERDATE"].Value = "2024/02/04";
                Assert.Equal(0, access.SaveTransactionData(tree, true, out strMsg));
                // The saved row is read back from the database to show the update really went
                // through the server.
                Assert.Equal(new[] { "WOLZA 2024/02/04" }, ToolkitApp.Query(m_app, "SELECT CUSTID || ' ' || ORDERDATE FROM ORDERS WHERE ORDERID = :ID", "2"));
                // The original customer and date are saved back, so order 2 reads as before for
                // the other tests of the collection.
                order.Fields["CUSTID"].Value = "ALFKI";
                order.Fields["ORDERDATE"].Value = "2024/02/03";
                Assert.Equal(0, access.SaveTransactionData(tree, true, out strMsg));
            }
        }
    }
}
