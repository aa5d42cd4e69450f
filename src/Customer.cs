/*
 * Loads the customer ID, company, contact, city and region columns of the Customers table into a
 * data set table named Customer, and writes that table's row changes back. The constructor builds
 * one select, one update, one insert and one delete command and hands all four to a single data
 * adapter, which GetData and SaveData share. GetData fills a new data set each call. SaveData
 * opens a connection, runs the adapter's update inside a transaction and returns a status message
 * instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace BusinessServices
{
    public class Customer
    {

#region "Implementation - A - Included for individual class execution - comment out if part of framework implmentation"
        //These can also be obtained via the .config file in the presentation tier
        private DataSet m_oDS;
        private SqlConnection m_oCn;
        private SqlDataAdapter m_oDA;
        private string m_sServer = "localhost";
        private string m_sDatabase = "northwind";
        private string m_sUsername = "sa";
        private string m_sPassword = "your_password";
        /// <summary>
        /// Fill and Update both use this as the data table name, so SaveData finds changes only in
        /// a table named the same as the one GetData fills.
        /// </summary>
        private string m_sClassName = "Customer";
#endregion "Implementation - A - Included for individual class execution - comment out if part of framework implmentation"

        public Customer()
        {

            string sql = "";

            #region "Implementation - A - Included for individual class execution - comment out if part of framework implmentation"
            //You would replace this with a Datalayer call if you had a code library
            InitializeConnection();
            #endregion "Implementation - A - Included for individual class execution - comment out if part of framework implmentation"


            //Start Building DataAccessLayer Code - 1 of 6
            sql = "SELECT CustomerID, CompanyName, ContactName, City, Region " +
                  " FROM	Customers " +
                  " ORDER BY CompanyName ";
            SqlCommand cmdS = null;
            cmdS = new SqlCommand(sql, m_oCn);
            cmdS.CommandType = CommandType.Text;

            //Start Building DataAccessLayer Code - 2 of 6
            sql = "UPDATE Customers " +
                  " SET CompanyName = @CompanyName , " +
                  "ContactName = @ContactName, " +
                  "City = @City, " +
                  "Region = @Region " +
                  " WHERE CustomerID = @CustomerID ";
            SqlCommand cmdU = null;
            cmdU = new SqlCommand(sql, m_oCn);
            cmdU.CommandType = CommandType.Text;
            // The fourth argument names the data table column that each parameter reads from the
            // row being saved, and the sizes 40, 30, 15 and 5 set the parameter lengths.
            cmdU.Parameters.Add(new SqlParameter("@CompanyName", SqlDbType.NVarChar, 40, "CompanyName"));
            cmdU.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.NVarChar, 30, "ContactName"));
            cmdU.Parameters.Add(new SqlParameter("@City", SqlDbType.NVarChar, 15, "City"));
            cmdU.Parameters.Add(new SqlParameter("@Region", SqlDbType.NVarChar, 15, "Region"));
            cmdU.Parameters.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));

            //Start Building DataAccessLayer Code - 3 of 6
            sql = "INSERT INTO Customers " + 
                  " (CompanyName, ContactName, City, Region, CustomerID) " +
                  "VALUES (@CompanyName, @ContactName, @City, @Region, @CustomerID)";
            SqlCommand cmdI = null;
            cmdI = new SqlCommand(sql, m_oCn);
            cmdI.CommandType = CommandType.Text;
            cmdI.UpdatedRowSource = UpdateRowSource.None;
            cmdI.Parameters.Add(new SqlParameter("@CompanyName", SqlDbType.NVarChar, 40, "CompanyName"));
            cmdI.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.NVarChar, 30, "ContactName"));
            cmdI.Parameters.Add(new SqlParameter("@City", SqlDbType.NVarChar, 15, "City"));
            cmdI.Parameters.Add(new SqlParameter("@Region", SqlDbType.NVarChar, 15, "Region"));
            cmdI.Parameters.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));

            //Start Building DataAccessLayer Code - 4 of 6
            sql =   "DELETE Customers " +
                    " WHERE CustomerID = @CustomerID ";
            SqlCommand cmdD = null;
            cmdD = new SqlCommand(sql, m_oCn);
            cmdD.CommandType = CommandType.Text;
            // The delete matches on the key alone, so no other column value is compared.
            cmdD.Parameters.Add(new SqlParameter("@CustomerID", SqlDbType.NChar, 5, "CustomerID"));

            //Start Building DataAccessLayer Code - 5 of 6
            m_oDA = new SqlDataAdapter();
            // At update time the adapter picks a command by row state: added rows run the insert,
            // modified rows run the update and deleted rows run the delete, while unchanged rows
            // are skipped.
            m_oDA.SelectCommand = cmdS;
            m_oDA.UpdateCommand = cmdU;
            m_oDA.DeleteCommand = cmdD;
            m_oDA.InsertCommand = cmdI;
            m_oDA.AcceptChangesDuringUpdate = false;

            //Start Building DataAccessLayer Code - 6 of 6
            m_oCn = null;

        }

        public string SaveData (DataSet oDS)
        {

            string sRet = "";
            long iRows = 0;
            SqlTransaction oTrans = null;

            //Start Building DataAccessLayer Code - 1 of 2
            try {

                InitializeConnection();   //You would replace this with a Datalayer call if you had a codebeind library

                //Start Building DataAccessLayer Code - 2 of 2
                m_oCn.Open();
                oTrans = m_oCn.BeginTransaction();
                m_oDA.InsertCommand.Connection = m_oDA.UpdateCommand.Connection = m_oDA.DeleteCommand.Connection = m_oCn;
                m_oDA.InsertCommand.Transaction = m_oDA.UpdateCommand.Transaction = m_oDA.DeleteCommand.Transaction = oTrans;
                // Update returns the number of rows it affected, so two added rows and one deleted
                // row give 3, and the message reads "3 Customer Records Were Updated". The rows
                // keep their changes until the commit, so a rolled back save can be made again.
                iRows = m_oDA.Update(oDS, m_sClassName);
                oTrans.Commit();
                oDS.Tables[m_sClassName].AcceptChanges();
                sRet = iRows + " Customer Records Were Updated";

                
            } catch (Exception e) {
                // The transaction is null when opening the connection fails, and only a
                // transaction that was begun is rolled back.
                if (oTrans != null)
                    oTrans.Rollback();
                // The exception text follows the fixed prefix directly, with no space or separator
                // between them.
                sRet = "Records were not updated" + e.Message;
            } finally {
                oTrans = null;
                // The connection is closed and released here, so every call builds a fresh
                // connection through InitializeConnection.
                m_oCn.Close();
                m_oCn = null;
            }

            return sRet;

        }

        public DataSet GetData ()
        {

            //Start Building DataAccessLayer Code 
            m_oDS = new DataSet();
            // Fill opens the select command's connection when it is closed and closes it again
            // afterwards, leaving one table named Customer sorted by CompanyName.
            m_oDA.Fill(m_oDS, m_sClassName);


            return m_oDS;

        }

#region "Implementation - A - Included for individual class execution - comment out if part of framework implmentation" 
        //You would replace this with a Datalayer call if you had a code library
        private void InitializeConnection ()
        {
            // The connection string is only built here and never opened, so callers open the
            // connection themselves or leave that to the adapter.
            m_oCn = new SqlConnection("Data Source=" + m_sServer + 
                                        ";Initial Catalog=" + m_sDatabase + 
                                        ";User ID=" + m_sUsername + 
                                        ";Password=" + m_sPassword + ";");
        }
#endregion "Implementation - A - Included for individual class execution - comment out if part of framework implmentation" 

    }
}
