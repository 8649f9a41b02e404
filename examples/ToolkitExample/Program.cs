// The toolkit as an application uses it: open the order entry program on the engine, read the
// customers through a search filter, show them in a grid bound to the rowset, change a city in the
// grid and save the change.
using System;
using System.Windows.Forms;
using DalteRia;
using DalteRia.Toolkit;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        DalteRia.Application app = DalteRia.Application.Create();
        if (app.Init("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English) != 0)
        {
            Console.WriteLine("Cannot open the program: " + app.Errors[0].Msg);
            return 1;
        }

        // Customers with a credit above 1000, read through the selection buffer's filter.
        RowsetTree customers = new RowsetTree(app.RowsetTreeDefs["CUSTOMERS"]);
        var filter = new SBFilterClause(new[] { "CUSTOMER.CREDIT" }, new[] { FilterOp.Greater }, new[] { "1000" }, FilterAndOr.And);
        int iResult = new SBDataAccessDefault(app.DataConnection).ReadUsingFilter(customers, null, filter, null);
        Console.WriteLine("Read " + customers.RootRowset.LineCount + " customer(s) with a credit above 1000 (" + iResult + ")");

        using (var adaptor = new RowsetDataBindingAdaptor(customers.RootRowset, false, false, true, false))
        using (var form = new Form { Text = "Customers", Width = 600, Height = 200 })
        {
            var grid = new DataGridView { Dock = DockStyle.Fill, DataSource = adaptor, AllowUserToAddRows = false };
            form.Controls.Add(grid);
            form.Show();
            System.Windows.Forms.Application.DoEvents();
            foreach (DataGridViewRow row in grid.Rows)
                Console.WriteLine("  " + row.Cells["CUSTID"].Value + "  " + row.Cells["NAME"].Value + "  " + row.Cells["CITY"].Value);

            // A new city for the second customer, entered in the grid.
            grid.Rows[1].Cells["CITY"].Value = "Lyon";
            Console.WriteLine("Changed " + grid.Rows[1].Cells["CUSTID"].Value + "'s city to " + customers.RootRowset.Fields["CITY"].GetValue(1, false));
            if (args.Length != 0 && args[0] == "-show")
                System.Windows.Forms.Application.Run(form);
        }

        iResult = new DataAccessDefault().SaveTransactionData(customers, true, out string strMsg);
        Console.WriteLine(iResult == 0 ? "Saved" : "Not saved: " + strMsg);

        RowsetTree check = new RowsetTree(app.RowsetTreeDefs["CUSTOMERS"]);
        new DataAccessDefault().LoadTransactionData(check, new[] { "BONAP" });
        Console.WriteLine("In the database: BONAP is in " + check.RootRowset.Fields["CITY"].Value);
        app.Release();
        return iResult;
    }
}
