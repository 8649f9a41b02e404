/*
 * Exercises the toolkit's data side on the SALES data that ToolkitAppTests opens for each test:
 * Util's clause, key and field-state helpers, a selection buffer read through filters and a macro,
 * saving an order tree, change detection through LASTUPD, and CheckIntegrity's lookups.
 * SearchField plays a form's unbound search field so ParamHelper can read it. Dispose closes all
 * applications after each test, and tests that write rows delete them again or roll back, so the
 * others find the same orders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalteRia;
using DalteRia.Toolkit;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>A search field of a form, as ParamHelper reads it.</summary>
    public class SearchField : FldControlUtil.IUnboundFldAccess
    {
        /// <summary>
        /// The raw text is kept as IntValue; ValidateValue returns 0, so every value passes, and
        /// ReInit and Reset do nothing.
        /// </summary>
        public SearchField(Application app, string strRowset, string strField, string strValue)
        {
            Application = app;
            FieldFullName = new FldFullName(strRowset, strField);
            IntValue = strValue;
        }
        public Application Application { get; private set; }
        public FldFullName FieldFullName { get; set; }
        public string IntValue { get; set; }
        public int ValidateValue(FieldValidationMode eValidationMode) { return 0; }
        public void DalteRiaReInit() { }
        public void DalteRiaReset() { }
    }

    /// <summary>SQL, selection buffers, transactions and integrity on the stand-in's data.</summary>
    [Collection("Runtime")]
    public class ToolkitDataTests : ToolkitAppTests
    {
        [Fact]
        public void UtilBuildsWhereClausesKeysAndFieldStates()
        {
            // A lower-case "where" is accepted; each clause is wrapped in parentheses and the two
            // are joined by the operator. A blank or null side leaves the other as it is.
            Assert.Equal("WHERE (STATUS = 'O') AND (CUSTID = :C)", Util.MergeWhereClause("where STATUS = 'O'", "WHERE CUSTID = :C", Util.WhereMergeTypeE.And));
            Assert.Equal("WHERE CUSTID = :C", Util.MergeWhereClause("  ", "WHERE CUSTID = :C", Util.WhereMergeTypeE.Or));
            Assert.Equal("WHERE CUSTID = :C", Util.MergeWhereClause("WHERE CUSTID = :C", null, Util.WhereMergeTypeE.And));
            Assert.Equal("[A],[B]", Util.FormatStringList(new ArrayList { "A", "B" }, "[", "]"));
            // Index 10 is the first character after the colon, and the name runs up to the closing
            // parenthesis.
            Assert.Equal("ORDER.CUSTID", Util.ExtractParamName("CUSTID = :ORDER.CUSTID)", 10));
            Assert.Equal("Order_x0020_Line", Util.XmlNameEncode("Order Line"));
            Assert.Equal(new[] { "ALFKI", "BONAP" }, (string[])Util.DeSerialize(Util.Serialize(new[] { "ALFKI", "BONAP" })));
            Assert.Equal(new[] { true, false }, new[] { "NAME", "CITY" }.Select(f => Util.IsDirectSearchField(m_app.RowsetDefs["CUSTOMER"].FieldDefs[f])));

            RowsetTree tree = ToolkitApp.ReadOrder(m_app, "3");
            Rowset lines = tree.RootRowset.GetChild(0, true, true);
            // Line index 1 is the second line of order 3, whose LINENO is 2.
            lines.SelectLine(1, true, false);
            RowsetTreeDefNode nodeLine = lines.Node;
            // The flat key is the parent's key followed by the selected line's: 3 then 2. The
            // hierarchical form below gives one array per level.
            Assert.Equal(new[] { "3", "2" }, Util.BuildFlatHierarchyPrimaryKey(lines, true, false));
            Assert.Equal(new[] { new[] { "3" }, new[] { "2" } }, Util.BuildHierarchyPrimaryKey(nodeLine, true, false));
            string strWhere = Util.BuildPKWhereClause(nodeLine, true);
            // Each key field becomes a parameter named after its rowset and field.
            Assert.Equal("WHERE ORDERID=:ORDER.ORDERID AND LINENO=:ORDERLINE.LINENO", strWhere);
            var listFldDef = new List<FieldDef>();
            var listName = new List<string>();
            // The dots of the parameter names become '!', and the names are collected in the order
            // they appear.
            Assert.Equal("WHERE ORDERID=:ORDER!ORDERID AND LINENO=:ORDERLINE!LINENO", Util.ReplaceFieldParam(m_app, strWhere, listFldDef, listName));
            Assert.Equal(new[] { "ORDER!ORDERID", "ORDERLINE!LINENO" }, listName);

            RowsetDef rsDefOrder = m_app.RowsetDefs["ORDER"];
            // Within the using block the state sets IsSelectable on every field: SS_NoPK clears it
            // on ORDERID, the key, and SS_None on all of them; disposing brings ORDERID back.
            using (var state = new Util.FldSelectableState(rsDefOrder, true))
            {
                state.State = Util.FldSelectableState.SelStateE.SS_NoPK;
                Assert.Equal(new[] { false, true, false, true, true, false }, rsDefOrder.FieldDefs.Select(f => f.IsSelectable));
                // In LineState mode, on a read line, the key ORDERID is read-only and CUSTID is
                // not.
                Assert.Equal(true, Util.IsFieldRO(Util.ReadOnlyBindingMode.LineState, rsDefOrder.FieldDefs["ORDERID"], tree.RootRowset));
                Assert.Equal(false, Util.IsFieldRO(Util.ReadOnlyBindingMode.LineState, rsDefOrder.FieldDefs["CUSTID"], tree.RootRowset));
                state.State = Util.FldSelectableState.SelStateE.SS_None;
                Assert.All(rsDefOrder.FieldDefs, f => Assert.False(f.IsSelectable));
            }
            Assert.True(rsDefOrder.FieldDefs["ORDERID"].IsSelectable);
            tree.RootRowset.DeleteLine();
            // Once its line is deleted, ROOnDeleteOrEmpty makes even CUSTID read-only.
            Assert.Equal(true, Util.IsFieldRO(Util.ReadOnlyBindingMode.ROOnDeleteOrEmpty, rsDefOrder.FieldDefs["CUSTID"], tree.RootRowset));
        }

        [Fact]
        public void SelectionBufferReadsThroughFiltersMacrosAndSearchMethods()
        {
            RowsetTreeDef treeDefTrans = m_app.RowsetTreeDefs["ORDERS"];
            RowsetTree sb = new RowsetTree(m_app.RowsetTreeDefs["ORDER_SB"]);
            var access = new SBDataAccessDefault(m_app.DataConnection);
            // The ORDERID of each line in the buffer's root rowset, read anew on each call.
            Func<string[]> ids = () => Enumerable.Range(0, sb.RootRowset.LineCount).Select(i => sb.RootRowset.Fields["ORDERID"].GetValue(i, false)).ToArray();

            // The search fields of a form become the filter; "open orders" is the global filter.
            var paramHelper = new ParamHelper(true);
            FilterOp eOp = FilterOp.Equal;
            // The value "ch%" holds a wildcard, so the Equal passed in comes back as Like, with
            // one parameter named after the field.
            Assert.True(paramHelper.BuildParamList(new SearchField(m_app, "ORDERLINE", "PRODUCT", "ch%"), null, ref eOp, out FieldDef fldDef, out string[] arrNames, out string[] arrValues));
            Assert.Equal(FilterOp.Like, eOp);
            Assert.Equal(new[] { "param1_PRODUCT" }, arrNames);
            FilterOp eBetween = FilterOp.Between;
            // Between with an empty upper bound gives no parameter list.
            Assert.False(paramHelper.BuildParamList(new SearchField(m_app, "ORDER", "ORDERDATE", "2024/02/01"), new SearchField(m_app, "ORDER", "ORDERDATE", ""), ref eBetween, out _, out _, out _));
            var search = new SBFilterClause(new[] { fldDef }, new[] { eOp }, arrValues, FilterAndOr.And);
            var global = new SBFilterClause(new[] { "ORDER.STATUS" }, new[] { FilterOp.Different }, new[] { "X" }, FilterAndOr.And);

            // The ORDERLINE condition makes an EXISTS subquery joining a synonym of ORDERS to its
            // lines. The global filter comes first, and the parameters are renamed $P1 and $P2 in
            // that order.
            string strSql = SBDataAccessHelper.BuildFilterSqlCommand(null, sb.RowsetTreeDef, treeDefTrans, SBFilterClause.CombineFilterClause(FilterAndOr.And, global, search),
                out string[] arrParamNames, out FieldType[] arrTypes, out string[] arrParamValues);
            Assert.Equal("SELECT ORDERID, CUSTID, ORDERDATE, STATUS, LASTUPD FROM ORDERS WHERE EXISTS (SELECT 1 FROM ORDERS ORDERS_Syn INNER JOIN ORDERLINE ON ORDERS_Syn.ORDERID=ORDERLINE.ORDERID " +
                "WHERE ((ORDERS.STATUS <> :$P1 AND ORDERLINE.PRODUCT LIKE :$P2)) AND (ORDERS_Syn.ORDERID = ORDERS.ORDERID)) ORDER BY ORDERID", strSql);
            Assert.Equal(new[] { "$P1", "$P2" }, arrParamNames);

            var byFilter = new SBSearchMethodFilter(m_app, search);
            Assert.Equal(0, byFilter.Execute(sb, treeDefTrans, global, access));
            // Orders 1 and 3 have a line matching "ch%" and a status other than X.
            Assert.Equal(new[] { "1", "3" }, ids());
            Assert.Equal("Filtered on: Product", byFilter.Description);

            var byMacro = new SBSearchMethodMacro(m_app.Macros["ORDERS_OF_CUSTOMER"]) { ParamValueArray = new[] { "ALFKI" } };
            var closed = new SBFilterClause(new[] { "ORDER.STATUS" }, new[] { FilterOp.Equal }, new[] { "C" }, FilterAndOr.And);
            // ALFKI has orders 1 (status C) and 2 (status O), so the closed filter keeps only
            // order 1.
            Assert.Equal(0, byMacro.Execute(sb, treeDefTrans, closed, access));
            Assert.Equal(new[] { "1" }, ids());

            // An empty clause filters nothing, and all three orders are read.
            Assert.Equal(0, access.ReadUsingFilter(sb, treeDefTrans, new SBFilterClause(), null));
            Assert.Equal(new[] { "1", "2", "3" }, ids());
            Assert.Equal("OR cannot be used an empty filter clause\nParameter name: eAndOr",
                Assert.Throws<ArgumentException>(() => access.ReadUsingFilter(sb, treeDefTrans, null, SBFilterClause.CombineFilterClause(FilterAndOr.Or, new SBFilterClause(), search))).Message);
            var unknown = new SBFilterClause(new[] { "ORDER.NOPE" }, new[] { FilterOp.IsNull }, new string[0], FilterAndOr.And);
            // A field the rowset lacks throws before any read.
            Assert.StartsWith("Unable to get the FieldDefs", Assert.Throws<ArgumentException>(() => access.ReadUsingFilter(sb, treeDefTrans, null, unknown)).Message);
        }
        [Fact]
        public void TransactionIsSavedWithCommitAndItsFailureRolledBack()
        {
            var access = new DataAccessDefault();
            RowsetTree tree = new RowsetTree(m_app.RowsetTreeDefs["ORDERS"]);
            Rowset order = tree.RootRowset;
            order.AddBlankLine();
            foreach (var v in new Dictionary<string, string> { ["ORDERID"] = "10", ["CUSTID"] = "WOLZA", ["ORDERDATE"] = "2024/03/01", ["STATUS"] = "O" })
                order.Fields[v.Key].Value = v.Value;
            Rowset lines = order.GetChild(0, true, true);
            // Two lines, numbered 1 and 2 from LineCount; the second gets the quantity "x", which
            // is not an integer.
            foreach (string strQty in new[] { "4", "x" })
            {
                lines.AddBlankLine();
                lines.Fields["LINENO"].Value = lines.LineCount.ToString();
                lines.Fields["PRODUCT"].Value = "Tofu";
                lines.Fields["QTY"].Value = strQty;
            }

            // The save returns 20 with the failing field in the message. Not even the order header
            // is in the table afterwards, so the whole transaction was rolled back.
            Assert.Equal(20, access.SaveTransactionData(tree, true, out string strMsg));
            Assert.Equal("ORDERLINE.QTY: Not an integer: x", strMsg);
            Assert.Empty(ToolkitApp.Query(m_app, "SELECT ORDERID FROM ORDERS WHERE ORDERID = :ID", "10"));

            // Value writes the current line, the second one added, so only its bad quantity is
            // replaced.
            lines.Fields["QTY"].Value = "2";
            Assert.Equal(0, access.SaveTransactionData(tree, true, out strMsg));
            Assert.Equal("", strMsg);
            RowsetTree saved = ToolkitApp.ReadOrder(m_app, "10");
            Assert.Equal(new[] { "4", "2" }, new[] { 0, 1 }.Select(i => saved.RootRowset.GetChild(0, true, false).Fields["QTY"].GetValue(i, false)));
            // LASTUPD is stamped on save.
            Assert.NotEqual("", saved.RootRowset.Fields["LASTUPD"].Value);

            // Deleting the order's line and saving also removes its ORDERLINE rows.
            saved.RootRowset.DeleteLine();
            Assert.Equal(0, access.SaveTransactionData(saved, true, out strMsg));
            Assert.Empty(ToolkitApp.Query(m_app, "SELECT ORDERID FROM ORDERLINE WHERE ORDERID = :ID", "10"));
        }

        [Fact]
        public void ChangeMadeElsewhereSinceTheReadStopsTheUpdate()
        {
            using (Connection other = m_app.Connections.Open("SALESDATA"))
            {
                // Order 11 is inserted and committed on a second connection, so the read sees it
                // and a later change comes from outside the tree.
                ToolkitApp.Run(other, "INSERT INTO ORDERS VALUES (:ID, :CUST, :DATE, :STATUS, :STAMP)", "11", "WOLZA", "2024/03/01", "O", "2024/03/01 08:00:00");
                other.Commit();
                RowsetTree tree = ToolkitApp.ReadOrder(m_app, "11");
                using (var detector = new DataChangedDetector(tree, null, null))
                {
                    int iChanged = 0;
                    detector.DataChanged += (s, e) => iChanged++;
                    // The detector locks the order row by its key and reads its LASTUPD.
                    Assert.Equal("SELECT LASTUPD FROM ORDERS WHERE ORDERID=:ORDER.ORDERID FOR UPDATE", detector.ReadForUpdateSqlCmd);

                    tree.RootRowset.Fields["STATUS"].Value = "C";
                    Assert.Equal(0, tree.UpdateToDb(true));
                    // The tree's own update passes without raising DataChanged.
                    Assert.Equal(0, iChanged);

                    // A new LASTUPD written elsewhere makes the next update fail, raise the event
                    // once and leave CUSTID as WOLZA in the table.
                    ToolkitApp.Run(other, "UPDATE ORDERS SET STATUS = :STATUS, LASTUPD = :STAMP WHERE ORDERID = :ID", "O", "2024/03/02 09:00:00", "11");
                    other.Commit();
                    tree.RootRowset.Fields["CUSTID"].Value = "BONAP";
                    Assert.NotEqual(0, tree.UpdateToDb(true));
                    Assert.Equal(1, iChanged);
                    Assert.Equal(new[] { "WOLZA" }, ToolkitApp.Query(m_app, "SELECT CUSTID FROM ORDERS WHERE ORDERID = :ID", "11"));
                }
                // The order is removed on the same connection, so later tests don't find it.
                ToolkitApp.Run(other, "DELETE FROM ORDERS WHERE ORDERID = :ID", "11");
                other.Commit();
            }
            // ORDERLINE has no field with automatic date stamping, so no detector can be made for
            // it.
            Assert.Contains("must contains a field definition with automatic date stamping", Assert.Throws<ApplicationException>(
                () => new DataChangedDetector(m_app.RowsetTreeDefs["ORDERS"].FindNode("ORDERLINE"), null)).Message);
        }

        [Fact]
        public void IntegrityChecksFindReferencesItemsAndKeys()
        {
            var check = new CheckIntegrity(m_app.DataConnection);
            // One array of ORDERID and STATUS for each referencing row; ALFKI's orders are 1 (C)
            // and 2 (O).
            Assert.True(check.IsReferencedBy("ORDERS", "CUSTID = 'ALFKI'", new[] { "ORDERID", "STATUS" }, out string[][] arrRefs));
            Assert.Equal(new[] { new[] { "1", "C" }, new[] { "2", "O" } }, arrRefs);

            Rowset customer = new Rowset(m_app.RowsetDefs["CUSTOMER"]);
            customer.AddBlankLine();
            customer.Fields["CUSTID"].Value = "WOLZA";
            // The lower-case "custid" is matched to the CUSTID field; with no referencing row the
            // result is false and the references are null.
            Assert.False(check.IsReferencedBy(customer, "ORDERS", new[] { "custid" }, new[] { "ORDERID" }, out arrRefs));
            Assert.Null(arrRefs);
            // A column that no field of the rowset matches throws.
            Assert.Contains("Cannot match a field from RowsetDef 'CUSTOMER' with the Column : 'CUSTNO'",
                Assert.Throws<ApplicationException>(() => check.IsReferencedBy(customer, "ORDERS", new[] { "CUSTNO" }, new[] { "ORDERID" }, out arrRefs)).Message);

            RowsetTree tree = ToolkitApp.ReadOrder(m_app, "3");
            Rowset lines = tree.RootRowset.GetChild(0, true, true);
            FieldDef custId = m_app.FieldDef("ORDER", "CUSTID");
            // Order 3's CUSTID is looked up in CUSTOMER through the given field.
            Assert.True(check.IsItemExist(tree.RootRowset, "CUSTOMER", new[] { "CUSTID" }, new[] { custId }));
            Assert.True(check.IsPKExist(lines));
            lines.AddBlankLine();
            lines.Fields["LINENO"].Value = "9";
            // The read lines' keys exist; the new line with LINENO 9 makes the check false.
            Assert.False(check.IsPKExist(lines));
            tree.RootRowset.Fields["CUSTID"].Value = "NOONE";
            // The extra text is added to the lookup's condition; a CUSTID with no customer gives
            // false.
            Assert.False(check.IsItemExist(tree.RootRowset, "CUSTOMER", new[] { "CUSTID" }, new[] { custId }, "AND CITY IS NOT NULL"));
            // Whatever the checks left on the data connection is rolled back.
            m_app.DataConnection.Rollback();
        }
    }
}
