/*
 * Runs Customer against the stand-in SQL Server (stubs/sqlserver.py). All tests share one fresh
 * database per run, so each uses its own CustomerIDs.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
namespace BusinessServices
{
    /// <summary>
    /// Exercises Customer's GetData and SaveData round trip. Each test loads a data set, adds,
    /// edits or deletes rows, saves, then reloads through GetData to check what was stored. The
    /// string SaveData returns is checked as the result: "N Customer Records Were Updated" counts
    /// added, edited and deleted rows together, and text starting "Records were not updated" marks
    /// a failed save.
    /// </summary>
    public class CustomerTests
    {

        private static DataRow FindRow (DataSet oDS, string sID)
        {
            // Returns null when no row has the ID, which is how the tests check that a row is
            // absent.
            return oDS.Tables["Customer"].Rows.Cast<DataRow>().FirstOrDefault(oRow => (string)oRow["CustomerID"] == sID);
        }

        [Fact]
        public void GetDataLoadsCustomersSortedByCompanyName ()
        {
            Customer oCustomer = new Customer();
            DataSet oDS = oCustomer.GetData();
            // Zeta is added before Alpha, so the sort check below passes only if GetData orders
            // the rows itself.
            oDS.Tables["Customer"].Rows.Add("GET01", "Zeta Foods", "Ann Lee", "Oslo", null);
            oDS.Tables["Customer"].Rows.Add("GET02", "Alpha Foods", null, "Lima", "LI");
            Assert.Equal("2 Customer Records Were Updated", oCustomer.SaveData(oDS));

            oDS = oCustomer.GetData();
            DataTable oTable = Assert.Single(oDS.Tables.Cast<DataTable>());
            Assert.Equal("Customer", oTable.TableName);
            Assert.Equal(new[] { "CustomerID", "CompanyName", "ContactName", "City", "Region" },
                         oTable.Columns.Cast<DataColumn>().Select(oColumn => oColumn.ColumnName));
            string[] sNames = oTable.Rows.Cast<DataRow>().Select(oRow => (string)oRow["CompanyName"]).ToArray();
            // Ordinal compares raw character codes, so the check needs no culture-specific
            // ordering.
            Assert.Equal(sNames.OrderBy(sName => sName, StringComparer.Ordinal), sNames);
            // The null given to Rows.Add is stored as DBNull and comes back from the database the
            // same way.
            Assert.Equal(DBNull.Value, FindRow(oDS, "GET01")["Region"]);
            Assert.Equal("LI", FindRow(oDS, "GET02")["Region"]);
        }

        [Fact]
        public void SaveDataWritesAddedEditedAndDeletedRows ()
        {
            Customer oCustomer = new Customer();
            DataSet oDS = oCustomer.GetData();
            oDS.Tables["Customer"].Rows.Add("SAV01", "Save One", "Bo Ek", "Kiel", null);
            oDS.Tables["Customer"].Rows.Add("SAV02", "Save Two", "Cy Ho", "Metz", null);
            oDS.Tables["Customer"].Rows.Add("SAV03", "Save Three", "Di Ru", "Graz", null);
            Assert.Equal("3 Customer Records Were Updated", oCustomer.SaveData(oDS));

            oDS = oCustomer.GetData();
            FindRow(oDS, "SAV01")["City"] = "Bonn";
            FindRow(oDS, "SAV02").Delete();
            // One edit plus one delete gives 2, because the unchanged SAV03 row is not counted.
            Assert.Equal("2 Customer Records Were Updated", oCustomer.SaveData(oDS));

            oDS = oCustomer.GetData();
            Assert.Equal("Bonn", FindRow(oDS, "SAV01")["City"]);
            Assert.Null(FindRow(oDS, "SAV02"));
            Assert.Equal("Graz", FindRow(oDS, "SAV03")["City"]);
        }

        [Fact]
        public void SaveDataRollsBackAllRowsWhenOneFails ()
        {
            Customer oCustomer = new Customer();
            DataSet oDS = oCustomer.GetData();
            oDS.Tables["Customer"].Rows.Add("DUP01", "Taken Key", null, null, null);
            Assert.Equal("1 Customer Records Were Updated", oCustomer.SaveData(oDS));

            oDS = oCustomer.GetData();
            oDS.Tables["Customer"].Rows.Add("GOOD1", "Good Row", null, null, null);
            // This row reuses the key saved above, so the database rejects it on insert.
            DataRow oBad = oDS.Tables["Customer"].Rows.Add("DUP01", "Same Key", null, null, null);
            Assert.StartsWith("Records were not updated", oCustomer.SaveData(oDS));

            // GOOD1 was valid, so its absence shows the whole save was undone, not just the bad
            // row.
            Assert.Null(FindRow(oCustomer.GetData(), "GOOD1"));

            // Once the failing row is put right, the same data set saves both rows.
            oBad["CustomerID"] = "GOOD2";
            // Both added rows were still pending after the failed save, so this save writes 2.
            Assert.Equal("2 Customer Records Were Updated", oCustomer.SaveData(oDS));
            Assert.NotNull(FindRow(oCustomer.GetData(), "GOOD1"));
        }

    }
}
