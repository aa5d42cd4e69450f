/*
 * Uses Customer as a caller would: loads and prints the Customer table, adds two customers (one
 * with no region) and saves them, edits one and deletes the other and saves again, printing each
 * status message, then loads and prints the table once more.
 */
using System;
using System.Data;
namespace BusinessServices
{
    public class Program
    {

        public static void Main ()
        {

            Customer oCustomer = new Customer();
            DataSet oDS = oCustomer.GetData();
            PrintData(oDS);

            DataTable oTable = oDS.Tables["Customer"];
            oTable.Rows.Add("ALFKI", "Alfreds Futterkiste", "Maria Anders", "Berlin", null);
            oTable.Rows.Add("BOTTM", "Bottom-Dollar Markets", "Elizabeth Lincoln", "Tsawassen", "BC");
            Console.WriteLine(oCustomer.SaveData(oDS));

            // SaveData accepted the saved rows, so this edit and this delete are the next changes.
            oTable.Rows[0]["ContactName"] = "Maria Anders-Schmidt";
            oTable.Rows[1].Delete();
            Console.WriteLine(oCustomer.SaveData(oDS));

            PrintData(oCustomer.GetData());

        }

        private static void PrintData (DataSet oDS)
        {
            DataTable oTable = oDS.Tables["Customer"];
            Console.WriteLine(oTable.TableName + ": " + oTable.Rows.Count + " rows");
            foreach (DataRow oRow in oTable.Rows)
                Console.WriteLine("  " + string.Join(" | ", oRow.ItemArray));
        }

    }
}
