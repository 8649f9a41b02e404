using DalteRia;

namespace DalteRia.Tests
{
    /// <summary>Opens the order entry program of the stand-in repository, as an application on the toolkit does.</summary>
    static class ToolkitApp
    {
        public static Application Open()
        {
            Application app = Application.Create();
            Xunit.Assert.Equal(0, app.Init("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English));
            return app;
        }

        /// <summary>An order with its lines, read by the toolkit's default transaction data access.</summary>
        public static RowsetTree ReadOrder(Application app, string strOrderId)
        {
            RowsetTree tree = new RowsetTree(app.RowsetTreeDefs["ORDERS"]);
            Xunit.Assert.Equal(0, new DalteRia.Toolkit.DataAccessDefault().LoadTransactionData(tree, new[] { strOrderId }));
            return tree;
        }

        /// <summary>The first column of each row a query gives, on a connection of its own.</summary>
        public static string[] Query(Application app, string strSql, params string[] arrValues)
        {
            using (Connection conn = app.Connections.Open("SALESDATA"))
            {
                string[] arrRows = Run(conn, strSql, arrValues);
                conn.Commit();
                return arrRows;
            }
        }

        /// <summary>Runs a command with the values of its parameters, in their order: the first column
        /// of each row it gives.</summary>
        public static string[] Run(Connection conn, string strSql, params string[] arrValues)
        {
            var list = new System.Collections.Generic.List<string>();
            SqlCommand cmd = conn.SqlCommands.Open(strSql, SqlOptimization.None);
            for (int i = 0; i < arrValues.Length; i++)
                cmd.SetParameterValue(i, arrValues[i]);
            Xunit.Assert.Equal(0, cmd.Execute(out SqlCursor cursor));
            using (cursor)
                while (cursor.Fetch() == 0)
                    list.Add(cursor.GetColumnValue(0));
            return list.ToArray();
        }
    }

    /// <summary>A test class whose tests work in the order entry program, closed after each test.</summary>
    public abstract class ToolkitAppTests : System.IDisposable
    {
        protected readonly Application m_app = ToolkitApp.Open();

        public void Dispose() { Application.CloseAll(0); }
    }
}
