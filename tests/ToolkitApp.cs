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

        /// <summary>The first column of each row a query gives, on a connection of its own.</summary>
        public static string[] Query(Application app, string strSql)
        {
            var list = new System.Collections.Generic.List<string>();
            using (Connection conn = app.Connections.Open("SALESDATA"))
            {
                Xunit.Assert.Equal(0, conn.Execute(strSql, SqlOptimization.None, out SqlCursor cursor));
                using (cursor)
                    while (cursor.Fetch() == 0)
                        list.Add(cursor.GetColumnValue(0));
                conn.Commit();
            }
            return list.ToArray();
        }
    }
}
