/*
 * Stores and reads customers in a SQL Server Customers table. Write methods build a SqlCommand
 * with no connection, bind named, typed parameters through MSSqlHelper, and pass the command with
 * MSSqlDaoFactory.ConnectionString to a helper that runs it. GetCustomers opens its own connection
 * and reads the rows into Customer objects. The connection string is read from configuration on
 * every call, so a missing entry shows up as an exception at the first data call rather than when
 * the DAO is created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using TorriRix.DaoTraining.TransferObjects;

namespace TorriRix.DaoTraining.DataAccessLayer.MSSql
{
    public class MSSqlCustomerDao:CustomerDao
    {
        public int CreateCustomer(Customer customer)
        {
            // The insert and the SELECT run as one batch, so scope_identity() returns the identity
            // generated by this insert; the CAST to int lets the scalar result be unboxed straight
            // to int.
            string sql = " insert into Customers(CompanyName,ContactName,ContactTitle,\r\n                                Address,City,Region,PostalCode,Country,Phone,Fax)\r\n                               values(@CompanyName,@ContactName,@ContactTitle,\r\n                                @Address,@City,@Region,@PostalCode,@Country,@Phone,@Fax)\r\n                                 SELECT CAST(scope_identity() AS int) ";

            SqlCommand cmdCreateCustomer = new SqlCommand(sql);
            // Each NVarChar parameter carries its own length, such as 40 for CompanyName or 10 for
            // PostalCode. Parameters are bound by name, so their order need not follow the SQL
            // text.
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@CompanyName", SqlDbType.NVarChar, 40, ParameterDirection.Input, customer.CompanyName);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@ContactName", SqlDbType.NVarChar, 30, ParameterDirection.Input, customer.ContactName);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@ContactTitle", SqlDbType.NVarChar, 30, ParameterDirection.Input, customer.ContactTitle);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@Address", SqlDbType.NVarChar, 60, ParameterDirection.Input, customer.Address);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@City", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.City);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@Region", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.Region);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@PostalCode", SqlDbType.NVarChar, 10, ParameterDirection.Input, customer.PostalCode);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@Country", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.Country);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@Phone", SqlDbType.NVarChar, 24, ParameterDirection.Input, customer.Phone);
            MSSqlHelper.AddParamToSQLCmd(cmdCreateCustomer, "@Fax", SqlDbType.NVarChar, 24, ParameterDirection.Input, customer.Fax);

            // The unboxing cast needs the scalar to be a boxed int, which the CAST in the SQL
            // supplies.
            return (int)MSSqlHelper.ExecuteScalarCommand(cmdCreateCustomer, MSSqlDaoFactory.ConnectionString);
        }

        public bool DeleteCustomer(int customerID)
        {
            // Only the Customers row is removed here; the customer's orders are handled by the
            // separate DeleteOrders.
            string sql = "delete from Customers where CustomerID=@CustomerID";

            SqlCommand cmdDeleteCustomer = new SqlCommand(sql);
            MSSqlHelper.AddParamToSQLCmd(cmdDeleteCustomer, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, customerID);

            // Convert.ToBoolean maps a zero numeric result to false and any nonzero one to true.
            return Convert.ToBoolean(MSSqlHelper.ExecuteNonQueryCommand(cmdDeleteCustomer, MSSqlDaoFactory.ConnectionString));
        }

        public bool DeleteOrders(int customerID)
        {
            string sql = "delete from Orders where CustomerID=@CustomerID";

            SqlCommand cmdDeleteOrders = new SqlCommand(sql);
            MSSqlHelper.AddParamToSQLCmd(cmdDeleteOrders, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, customerID);
            
            // Uses the same nonzero-to-true conversion as DeleteCustomer.
            return Convert.ToBoolean(MSSqlHelper.ExecuteNonQueryCommand(cmdDeleteOrders, MSSqlDaoFactory.ConnectionString));
        }

        public bool UpdateCustomer(Customer customer)
        {
            string sql = " Update customers set CompanyName = @CompanyName,ContactName=@ContactName ,\r\n                                ContactTitle = @ContactTitle , Address = @Address, City = @City, \r\n                               Region = @Region, PostalCode = @PostalCode , Country = @Country,\r\n                               Phone = @Phone,Fax = @Fax where CustomerID=@CustomerID";

            SqlCommand cmdUpdateCustomer = new SqlCommand(sql);
            // CustomerID is bound only for the WHERE clause and is never written; an unknown id
            // leaves the table unchanged.
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@CustomerID", SqlDbType.Int, 0, ParameterDirection.Input, customer.CustomerID);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@CompanyName", SqlDbType.NVarChar, 40, ParameterDirection.Input, customer.CompanyName);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@ContactName", SqlDbType.NVarChar, 30, ParameterDirection.Input, customer.ContactName);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@ContactTitle", SqlDbType.NVarChar, 30, ParameterDirection.Input, customer.ContactTitle);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@Address", SqlDbType.NVarChar, 60, ParameterDirection.Input, customer.Address);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@City", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.City);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@Region", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.Region);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@PostalCode", SqlDbType.NVarChar, 10, ParameterDirection.Input, customer.PostalCode);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@Country", SqlDbType.NVarChar, 15, ParameterDirection.Input, customer.Country);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@Phone", SqlDbType.NVarChar, 24, ParameterDirection.Input, customer.Phone);
            MSSqlHelper.AddParamToSQLCmd(cmdUpdateCustomer, "@Fax", SqlDbType.NVarChar, 24, ParameterDirection.Input, customer.Fax);

            return Convert.ToBoolean(MSSqlHelper.ExecuteNonQueryCommand(cmdUpdateCustomer, MSSqlDaoFactory.ConnectionString));
        }

        public List<Customer> GetCustomers()
        {
            string sql = "select * from Customers";

            // The using blocks close the reader before the connection, and both are disposed even
            // if reading throws.
            using (SqlConnection cn = new SqlConnection(MSSqlDaoFactory.ConnectionString))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    List<Customer> customers = new List<Customer>();
                    // With no rows the loop is skipped, and an empty list, not null, is returned.
                    if (dr.HasRows)
                    {
                        // Columns are read by name, so their order in the table does not matter,
                        // but each named column must exist or the indexer throws.
                        while (dr.Read())
                        {
                            // A NULL text column, such as Region or Fax, reads as null.
                            Customer cus = new Customer((int)dr["CustomerID"], dr["CompanyName"] as string, dr["ContactName"] as string,
                                                        dr["ContactTitle"] as string, dr["Address"] as string, dr["City"] as string,
                                                        dr["Region"] as string, dr["PostalCode"] as string, dr["Country"] as string,
                                                        dr["Phone"] as string, dr["Fax"] as string);
                            customers.Add(cus);
                        }
                    }
                    return customers;
                }
            }
        }
    }
}
